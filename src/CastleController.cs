/*
 * Runs the castle screen. Start settles the journey data in ma2Global, then builds every possible
 * floor from a prefab and stores each room's monster, item and helper objects in flat arrays
 * indexed by floor * N_ROOMS_IN_FLOOR + room. setup_current_castle then shows only the floors and
 * monsters the save data holds. Adding a floor takes two taps: add_castle_floor opens a priced
 * confirm dialog, and the Yes handler starts do_extend_floor, which animates, counts the floor,
 * redraws and takes the coins. The helper panel rebuilds its candidate grid and its current-helper
 * grid from pref data whenever a tab or the helper set changes, and the monster info window can
 * return to that panel.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;



public class CastleController : MonoBehaviour {

	/// <summary>
	/// Vertical spacing of floors: floor n (0-based) sits at y = 160 + 160 * n, so floor 2 is at
	/// 480. The top piece, the '+' button and the scroller limits are all derived from it.
	/// </summary>
	private const int K_BASE_Y = 160;
    

    [SerializeField]
    public GameObject m_floor_prefab;

	[SerializeField]
	public GameObject m_ConfirmExtendCover;

    [SerializeField]
    public UILabel m_ConfirmExtendMessage;

    [SerializeField]
	public GameObject m_ConfirmMosterCover;

    [SerializeField]
    public GameObject m_mon_list_one_prefab;



    [SerializeField]
	public GameObject m_help_list_cover;

	[SerializeField]
	public GameObject m_mon_cover;
	private GameObject m_mon_helper_btn;
    private GameObject m_mon_helper_remove_btn;
    private GameObject m_mon_msg_cover;
    
    
    private GameObject m_castle_base;
	private GameObject m_floor_top;
	private GameObject m_info;
	private int m_info_target_room_ix;

	private UILabel m_cur_coin_text;
	/// <summary>
	/// Coin value last written to the label. Start sets it to -1 so the first Update always writes
	/// the label.
	/// </summary>
	private int m_ld_coin;

	private UILabel m_syukuba_text;



	private GameObject m_floor_kouji;
	private GameObject m_plus;
	/// <summary>
	/// One object per possible floor, created once in Start; floors the player does not own stay
	/// inactive.
	/// </summary>
	private GameObject[] m_floors;

	private GameObject btn_2_kaji_upgrade;



	/// <summary>
	/// Indexed by room slot floor * N_ROOMS_IN_FLOOR + room, the same index used for
	/// pref.living_monster_num.
	/// </summary>
	private GameObject[] m_monsters;
    private GameObject[] m_mon_item;
    private GameObject[] m_mon_help;



    /// <summary>
    /// Tab (1 to 4) the helper list shows now; rebuilds after adding or removing a helper reuse it.
    /// </summary>
    private int m_cur_mon_list_tab_number;
    

    private CC2_MonsterMessage cc2_monstermessage;


    private AudioSource m_se_player;
    public AudioClip m_se_arm_levelup;
    public AudioClip m_se_kuchiire_clear;

    public AudioSource m_se_player_extention;


    /// <summary>
    /// Real monster number (teki_number) shown in the info window. The next field is its position
    /// in mc_monsters.inner, which can differ.
    /// </summary>
    private int m_cur_shown_monster_number;
    private int m_cur_shown_monster_ix;
    /// <summary>
    /// Set when the info window was opened from the helper list, so closing it shows the list's
    /// scroll view again.
    /// </summary>
    private bool m_show_monster_list_window_when_close_monster_info = false;


    /// <summary>
    /// Gives a debug state: 19 floors, every monster as a helper and marked not new, monsters 1 to
    /// 10 upgradeable, resources full. Nothing calls it.
    /// </summary>
    void setup_test_params() {
        ma2Global.pref.cur_castle_floors = ma2Global.K_MAX_FLOORS;

        for (int i=1  ;  i<= ma2Global.n_monster  ;  i++)
        {
            ma2Utils.add_helper(i);
            ma2Global.pref.mon_new[i] = 0;
        }

        for (int i = 1; i <= 10; i++) {
            ma2Utils.make_upgradeable_monster(i);
        }

        ma2Utils.sigen_full_for_debug();
    }


	// Use this for initialization.
	void Start () {

        // In release builds the debug button back to the develop scene is hidden if the scene has
        // one.
        if (ma2Global.RELEASE_NOW)
        {
            GameObject go = GameObject.Find("DbugReturnToDevelop");

            if (go != null)
            {
                go.SetActive(false);
            }

        }

    
        m_se_player = gameObject.GetComponent<AudioSource>();

        // The floor-extension sound plays only during do_extend_floor, so it is stopped here in
        // case it starts on load.
        m_se_player_extention.Stop();



        
        ma2Global.set_scene(ma2Global.MyScene.castle);


        // 旅の開始もここ
        if (ma2Global.pref.major_num < 0)
        {
            // A negative major_num means no journey has begun yet; it starts at stage 0 and any
            // cached map and theme data are dropped.
            ma2Global.pref.major_num = 0;
            ma2Global.pref.minor_num = 0;

            ma2Global.nsd_map = null;
            ma2Global.nsd_tema = null;
        }


        // Map data is always discarded on entering the castle.
        if (ma2Global.nsd_map != null) {
            ma2Global.nsd_map = null;
        }


        // A cached theme is kept only if it belongs to the current stage; otherwise it is cleared
        // and reloaded below.
        if (ma2Global.nsd_tema != null)
        {
            if (ma2Global.nsd_tema.major_num != ma2Global.pref.major_num)
            {
                ma2Global.nsd_tema = null;
            }
        }


		if (ma2Global.nsd_tema == null) {
			// The resource name uses three digits, so major_num 7 loads "tema_007".
			ma2Global.nsd_tema = Resources.Load<NSD_Tema>("tema_" + ma2Global.pref.major_num.ToString("000"));
		}

        






        cc2_monstermessage = GameObject.Find("CC2_MonsterMessage").GetComponent<CC2_MonsterMessage>();


        m_ld_coin = -1;

        m_cur_coin_text = GameObject.Find("coin_text").GetComponent<UILabel>();

		m_syukuba_text = GameObject.Find ("syukuba_text").GetComponent<UILabel> ();


        m_castle_base = GameObject.Find ("castle_base");
		m_floor_top = GameObject.Find ("floor_top");


        // The construction overlay stays active at alpha 0 so do_extend_floor can fade it in with
        // TweenAlpha.
        m_floor_kouji = GameObject.Find ("floor_kouji");
		m_floor_kouji.SetActive (true);
		m_floor_kouji.GetComponent<UISprite> ().alpha = 0.0f;

		// GameObject.Find only returns active objects, so these must be active in the scene; each
		// is hidden right after lookup.
		m_info = GameObject.Find ("mon_info");
		m_info.SetActive (false);

		m_plus = GameObject.Find ("add_floor");
		m_plus.SetActive (false);

		btn_2_kaji_upgrade = GameObject.Find ("btn_2_kaji_upgrade");
		btn_2_kaji_upgrade .SetActive(false);



        m_floors = new GameObject[ma2Global.K_MAX_FLOORS];


        m_monsters = new GameObject[ma2Global.n_monster+1];      // [1] から始まるので +1 する
        m_mon_item = new GameObject[ma2Global.n_monster + 1];
        m_mon_help = new GameObject[ma2Global.n_monster + 1];


        // All K_MAX_FLOORS floors are built here whatever the current count; setup_current_castle
        // switches them on and off.
        for (int floor = 0;  floor< ma2Global.K_MAX_FLOORS; floor++ )
        {
            m_floors[floor] = NGUITools.AddChild(m_castle_base, m_floor_prefab);

            // 下の方に行くほど、高さが小さい。
            m_floors[floor].transform.localPosition = new Vector3(0, K_BASE_Y + K_BASE_Y * floor, 0);

            GameObject mobj_fnum = m_floors[floor].transform.Find("floor_number").gameObject;
            // Floor numbers on screen are 1-based: floor 0 uses "num_floor_001".
            mobj_fnum.GetComponent<UISprite>().spriteName = "num_floor_" + (floor+1).ToString("000");



            for (int index   = 0  ;  index<  ma2Global.N_ROOMS_IN_FLOOR   ;  index++  )
            {

                // Flat room index; floor 2, room 1 gives 2 * N_ROOMS_IN_FLOOR + 1.
                int objix = floor * ma2Global.N_ROOMS_IN_FLOOR + index;

                // Children are named mon1, mon1_item, mon1_help and so on, one set per room. Each
                // is deactivated and wired to OnTapInRoom.
                m_monsters [objix] = find_and_set_OnTapInRoom_script (m_floors [floor].transform.Find ("mon" + (index + 1).ToString ("0")).gameObject);
                
                m_mon_item[objix]  = find_and_set_OnTapInRoom_script (m_floors [floor].transform.Find ("mon" + (index + 1).ToString ("0") + "_item").gameObject);

                m_mon_help[objix]  = find_and_set_OnTapInRoom_script (m_floors [floor].transform.Find ("mon" + (index + 1).ToString ("0") + "_help").gameObject);
			}	


        }



        // Must come after the arrays above are filled, because it reads m_floors and m_monsters.
        setup_current_castle ();

		show_syukuba_name ();



		// The job window is opened on arrival when the global flag asks for it.
		if (ma2Global.show_job_window_when_open_castle) {
			CC3_Works works_controller = GameObject.Find ("CC3_Works").GetComponent <CC3_Works> ();
			works_controller.show_job_window (true);
		}





    }

    void update_params() {
        if (m_ld_coin != ma2Global.pref.items[0]) {
            m_ld_coin = ma2Global.pref.items[0];
            // Format "#,0" adds thousands separators: 12345 becomes "12,345".
            m_cur_coin_text.text = ma2Global.pref.items[0].ToString("#,0");
        }


		// このフラグが立っていると、城に帰った時に施設に変化が無いかチェックして、画像を書き換える。
		// ここでは、フラグが立っていたら、その変化をチェックするだけ。画像書き換えは行わない。

		if (ma2Global.pref.mon_status_may_be_changed) {

			// Runs on every frame while the flag stays set.
			setup_castle_monsters_status ();

		}






	}


	// Update is called once per frame.
	void Update () {

        update_params ();

    }






	void setup_castle_monsters_status() {
		// The upgrade button is shown only when CC2_MonsterMessage reports that some weapon can be
		// upgraded.
		btn_2_kaji_upgrade.SetActive (cc2_monstermessage.can_upgrade_any_buki ());
	}





    /// <summary>
    /// Floors at index cur_castle_floors or above are hidden; with 5 floors, floors 0 to 4 show.
    /// Within shown floors, rooms with a living monster are switched on and given its sprite. Rooms
    /// are never switched off here, so an emptied room keeps its last state until the scene
    /// reloads.
    /// </summary>
    void setup_current_castle() {

        for (int floor = 0; floor <  ma2Global.K_MAX_FLOORS; floor++)
        {

            if (floor > ma2Global.pref.cur_castle_floors - 1)
            {
                m_floors[floor].SetActive(false);
            }
            else
            {
                m_floors[floor].SetActive(true);

                for (int index = 0; index < ma2Global.N_ROOMS_IN_FLOOR; index++)
                {

                    int objix = floor * ma2Global.N_ROOMS_IN_FLOOR + index;                  

                    if (ma2Global.pref.living_monster_num[objix] > 0)
                    {
                        m_monsters[objix].SetActive(true);

                        m_monsters[objix].GetComponent<UISprite>().spriteName = ma2Utils.get_monster_sprite_name(ma2Global.pref.living_monster_num[objix]);
                    }
                }

            }


        }

        int cur_floors = ma2Global.pref.cur_castle_floors;

        // Puts the top piece 30 units above the next free slot: with 5 floors, 160 + 800 + 30 =
        // 990.
        m_floor_top.transform.localPosition    = new Vector3(0, K_BASE_Y + K_BASE_Y * cur_floors + 30, 0);

        // The '+' button exists only below the floor limit.
        m_plus.SetActive (ma2Global.pref.cur_castle_floors < ma2Global.K_MAX_FLOORS);
        // The '+' button sits 88 units above the highest owned floor: with 5 floors, 160 + 640 +
        // 88 = 888.
        m_plus.transform.localPosition = new Vector3(272, K_BASE_Y + K_BASE_Y * (ma2Global.pref.cur_castle_floors-1) + 88, 0);




		setup_castle_monsters_status ();

    }



	/// <summary>
	/// A negative or out-of-range stage number leaves the label with whatever text it already has.
	/// </summary>
	void show_syukuba_name() {

		if (ma2Global.pref.major_num < 0) {
			return;
		}

		if (ma2Global.pref.major_num >= ma2Global.syukuba_name.Length) {
			return;
		}
			
		m_syukuba_text.text = ma2Global.syukuba_name [ma2Global.pref.major_num];

	}


    public void b_return_to_develop_scene() {
        // 戻る処理を実装。      

        ma2Global.sound_se_click();

        SceneManager.LoadScene("scn_develop");
    }


    /// <summary>
    /// Shows at most three units, and seconds only when the span is under one hour. A span of 2 min
    /// 30 s gives "2分 30秒". A span of 1 day 0 h 5 min gives "1日 0時間 5分", because a nonzero minute
    /// forces the hours to appear. A zero span gives "0秒".
    /// </summary>
    public string tspan2str(System.TimeSpan tspan) {


        string str;



        if (tspan.Days > 0)
        {
            str = tspan.Days + "日 ";

            if (tspan.Minutes != 0)
            {
                str = tspan.Days + "日 " + tspan.Hours + "時間 " + tspan.Minutes + "分";
            }
            else if (tspan.Hours != 0)
            {
                str = tspan.Days + "日 " + tspan.Hours + "時間";
            }
            else
            {
                str = tspan.Days + "日";
            }
        }
        else if (tspan.Hours > 0)
        {
            if (tspan.Minutes != 0)
            {
                str = tspan.Hours + "時間 " + tspan.Minutes + "分";
            }
            else
            {
                str = tspan.Hours + "時間";
            }
        }
        else if (tspan.Minutes > 0)
        {
            // だから、最も小さい単位の秒数を表示しなくちゃならないって仕様はいやだなあ
            // とりあえず、表示するが。
            if (tspan.Seconds != 0)
            {
                str = tspan.Minutes + "分 " + tspan.Seconds + "秒";
            }
            else
            {
                str = tspan.Minutes + "分";
            } 
        }
        else
        {
            str = tspan.Seconds + "秒";
        }



        return str;

    }




    public void add_castle_floor() {

        // No dialog once the castle already has the maximum number of floors.
        if (ma2Global.pref.cur_castle_floors >= ma2Global.K_MAX_FLOORS) {
            return;
        }


        //
        // '+' ボタンを押してすこし経つと、次の '+' ボタンが表示される。
        //
        if (m_plus.GetComponent<UISprite>().alpha < 1.0f) {
            // Taps are ignored until the '+' button is fully opaque.
            return;
        }


        


        ma2Global.sound_se_click();

		m_ConfirmExtendCover.SetActive (true);
		// The cover starts transparent and fades in over 0.2 s.
		m_ConfirmExtendCover.GetComponent<UISprite> ().alpha = 0.0f;



        // The price is floor_coins[cur_castle_floors + 1]; with 5 floors that is entry 6.
        // do_extend_floor deducts the same entry after incrementing the count.
        m_ConfirmExtendMessage.text = "増築には " + ma2Global.mc_battle_params.floor_coins[ma2Global.pref.cur_castle_floors+1].ToString("#,0") + "両必要です";



        TweenAlpha.Begin (m_ConfirmExtendCover, 0.2f, 1.0f);


        // With too few coins the dialog still opens, but the Yes button is disabled. It is set from
        // the coin check on every opening, so coins that arrive later enable it again.
        {
            GameObject mobj_msg_cover = m_ConfirmExtendCover.transform.Find("Msg_panel").gameObject;
            GameObject mobj_btn = mobj_msg_cover.transform.Find ("Msg_Yes").gameObject;


            UIButton ubutton = mobj_btn.GetComponent<UIButton>();
            ubutton.isEnabled = ma2Global.pref.items[0] >= ma2Global.mc_battle_params.floor_coins[ma2Global.pref.cur_castle_floors+1];

        }


    }





    /// <summary>
    /// Order matters: the dialog fades out, the overlay appears over the new floor's slot, the top
    /// piece rises one floor over 3 s, and only then is the floor counted, the castle redrawn and
    /// the coins taken. Coins therefore leave about 3.4 s after Yes.
    /// </summary>
    IEnumerator do_extend_floor() {

		// Hiding '+' blocks another extension while this runs; setup_current_castle shows it again
		// at the new height if the limit is not reached.
		m_plus.SetActive (false);

		TweenAlpha.Begin (m_ConfirmExtendCover, 0.2f, 0f);
		yield return new WaitForSeconds(0.2f);


		m_se_player_extention.Play ();
		// SE を鳴らしている感じを出すために、ワンクッション入れています。


		m_floor_kouji.transform.localPosition = new Vector3(0, K_BASE_Y + K_BASE_Y * ma2Global.pref.cur_castle_floors, 0);
		// The overlay was placed at the slot just above the top floor, e.g. y = 960 when there are
		// 5 floors.
		TweenAlpha.Begin(m_floor_kouji, 0.2f, 1.0f);






		yield return new WaitForSeconds(0.2f);

		// Target is one floor (160 units) above the top piece's current place.
		TweenPosition.Begin(m_floor_top, 3f, new Vector3(0, K_BASE_Y + K_BASE_Y * (ma2Global.pref.cur_castle_floors+1) + 30, 0));

		yield return new WaitForSeconds(3);



		// The count must go up before setup_current_castle so the new floor and the moved '+'
		// button appear.
		ma2Global.pref.cur_castle_floors ++;
		setup_current_castle ();

		TweenAlpha.Begin(m_floor_kouji, 1, 0f);
        m_se_player_extention.Stop();



        // Reads the price with the new count, the same entry the dialog quoted.
        ma2Global.pref.items[0] -= ma2Global.mc_battle_params.floor_coins[ma2Global.pref.cur_castle_floors];
    }






    /// <summary>
    /// No coin check is made here; it relies on Yes being disabled in add_castle_floor. Yes is
    /// disabled once tapped, so a second tap during the fade-out adds no second floor.
    /// </summary>
    public void ConfirmExtendDoit() {

        m_ConfirmExtendCover.transform.Find("Msg_panel").Find("Msg_Yes").GetComponent<UIButton>().isEnabled = false;


        StartCoroutine (do_extend_floor ());


    }



	/// <summary>
	/// Only fades the cover; the object stays active and add_castle_floor resets it on the next
	/// opening.
	/// </summary>
	public void ConfirmExtendCancel() {

        ma2Global.sound_se_click();

        TweenAlpha.Begin (m_ConfirmExtendCover, 0.2f, 0f);

	}








    /// <summary>
    /// Each room object is switched off and gets an OnTapInRoom delegate bound by method name, with
    /// the object itself as the argument, so the handler can tell which room was tapped. Every
    /// object passed in needs a UIButton.
    /// </summary>
    GameObject find_and_set_OnTapInRoom_script (GameObject obj) {

		// 何故か完成形をボタンとして持ったままになっているものがいくつかあるため、一元的に解除しておく。
		obj.SetActive (false);


		EventDelegate event_delegate = new EventDelegate (this, "OnTapInRoom");


		event_delegate.parameters [0].obj = obj;



		UIButton ubutton = obj.GetComponent<UIButton> ();

		ubutton.onClick.Add (event_delegate);
        return obj;
	}





	/// <summary>
	/// Finds the tapped object by scanning all room slots. A monster slot opens the info window
	/// without helper buttons; item and helper slots do nothing yet.
	/// </summary>
	public void OnTapInRoom(GameObject obj) {

        for (int i = 0; i< m_monsters.Length; i++)
        {
            if (m_monsters[i]== obj)
            {
                show_monster_info(ma2Global.pref.living_monster_num[i], false );
                return;
            }
            else if (m_mon_item[i] == obj)
            {
                // なにかアイテムがある場合
                return;
            }
            else if (m_mon_help[i] == obj)
            {
                // ヘルパがいる場合            
                return;
            }
        }
	}





	/// <summary>
	/// Called by CastleScroller on each press.
	/// </summary>
	public void OnTapScroller()
	{
    }






	public void TapInfoButton() {
		
	}





	public void Tap_Bottom_Button_Monster() {
        ma2Global.sound_se_click();

        show_help_list();
	}



	// 今はボタンが邪魔なので消している

	public void TapCancelConfirmMonsterCover() {

	}



	// 今はボタンが邪魔なので消している

	public void TapChooseHelper() {

	}





    /// <summary>
    /// Looks up the catalogue entry whose teki_number equals monster_number. With no match, entry
    /// 0's name and texts are shown. The call_from_monster_list flag picks the backdrop, whether
    /// add/remove helper buttons appear, and whether closing returns to the list.
    /// </summary>
    public void show_monster_info(int monster_number, bool call_from_monster_list) {


        m_show_monster_list_window_when_close_monster_info = call_from_monster_list;

        m_cur_shown_monster_number = monster_number;

        m_cur_shown_monster_ix = 0;

        // mc_monster のインデックスではなく 本当の「番号」がほしいので、本当の「番号」で比較して探す。
        for (int i=0  ;i<  ma2Global.mc_monsters.inner.Length;  i++                       )
        {
            if (ma2Global.mc_monsters.inner[i].teki_number==monster_number            )
            {
                m_cur_shown_monster_ix = i;             
                break;
            }
        }
        




        GameObject mobj_name = m_mon_cover.transform.Find ("mon_name").gameObject;
		mobj_name.GetComponent<UILabel> ().text = ma2Global.mc_monsters.inner [m_cur_shown_monster_ix].teki_name;

        UISprite us = m_mon_cover.transform.Find("mon_icon").gameObject.GetComponent<UISprite>();
        
        us.spriteName = ma2Utils.get_monster_sprite_name(monster_number);

        mobj_name = m_mon_cover.transform.Find ("mon_text").gameObject;
		mobj_name.GetComponent<UILabel> ().text = ma2Text.get_monster_text_1 (m_cur_shown_monster_ix);


        mobj_name = m_mon_cover.transform.Find("mon_text2").gameObject;
        mobj_name.GetComponent<UILabel>().text = ma2Text.get_monster_text_2(m_cur_shown_monster_ix);



        m_mon_helper_btn            = m_mon_cover.transform.Find ("mon_helper_btn").gameObject;
        m_mon_helper_remove_btn     = m_mon_cover.transform.Find ("mon_helper_remove_btn").gameObject;


        GameObject mobj_monster_info_gray_base_with_helperlist = m_mon_cover.transform.Find("mon_info_gray_base_with_helperlist").gameObject;
        GameObject mobj_monster_info_gray_base = m_mon_cover.transform.Find("mon_info_gray_base").gameObject;



        // From the list, the list's scroll view is hidden under the window, and exactly one of add
        // or remove is offered, depending on whether the monster is already a helper.
        if (call_from_monster_list)
        {
            mobj_monster_info_gray_base.SetActive(false);
            mobj_monster_info_gray_base_with_helperlist.SetActive(true);


            // ここで、下に隠れているモンスターリストは隠しておかないと
            hide_monster_list();



            if (is_helper (monster_number)) {
                m_mon_helper_btn.SetActive (false);
                m_mon_helper_remove_btn.SetActive (true);

                UIButton ubutton = m_mon_helper_remove_btn.GetComponent<UIButton> ();
                ubutton.isEnabled = true;


            } else {
                m_mon_helper_btn.SetActive (true);
                UIButton ubutton = m_mon_helper_btn.GetComponent<UIButton> ();
                ubutton.isEnabled = true;


                m_mon_helper_remove_btn.SetActive (false);
            }

        }
        else
        {
            // Opened from a room tap: the plain backdrop and no helper buttons.
            mobj_monster_info_gray_base.SetActive(true);
            mobj_monster_info_gray_base_with_helperlist.SetActive(false);


            m_mon_helper_btn.SetActive(false);
            m_mon_helper_remove_btn.SetActive(false);
        }



        m_mon_msg_cover   = m_mon_cover.transform.Find("mon_msg_cover").gameObject;



        // Any leftover message such as "helpers full" is hidden on each opening.
        m_mon_msg_cover.SetActive(false);


        m_mon_cover.SetActive (true);


    }


    public void mon_info_close() {

        if (m_show_monster_list_window_when_close_monster_info)
        {
            show_monster_list();
        }


        m_mon_cover.SetActive(false);
    }











    /// <summary>
    /// Appends the shown monster at the end of pref.helpers. Both grids are rebuilt, so the monster
    /// leaves the candidate list and appears in the head row. When the helper slots are full, the
    /// info window stays open and shows the full message instead.
    /// </summary>
    public void mon_to_helper_button() {

        if (ma2Global.pref.n_helpers < ma2Global.K_MAX_HELPERS)
        {
            
            ma2Global.pref.helpers[ma2Global.pref.n_helpers] = m_cur_shown_monster_number;
            ma2Global.pref.n_helpers += 1;



            mon_list_reset(m_cur_mon_list_tab_number);
            mon_helper_reset();

            ma2Global.pref.mon_status_may_be_changed = true;


            mon_info_close();
        }
        else
        {

            // 連れて行けるのは X 匹までです、というような。

            GameObject mobj_win = m_mon_msg_cover.transform.Find("mon_msg_win").gameObject;
            GameObject mobj_text = mobj_win.transform.Find("mon_msg_text").gameObject;

            mobj_text.GetComponent<UILabel>().text = ma2Text.get_helper_full_message();

            m_mon_msg_cover.SetActive(true);

        }



        
    }


    /// <summary>
    /// Removes the first matching slot and shifts the rest left. With helpers [4, 9, 2] and
    /// n_helpers 3, removing 9 leaves [4, 2, 2] with n_helpers 2; the slot past the count keeps its
    /// old value. Nothing happens if the monster is not a helper.
    /// </summary>
    public void mon_helper_remove_button() {

        int helper_ix = -1;


        for (int i=0  ;  i<  ma2Global.pref.n_helpers  ;  i++)
        {
            if (ma2Global.pref.helpers[i] == m_cur_shown_monster_number)
            {
                helper_ix = i;
                break;
            }
        }


        if (helper_ix < 0)
        {
            return;
        }


        for (int i = helper_ix + 1; i < ma2Global.pref.n_helpers; i++)
        {
            ma2Global.pref.helpers[i-1]  = ma2Global.pref.helpers[i];
        }


        ma2Global.pref.n_helpers -= 1;


        mon_list_reset(m_cur_mon_list_tab_number);
        mon_helper_reset();

        ma2Global.pref.mon_status_may_be_changed = true;


        mon_info_close();
    }






    /// <summary>
    /// Only the scroll view is toggled; tabs and the helper head row stay visible.
    /// </summary>
    void hide_monster_list() {

        GameObject mobj_ScrollView  = m_help_list_cover.transform.Find("Scroll View").gameObject;

        mobj_ScrollView.SetActive(false);
    }

    void show_monster_list() {

        GameObject mobj_ScrollView = m_help_list_cover.transform.Find("Scroll View").gameObject;

        mobj_ScrollView.SetActive(true);
    }




    /// <summary>
    /// Empties the candidate grid and scrolls back to the start. The loop ends only if each destroy
    /// removes the child from the grid at once, since it always takes child 0.
    /// </summary>
    void mon_list_remove() {

        GameObject mobj_ScrollView = m_help_list_cover.transform.Find("Scroll View").gameObject;
        GameObject mobj_grid  = mobj_ScrollView.transform.Find("Grid").gameObject;


        if (mobj_grid != null)
        {
            Transform child_tr = mobj_grid.transform;

            while (child_tr.childCount > 0)
            {
                NGUITools.Destroy(child_tr.GetChild(0).gameObject);
            }
        }



        UIScrollView uscroll_view = mobj_ScrollView.GetComponent<UIScrollView>();
        uscroll_view.ResetPosition();

    }




    bool is_helper(int monster_number) {

        for (int i=0  ;  i<  ma2Global.pref.n_helpers  ;  i++)
        {
            if (ma2Global.pref.helpers[i]==monster_number)
            {
                return true;
            }
        }

        return false;
    }




    /// <summary>
    /// Maps the number to a catalogue entry, with entry 0 if none matches. It refuses at max level,
    /// then checks every item kind the next level needs against the inventory. Both branches set
    /// inventory_ix equal to i, so kind i is compared with items[i]. Any shortfall gives false. If
    /// nothing is needed the count stays 0, which also gives false. Needing 100 coins and 3 of item
    /// 2 while holding 150 and 3 gives a count of 2 and true.
    /// </summary>
    bool can_upgrade_monster(int monster_number) {

        int cur_level = ma2Global.pref.mon_level[monster_number];
        int next_level = cur_level + 1;




        int mc_ix = 0;


        // u での monster 番号から 外部データにアクセスするときの monster のインデックスを得る。
        // u が増えると、インデックスも増えるので、ちゃんと u で 常にアクセスする必要がある。
        for (int a=0  ;  a<  ma2Global.mc_monsters.inner.Length ;  a++                          )
        {

            if (ma2Global.mc_monsters.inner[a].teki_number == monster_number)
            {
                mc_ix = a;
                break;
            }
        }


        if (cur_level >= ma2Global.mc_monsters.inner[mc_ix].max_mon_level) {


            return false;
        }





        // 次のレベルにアップグレードするために 必要なアイテムを運営スケジュールデータから調べて、現状のアイテムと比べる。

        int are_ok_or_no_need  = 0;

        for (int i=0  ;  i<  ma2Global.IX_ITEM  ;  i++             )
        {
            int index = ma2Utils.calc_MonsterLevel_ix(monster_number, i, next_level);

            int needs_item_number = ma2Global.mc_monsterlevel.needs_item[index];


            if (needs_item_number > 0)
            {                
                int inventory_ix;   // decide inventory index from item number.
                if (i == 0) {
                    inventory_ix = i; // index of coin is zero.
                }
                else {
                    inventory_ix = 1 + (i - 1);
                }




                if (ma2Global.pref.items[inventory_ix] >= needs_item_number) {
                    are_ok_or_no_need ++; // OK
                }
                else {
                    return false; // モンスターの次のレベルにアップグレードするために必要なアイテムのうち、持っていないアイテムが在る。
                }




            }

        }









        // 全てのアイテムがOKか、Okか NoNeed でないと、有資源、無資源、どちらでもない。

        // あとは、全部が のーにーど

        if (are_ok_or_no_need<= 0)
        {

            return false;
        }



        return true;



        

    }





    /// <summary>
    /// Says which grid an entry belongs to, and so which tap handler and argument it gets.
    /// </summary>
    public enum MonsterListName {
        list_for_helper,
        cur_helper
    }


    /// <summary>
    /// Candidate entries pass the monster number to OnTapMonInHelpList. Current-helper entries pass
    /// their slot in pref.helpers to OnTapMonInCurHelper. Any other value falls to the second case.
    /// The helper icon is hidden in both.
    /// </summary>
    void set_one_monster_info_to_monster_prefab(MonsterListName which_list, GameObject one_mon, int monster_number, int helper_ix) {


        GameObject mobj_spr  = one_mon.transform.Find("mon_spr").gameObject;
        mobj_spr.GetComponent<UISprite>().spriteName = ma2Utils.get_monster_sprite_name(monster_number);




        EventDelegate event_delegate;

        switch (which_list)
        {
            case MonsterListName.list_for_helper:
                event_delegate = new EventDelegate(this, "OnTapMonInHelpList");
                event_delegate.parameters[0].value = monster_number;
                break;
            case MonsterListName.cur_helper:
            default:
                event_delegate = new EventDelegate(this, "OnTapMonInCurHelper");
                event_delegate.parameters[0].value = helper_ix;
                break;
        }



        UIButton ubutton = one_mon.GetComponent<UIButton>();
        ubutton.onClick.Add(event_delegate);






        // このリストの時のモンスターには、ヘルパーアイコンは付けない
        GameObject mobj_helper_icon  = one_mon.transform.Find("helper_spr").gameObject;
        mobj_helper_icon.SetActive(false);





    }








    /// <summary>
    /// Rebuilds the helper-candidate grid for tab 1 to 4, which are normal, debuff-type,
    /// defence-down or freeze, and heal monsters. It also sets m_n_monsters_in_this_tab for
    /// show_help_list.
    /// </summary>
    void mon_list_reset(int new_tab_number) {

        mon_list_remove();

        // Stored so helper changes can rebuild the same tab.
        m_cur_mon_list_tab_number = new_tab_number;

        GameObject mobj_t1 = m_help_list_cover.transform.Find("Tab1").gameObject;
        GameObject mobj_t2 = m_help_list_cover.transform.Find("Tab2").gameObject;
        GameObject mobj_t3 = m_help_list_cover.transform.Find("Tab3").gameObject;
        GameObject mobj_t4 = m_help_list_cover.transform.Find("Tab4").gameObject;
        mobj_t1.GetComponent<UISprite>().spriteName = m_cur_mon_list_tab_number == 1 ? "tab_monster_a_on" : "tab_monster_a_off";
        mobj_t2.GetComponent<UISprite>().spriteName = m_cur_mon_list_tab_number == 2 ? "tab_monster_b_on" : "tab_monster_b_off";
        mobj_t3.GetComponent<UISprite>().spriteName = m_cur_mon_list_tab_number == 3 ? "tab_monster_c_on" : "tab_monster_c_off";
        mobj_t4.GetComponent<UISprite>().spriteName = m_cur_mon_list_tab_number == 4 ? "tab_monster_d_on" : "tab_monster_d_off";




        GameObject mobj_ScrollView = m_help_list_cover.transform.Find("Scroll View").gameObject;
        GameObject mobj_grid  = mobj_ScrollView.transform.Find("Grid").gameObject;










        int n_found = 0;

        m_n_monsters_in_this_tab = 0;



        // Walks the catalogue in order and skips monsters never caught (mon_count 0 or less).
        for (int expanded_ix = 0; expanded_ix < ma2Global.mc_monsters.inner.Length; expanded_ix++)
        {

            int real_monster_number = ma2Global.mc_monsters.inner[expanded_ix].teki_number;

            if (ma2Global.pref.mon_count[real_monster_number] <= 0                                                                          )
            {
                continue;
            }
            n_found += 1;




            // Tab numbers outside 1 to 4 apply no type filter.
            if (m_cur_mon_list_tab_number == 1)
            {
                
                if (ma2Global.mc_monsters.inner[expanded_ix].mon_type != ma2Global.MonsterType.normal               )
                {
                    continue;
                }
                
            }
            else if (m_cur_mon_list_tab_number == 2)
            {
                if (ma2Global.mc_monsters.inner[expanded_ix].mon_type != ma2Global.MonsterType.ichi                 &&
                    ma2Global.mc_monsters.inner[expanded_ix].mon_type != ma2Global.MonsterType.attack_up            &&
                    ma2Global.mc_monsters.inner[expanded_ix].mon_type != ma2Global.MonsterType.attack_down                )
                {
                    continue;
                }
            }
            else if (m_cur_mon_list_tab_number == 3)
            {
                if (ma2Global.mc_monsters.inner[expanded_ix].mon_type != ma2Global.MonsterType.defence_down          &&
                    ma2Global.mc_monsters.inner[expanded_ix].mon_type != ma2Global.MonsterType.freeze                )
                {
                    continue;
                }
            }
            else if (m_cur_mon_list_tab_number == 4)
            {
                if (ma2Global.mc_monsters.inner[expanded_ix].mon_type != ma2Global.MonsterType.heal                  )
                {
                    continue;
                }
            }



            // 生け捕りできた数から現在助っ人にしている数を減らす
            int n_map_helper_wait = ma2Global.pref.mon_count[real_monster_number];


            // n_map_helper_wait は一旦何にでもなりうる数。
            if (n_map_helper_wait > 1)
            {
                // Capped at one, so a monster is listed at most once. It drops out as soon as it
                // is a helper: mon_count 3 with one helper slot gives 1 - 1 = 0, so it is skipped.
                n_map_helper_wait = 1;
            }

            

            // 今助っ人にしているモンスターの分を数から減らす
            for (int i = 0; i < ma2Global.pref.n_helpers; i++)
            {
                if (ma2Global.pref.helpers[i] == real_monster_number)
                {
                    n_map_helper_wait -= 1;
                }
            }
            



            if (n_map_helper_wait <= 0)
            {

                // 展開できたけど 助っ人待機にできるモンスターがいなかった場合
                continue;
            }







            // ここから大体、頭のところへ助っ人を展開する時と同じ。

            GameObject one_mon = NGUITools.AddChild(mobj_grid, m_mon_list_one_prefab);


            // 生け捕りに成功したモンスターから リストの項目作成する。（このモンスターは助っ人ではないとする）
            set_one_monster_info_to_monster_prefab(MonsterListName.list_for_helper, one_mon, real_monster_number,0);



            one_mon.SetActive(true);

            // Read by show_help_list to decide whether to try the next tab.
            m_n_monsters_in_this_tab++;



        }



        UIGrid uGrid = mobj_grid.GetComponent<UIGrid>();
        // The grid lays out its new children only when Reposition is called.
        uGrid.Reposition();



        UIScrollView uscroll_view = mobj_ScrollView.GetComponent<UIScrollView>();
        uscroll_view.ResetPosition();




    }



    /// <summary>
    /// Number of entries the last mon_list_reset placed in the grid.
    /// </summary>
    int m_n_monsters_in_this_tab ;



    // UI Button Events // UI Button Events // UI Button Events // UI Button Events
    public void help_list_tab_1() {

        ma2Global.sound_se_click();

        mon_list_reset(1);
    }


    public void help_list_tab_2() {

        ma2Global.sound_se_click();

        mon_list_reset(2);
    }



    public void help_list_tab_3() {

        ma2Global.sound_se_click();

        mon_list_reset(3);
    }



    public void help_list_tab_4() {

        ma2Global.sound_se_click();

        mon_list_reset(4);
    }





    /// <summary>
    /// Opens on the first of tabs 1 to 4 that has candidates. If all four are empty it rebuilds tab
    /// 1 again, so the list ends on tab 1, empty. The head row of current helpers is built last.
    /// </summary>
    public void show_help_list() {


        ma2Global.sound_se_click();


        m_help_list_cover.SetActive(true);



        // 表示しているリストの中が、現在展開しているモンスターがいない場合は、モンスターが1匹でも在るところまで飛ぶ。

        // 飛び先が存在しない場合は、遷移しない。

        // モンスターがいる場合は 一応遷移する。


        mon_list_reset(1);
        if (m_n_monsters_in_this_tab == 0)
        {
            mon_list_reset(2);
            if (m_n_monsters_in_this_tab == 0)
            {
                mon_list_reset(3);
                if (m_n_monsters_in_this_tab == 0)
                {
                    mon_list_reset(4);
                    if (m_n_monsters_in_this_tab == 0)
                    {
                        mon_list_reset(1);
                    }
                }
            }
        }


        mon_helper_reset();




    }





    /// <summary>
    /// Both grids are emptied, so the next opening rebuilds them from pref data.
    /// </summary>
    public void help_list_b_close() {


        mon_helper_clear();
        mon_list_remove();


        m_help_list_cover.SetActive(false);



    }


    







    public void OnTapMonInHelpList(int monster_number) {

        ma2Global.sound_se_click();

        show_monster_info(monster_number, true);
    }




    /// <summary>
    /// helper_ix is the slot at build time. Every add or remove rebuilds the head row, so the index
    /// matches pref.helpers when tapped.
    /// </summary>
    public void OnTapMonInCurHelper(int helper_ix) {

        ma2Global.sound_se_click();

        show_monster_info( ma2Global.pref.helpers[helper_ix],       true);
    }





    void mon_helper_clear() {
        // 頭の助っ人リスト

        GameObject mobj_head = m_help_list_cover.transform.Find("head").gameObject;
        GameObject mobj_grid = mobj_head.transform.Find("HelperGrid").gameObject;

        if (mobj_grid != null)
        {
            Transform child_tr = mobj_grid.transform;

            while (child_tr.childCount > 0)
            {
                NGUITools.Destroy(child_tr.GetChild(0).gameObject);
            }
        }

    }






    /// <summary>
    /// One entry per helper slot from 0 to n_helpers - 1, in slot order, each carrying its slot
    /// index.
    /// </summary>
    void mon_helper_reset() {

        mon_helper_clear();


        GameObject mobj_head = m_help_list_cover.transform.Find("head").gameObject;
        GameObject mobj_grid = mobj_head.transform.Find("HelperGrid").gameObject;



        for (int i = 0; i < ma2Global.pref.n_helpers; i++)
        {

            GameObject one_mon = NGUITools.AddChild(mobj_grid, m_mon_list_one_prefab);


            // 生け捕りに成功したモンスターから 助っ人リストの項目作成する。
            set_one_monster_info_to_monster_prefab(MonsterListName.cur_helper, one_mon, ma2Global.pref.helpers[i],i);


            one_mon.SetActive(true);

        }



        UIGrid uGrid = mobj_grid.GetComponent<UIGrid>();
        uGrid.Reposition();



    }




	public void b_goto_route() {

        ma2Global.sound_se_click();

        SceneManager.LoadScene("scn_route");
    }



    public void se_click() {
        ma2Global.sound_se_click();


    }



    /// <summary>
    /// Plays only when sound effects are on in the save data; se_clear_job below works the same
    /// way.
    /// </summary>
    public void se_buki_up()
    {
        if (!ma2Global.pref.se_is_off)
        {
            m_se_player.PlayOneShot(m_se_arm_levelup);
        }
    }


    public void se_window_open()
    {
        ma2Global.sound_se_window();
    }



	public void se_clear_job()
    {
        if (!ma2Global.pref.se_is_off)
        {
            m_se_player.PlayOneShot(m_se_kuchiire_clear);
        }
    }




}
