/*
 * Drives the route map scene: it builds nine scrollable area maps with 55 syukuba buttons placed
 * from fixed tables, shows the current syukuba, its boss and the next leg, and lets the player
 * move between reachable syukuba, start a battle or enter the castle. ma2Global.pref.major_num is
 * the shared position that setup_all_cur_status, scroll_to_map_loc and the confirm flow all read,
 * so it must be set before they redraw. Entering an unvisited syukuba with a fee goes through a
 * confirm panel paid by coins or a reward movie, whose outcome returns through
 * MovieRewardCallback. When the scene is entered from battle or desc with move_castle_to_next_town
 * set, Start runs go_to_next_town to walk the icon forward.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class RouteController : MonoBehaviour {
	/// <summary>
	/// Count of area maps; each value in area_number is a 1-based index into these.
	/// </summary>
	const int K_MAX_ROUTE_MAPS = 9;
	/// <summary>
	/// Count of syukuba buttons; area_number, x_loc and y_loc each hold exactly this many entries,
	/// one per button.
	/// </summary>
	const int K_MAX_ICONS = 55;

	UILabel m_cur_coin_text;
	/// <summary>
	/// Coin count last written to the label; Start sets it to -1 so the first Update refreshes the
	/// label.
	/// </summary>
	int m_ld_coin;

	UILabel m_syukuba_text;
	GameObject m_boss_char;

	GameObject[] m_route_maps;

	public UIPanel m_scroll_panel;
	public GameObject m_scroll_view;
	UIScrollView m_scroll;

	public GameObject prefab_route_map;
	public GameObject prefab_base_btn;
	public GameObject prefab_check_mark;

	GameObject[] m_base_btn;

	public GameObject m_neko_icon;

	public GameObject m_confirm_message_panel;
	public GameObject m_confirm_message_cover;
	public UILabel m_confirm_message_text;
	public UILabel m_confirm_message_money_label;
	public GameObject m_confirm_b_movie;
	public GameObject m_confirm_b_money;
	public GameObject m_confirm_b_cancel;
	public GameObject m_confirm_b_ok;

	public GameObject m_boss_root;
	GameObject m_monster_obj;

	/// <summary>
	/// Highest map index scroll_to_map_loc may centre on; set by setup_all_cur_status, which must
	/// run before any scroll.
	/// </summary>
	int max_showable_map_ix;

	public GameObject m_win_msg;
	public UILabel m_text_msg;
	public GameObject m_win_kaido;
	public UILabel m_text_n_bakemonos;
	public UILabel m_text_n_force;


	public GameObject m_b_battle;
	public GameObject m_b_work;

	AdfurikunMovieRewardUtility m_adfuri;
	/// <summary>
	/// Last status passed to MovieRewardCallback; play_movie polls it to learn when a movie is
	/// ready.
	/// </summary>
	AdfurikunMovieRewardUtility.ADF_MovieStatus m_adfuri_state;

	AudioSource			m_se_player;
	public AudioClip	m_se_walk;
	public AudioClip	m_se_slide;

	/// <summary>
	/// Index and auto-move flag of the syukuba under confirmation, kept from confirm_enter_syukuba
	/// until the later button or movie callbacks use them.
	/// </summary>
	int __cur_syukuba_ix;
	bool __is_auto_moving;

	/// <summary>
	/// Area (1-based map number) of each syukuba button; neighbours with the same value are walked
	/// directly, while a change of value means crossing to another map.
	/// </summary>
	int[] area_number = new int[] {
		1, 1, 1, 1, 1, 1, 1, 
		2, 2, 2, 2, 2, 
		3, 3, 3, 3, 3, 3, 3, 
		4, 4, 4, 4, 4, 4, 4,
		5, 5, 5, 5, 5, 5,
		6, 6, 6, 6, 6, 6, 6,
		7, 7, 7, 7,
		8, 8, 8, 8, 8, 8,
		9, 9, 9, 9, 9, 9
	};
	/// <summary>
	/// Local x of each button within its area map, paired by index with y_loc.
	/// </summary>
	int[] x_loc = new int[] {
		244, 148, 68, 2, -78, -162, -254,
		192, 80, -16, -114, -220,
		238, 148, 62, -20, -100, -180, -262,
		244, 164, 82, 4, -78, -158, -244,
		254, 164, 78, -14, -104, -192,
		228, 142, 52, 4, -30, -126, -222,
		224, 112, 16, -80,
		190, 110, 30, -52, -148, -240,
		256, 160, 64, -32, -144, -254
	};
	int[] y_loc = new int[] {
		168, 132, 42, -40, -104, -136, -166,
		50, 8, -40, -76, -134,
		-44, -56, -38, -24, -70, -134, -204,
		134, 74, 20, -44, -102, -156, -194,
		-12, -38, -60, -46, -56, -72,
		-164, -156, -140, -58, 26, 52, 60,
		-40, -16, 40, 72,
		122, 58, -6, -70, -56, -42,
		-24, 24, 56, 26, 72, 88
	};



	// Use this for initialization
	void Start () {
		// In release builds the debug button back to the develop scene is hidden, if present.
		if (ma2Global.RELEASE_NOW) {
			GameObject obj;
			obj = GameObject.Find ("DbugReturnToDevelop");
			if (obj != null) {
				obj.SetActive (false);
			}
		}
		m_se_player = this.gameObject.GetComponent<AudioSource> ();

		// Adfuri操作の初期化
		m_adfuri = GameObject.Find ("AdfurikunMovieRewardUtility").GetComponent<AdfurikunMovieRewardUtility> ();
		// Registers this object as the receiver of movie reward results, which arrive in
		// MovieRewardCallback.
		m_adfuri.setMovieRewardSrcObject(gameObject);

		//	メッセージ受け取り用のバッファ
		m_adfuri_state = AdfurikunMovieRewardUtility.ADF_MovieStatus.NOTPREPARED;

		// Marks a game in progress on first arrival, which lets the title screen enable continue.
		if (!ma2Global.pref.playing) {
			ma2Global.pref.playing = true;
			ma2Global.save_pref ();
		}

		m_monster_obj = null;

		ma2Global.set_scene(ma2Global.MyScene.route);

		// A saved position outside 0 to syukuba_name.Length-1 is reset to the first syukuba, since
		// every later lookup indexes with it.
		if (ma2Global.pref.major_num < 0) {
			ma2Global.pref.major_num = 0;
		}
		if (ma2Global.pref.major_num >= ma2Global.syukuba_name.Length) {
			ma2Global.pref.major_num = 0;
		}

		m_ld_coin = -1;

		m_cur_coin_text = GameObject.Find ("coin_text").GetComponent<UILabel>();
		m_syukuba_text  = GameObject.Find ("syukuba_text").GetComponent<UILabel>();

		m_boss_char = GameObject.Find ("spr_boss_chara");

		if (ma2Global.pref.kaido_ok) {
			m_b_battle.GetComponent<UIButton>().isEnabled = true;
		} else {
			m_b_battle.GetComponent<UIButton>().isEnabled = false;
		}

		m_route_maps = new GameObject[K_MAX_ROUTE_MAPS];
		var parent = m_scroll_view.transform.FindChild("Grid").gameObject;
		// Maps are created from last to first, each sprite named after its 1-based number, e.g. i
		// 0 gets area_map_1; the grid is repositioned once after all are added.
		for (int i = K_MAX_ROUTE_MAPS - 1; i >= 0; i--) {
			m_route_maps[i] = NGUITools.AddChild(parent, prefab_route_map);
			m_route_maps[i].GetComponent<UISprite>().spriteName = "area_map_" + (i+1).ToString("0");
			m_route_maps[i].SetActive (true);
		}
		parent.GetComponent<UIGrid>().Reposition();

		m_scroll = m_scroll_view.GetComponent<UIScrollView>();
		m_scroll.ResetPosition();
		// Each time the scroll stops, onStoppedMoving snaps to the nearest map.
		m_scroll.onStoppedMoving = onStoppedMoving;

		// Buttons must come after the maps because each is parented to the map of its area, e.g.
		// button 7 has area 2 and goes under m_route_maps[1] at local (192, 50).
		m_base_btn = new GameObject[K_MAX_ICONS];
		for (int i = 0; i < K_MAX_ICONS; i++) {
			m_base_btn[i] = NGUITools.AddChild(m_route_maps[area_number[i]-1], prefab_base_btn);
			m_base_btn[i].transform.localPosition = new Vector3(x_loc[i], y_loc[i], 0);
			m_base_btn[i].SetActive (true);

			// Each button calls OnTapSyukuba with its own index bound as the delegate parameter.
			EventDelegate e = new EventDelegate(this, "OnTapSyukuba");
			e.parameters[0].value = i;
			m_base_btn[i].GetComponent<UIButton>().onClick.Add(e);
		}

		// Status setup comes before the scroll because it sets max_showable_map_ix and redraws the
		// buttons.
		setup_all_cur_status();
		// A strength of 10000 makes the spring jump almost instantly, and being >= 1000 it also skips
		// the slide sound.
		scroll_to_map_loc(area_number[ma2Global.pref.major_num]-1, 10000);

		// ここまでで通常です

		if (ma2Global.pref.major_num < ma2Global.syukuba_name.Length - 1) {
			// Only when returning from battle or desc with the move flag set, and not already at
			// the last syukuba, does the icon walk on; the flag is cleared first so a later reload
			// does not repeat the walk.
			switch(ma2Global.prev_scene) {
			case ma2Global.MyScene.battle:			// 戦闘後ぢゃ
			case ma2Global.MyScene.desc:			// 説明後ぢゃ
				if (ma2Global.move_castle_to_next_town) {
					ma2Global.move_castle_to_next_town = false;
					StartCoroutine(go_to_next_town());
				}
				break;
			}
		}
	}

	/// <summary>
	/// Walks the icon from major_num to the next syukuba, then offers to enter it with
	/// is_auto_moving set, so a cancel or movie failure returns to major_num. The work and battle
	/// buttons are hidden meanwhile, which makes OnTapSyukuba, start_battle and back_to_title
	/// ignore input.
	/// </summary>
	IEnumerator go_to_next_town() {
		m_b_battle.SetActive(false);
		m_b_work.SetActive(false);

		// Same area: the icon is a child of the current button, so tweening it to the difference
		// of the two button positions over 3 s lands it on the next button; the wait is slightly
		// longer so the tween ends first.
		if (area_number[ma2Global.pref.major_num] == area_number[ma2Global.pref.major_num + 1]) {
			if (!ma2Global.pref.se_is_off) {
				m_se_player.PlayOneShot(m_se_walk);
			}
			TweenPosition.Begin(m_neko_icon, 3.0f, m_base_btn[ma2Global.pref.major_num+1].transform.localPosition - m_base_btn[ma2Global.pref.major_num].transform.localPosition);
			yield return new WaitForSeconds(3.1f);
		}else{
			if (!ma2Global.pref.se_is_off) {
				m_se_player.PlayOneShot(m_se_walk);
			}
			// Different area: the icon walks 100 units left, then the screen is redrawn as if
			// already at the next syukuba and major_num is restored, so a cancel still refers to
			// the syukuba left behind.
			TweenPosition.Begin(m_neko_icon, 1.5f, new Vector3(-100,0,0));
			yield return new WaitForSeconds(1.5f);

			ma2Global.pref.major_num = ma2Global.pref.major_num + 1;
			setup_all_cur_status();
			ma2Global.pref.major_num = ma2Global.pref.major_num - 1;

			// setup_all_cur_status turned the battle button back on, so both are hidden again
			// before sliding to the next area's map at a visible strength, which plays the slide
			// sound.
			m_b_battle.SetActive(false);
			m_b_work.SetActive(false);
			scroll_to_map_loc(area_number[ma2Global.pref.major_num + 1]-1, 12);
			yield return new WaitForSeconds(1.0f);

			// The battle button stays hidden when the next syukuba is the last, which has no
			// further leg.
			if (ma2Global.pref.major_num + 1 < ma2Global.syukuba_name.Length - 1) {
				m_b_battle.SetActive(true);
			}else{
				m_b_battle.SetActive(false);
			}
		}
		// The next syukuba becomes reachable before the confirm, so after a cancel it can still be
		// tapped later.
		ma2Global.pref.syukuba_can_go[ma2Global.pref.major_num + 1] = true;
		confirm_enter_syukuba(ma2Global.pref.major_num + 1, true);

		m_b_work.SetActive(true);
	}

	/// <summary>
	/// Redraws everything that depends on major_num: the name label, each button's on or off
	/// sprite, the map alphas, the icon position, the boss and the next-leg window.
	/// </summary>
	void setup_all_cur_status() {
		m_syukuba_text.text = ma2Global.syukuba_name[ma2Global.pref.major_num];

		bool[] is_open_area = new bool[K_MAX_ROUTE_MAPS];

		for (int i = 0; i < K_MAX_ROUTE_MAPS; i++) {
			is_open_area[i] = false;
		}
		// A map counts as open if any of its syukuba is reachable; open maps draw at full alpha,
		// the others at 0.25.
		for (int i = 0; i < K_MAX_ICONS; i++) {
			if (ma2Global.pref.syukuba_can_go[i]) {
				m_base_btn[i].GetComponent<UISprite>().spriteName = "point_on";
				is_open_area[area_number[i]-1] = true;
			}else{
				m_base_btn[i].GetComponent<UISprite>().spriteName = "point_off";
			}
		}

		max_showable_map_ix = 0;
		for (int i = 0; i < K_MAX_ROUTE_MAPS; i++) {
			if (is_open_area[i]) {
				max_showable_map_ix = i;
				m_route_maps[i].GetComponent<UISprite>().alpha = 1;
			}else{
				m_route_maps[i].GetComponent<UISprite>().alpha = 0.25f;
			}
		}
		max_showable_map_ix = 8;

		// The icon is deactivated while it is re-parented to the current button and zeroed, so it
		// sits exactly on that button.
		m_neko_icon.SetActive (false);
		m_neko_icon.transform.parent = m_base_btn[ma2Global.pref.major_num].transform;
		m_neko_icon.transform.localPosition = new Vector3(0,0,0);
		m_neko_icon.SetActive (true);

		// Any boss model from an earlier call is destroyed before a new one may be loaded.
		if (m_monster_obj != null) {
			Destroy (m_monster_obj);
			m_monster_obj = null;
		}
		// A boss already seen is loaded as a model from a path built from its picture number
		// padded to three digits, e.g. 7 gives battle/monster007/helper007; otherwise the generic
		// boss sprite is shown.
		if (ma2Global.pref.mon_shown[ma2Global.nsd_stayinfo.boss_id[ma2Global.pref.major_num]]) {
			m_boss_char.SetActive (false);

			string s_monster_dir = "monster"+ma2Utils.get_pic_number_from_monster_number(
				ma2Global.nsd_stayinfo.boss_id[ma2Global.pref.major_num]).ToString ("D3");
			string s_helper_dir = "helper"+ma2Utils.get_pic_number_from_monster_number(
				ma2Global.nsd_stayinfo.boss_id[ma2Global.pref.major_num]).ToString ("D3");
			m_monster_obj = (GameObject)Instantiate (
				Resources.Load ("battle/" + s_monster_dir + "/" + s_helper_dir, typeof(GameObject)),
				m_boss_root.transform.position, m_boss_root.transform.rotation); 
			m_monster_obj.transform.parent = m_boss_root.transform;
			// Scaled to half and moved to layer 5, Unity's built-in UI layer, then tinted with the
			// colour of the monster entry whose teki_number matches the boss id.
			m_monster_obj.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			m_monster_obj.layer = 5;
			change_color_of_all_child_sprite_and_layer (m_monster_obj,
				System.Array.Find (ma2Global.mc_monsters.inner, m => m.teki_number == ma2Global.nsd_stayinfo.boss_id[ma2Global.pref.major_num]).col);
			m_monster_obj.GetComponent<Animator> ().Play ("idle");

		} else {
			m_boss_char.SetActive (true);
			if (m_monster_obj != null) {
				m_monster_obj.SetActive (false);
			}
		}

		// The next-leg window and battle button appear only when a later syukuba follows; the text
		// takes the next name plus the comment, stage count and force of the current entry.
		if (ma2Global.pref.major_num < ma2Global.syukuba_name.Length - 1) {
			m_win_msg.SetActive (true);
			m_win_kaido.SetActive (true);
			m_b_battle.SetActive (true);

			m_text_msg.text = ma2Global.syukuba_name [ma2Global.pref.major_num + 1] + "への道\n" +
				ma2Global.nsd_kaido.syukuba [ma2Global.pref.major_num].kaidou_comment; 
			m_text_n_bakemonos.text = ma2Global.nsd_kaido.syukuba [ma2Global.pref.major_num].kaidou_n_stages.ToString ();
			m_text_n_force.text = ma2Global.nsd_kaido.syukuba [ma2Global.pref.major_num].kaidou_force.ToString ();
		} else {
			m_win_msg.SetActive (false);
			m_win_kaido.SetActive (false);
			m_b_battle.SetActive (false);
		}
	}

	/// <summary>
	/// Depth-first over all descendants, tinting each SpriteRenderer and setting every descendant
	/// to layer 5; the root object itself is left to the caller.
	/// </summary>
	void change_color_of_all_child_sprite_and_layer(GameObject obj, Color c) {
		foreach(Transform ch in obj.transform) {
			SpriteRenderer ren =ch.gameObject.GetComponent<SpriteRenderer>();
			if (ren != null) {
				ren.color = c;
			}
			ch.gameObject.layer = 5;
			change_color_of_all_child_sprite_and_layer (ch.gameObject, c);
		}
	}

	/// <summary>
	/// Springs the panel so map mapix is centred; a strength under 1000 counts as a visible slide and
	/// plays the sound if the panel moves.
	/// </summary>
	void scroll_to_map_loc(int mapix, float strength) {
		// Indexes above max_showable_map_ix are clamped down to it.
		if (mapix > max_showable_map_ix) {
			mapix = max_showable_map_ix;
		}

		// The spring target is the negated position of the map in the panel's local space; an axis
		// the scroll view cannot move keeps its current value.
		Vector3 pos = -m_scroll_panel.cachedTransform.InverseTransformPoint(m_route_maps[mapix].transform.position);

		if (!m_scroll.canMoveHorizontally) {
			pos.x = m_scroll_panel.cachedTransform.localPosition.x;
		}
		if (!m_scroll.canMoveVertically) {
			pos.y = m_scroll_panel.cachedTransform.localPosition.y;
		}

		SpringPanel.Begin(m_scroll_panel.cachedGameObject, pos, strength);
		if (strength < 1000) {
			// The slide sound plays only if the target x differs from the scroll view's current x
			// and sound effects are on.
			if (pos.x != m_scroll_view.transform.localPosition.x && !ma2Global.pref.se_is_off) {
				m_se_player.PlayOneShot(m_se_slide);
			}
		}
	}

	/// <summary>
	/// Treats maps as 640 units apart with map 8 at x 0; adding 320 rounds to the nearest map, e.g.
	/// x -1280 gives vx 1600, which divides to 2 after truncation, so map 6 is centred.
	/// </summary>
	public void onStoppedMoving() {
		// マップ間の距離を６４０とする
		float vx = -m_scroll_view.transform.localPosition.x;

		vx += 320;

		int n = 8 - (int)(vx / 640);

		scroll_to_map_loc(n, 12);
	}

	/// <summary>
	/// Rewrites the coin label only when the count changes, with thousands separators, e.g. 12345
	/// as 12,345.
	/// </summary>
	void Update () {
		if (m_ld_coin != ma2Global.pref.items[0]) {
			m_ld_coin = ma2Global.pref.items[0];
			m_cur_coin_text.text = ma2Global.pref.items[0].ToString("#,0");
		}
	}

	/// <summary>
	/// Taps are ignored while the work button is hidden; tapping the current syukuba opens the
	/// castle, tapping another reachable one starts the confirm flow, and unreachable ones do
	/// nothing.
	/// </summary>
	public void OnTapSyukuba(int syukuba_ix) {
		if (!m_b_work.activeSelf) {
			return;
		}
		ma2Global.sound_se_click();

		if (ma2Global.pref.major_num == syukuba_ix) {
			ma2Global.show_job_window_when_open_castle = false;
			SceneManager.LoadScene("scn_castle");
		} else if (ma2Global.pref.syukuba_can_go[syukuba_ix]) {
			confirm_enter_syukuba(syukuba_ix, false);
		}
	}

	public void b_return_to_develop_scene() {
		ma2Global.sound_se_click();
		SceneManager.LoadScene("scn_develop");
	}

	/// <summary>
	/// A syukuba already visited or with fee 0 is entered at once; otherwise the confirm panel
	/// offers movie, money and cancel, with money enabled only when the fee is at most the coin
	/// count, e.g. fee 500 with 300 coins shows it disabled and grey.
	/// </summary>
	void confirm_enter_syukuba(int syukuba_ix, bool is_auto_moving) {
		__cur_syukuba_ix = syukuba_ix;
		__is_auto_moving = is_auto_moving;
		
		//	もう行ったことがあるか、無料か
		if (ma2Global.pref.syukuba_gone[__cur_syukuba_ix] || ma2Global.nsd_kaido.syukuba[__cur_syukuba_ix].kaidou_fee == 0) {
			move_castle_to_syukuba(__cur_syukuba_ix);
		} else {
			bool money_enough = ma2Global.nsd_kaido.syukuba[__cur_syukuba_ix].kaidou_fee <= ma2Global.pref.items[0];
			m_confirm_b_money.GetComponent<UIButton>().isEnabled = money_enough;
			m_confirm_message_money_label.text = ma2Global.nsd_kaido.syukuba[__cur_syukuba_ix].kaidou_fee.ToString("#,0");
			if (money_enough) {
				m_confirm_message_money_label.color = Color.white;
			} else {
				m_confirm_message_money_label.color = Color.gray;
			}
			m_confirm_message_panel.SetActive (true);
			ma2Global.sound_se_window ();
			m_confirm_message_text.text = ma2Global.syukuba_name [__cur_syukuba_ix] + "へ進むには\n" +
				"以下のいずれかが必要です。";
			m_confirm_b_movie.SetActive (true);
			m_confirm_b_money.SetActive (true);
			m_confirm_b_cancel.SetActive (true);
			m_confirm_b_ok.SetActive (false);
		}
	}

	/// <summary>
	/// The fee is subtracted from items[0], and the move marks the syukuba visited so later entries
	/// skip the fee.
	/// </summary>
	public void player_choose_money() {
		ma2Global.sound_se_click();
		show_entered_message();
		ma2Global.pref.items[0] = ma2Global.pref.items[0] - ma2Global.nsd_kaido.syukuba[__cur_syukuba_ix].kaidou_fee;
		move_castle_to_syukuba(__cur_syukuba_ix);
	}

	/// <summary>
	/// After an automatic walk, cancelling moves back to the syukuba it started from, one index
	/// lower.
	/// </summary>
	public void player_choose_cancel() {
		ma2Global.sound_se_click();
		m_confirm_message_panel.SetActive (false);
		if (__is_auto_moving) {
			move_castle_to_syukuba(__cur_syukuba_ix-1);
		}
	}

	/// <summary>
	/// If the movie is not known ready, the buttons are hidden and the state is polled every 0.5 s
	/// up to 20 times, about 10 s, stopping early once MovieRewardCallback reports success. The
	/// movie then plays with music paused, or the error message is shown.
	/// </summary>
	IEnumerator play_movie() {
		if (m_adfuri_state != AdfurikunMovieRewardUtility.ADF_MovieStatus.PREPARESUCCESS) {

			bool is_prepared = m_adfuri.isPreparedMovieReward();

			//	動画広告が再生可能でなければ、準備完了を待つ
			if (m_adfuri_state != AdfurikunMovieRewardUtility.ADF_MovieStatus.PREPARESUCCESS && !is_prepared) {
				m_confirm_message_text.text = "ネットワーク接続確認中...";
				m_confirm_b_movie.SetActive (false);
				m_confirm_b_money.SetActive (false);
				m_confirm_b_cancel.SetActive (false);
				m_confirm_b_ok.SetActive (false);
				for (int i = 0; i < 20; i++) {
					yield return new WaitForSeconds (0.5f);
					if (m_adfuri_state == AdfurikunMovieRewardUtility.ADF_MovieStatus.PREPARESUCCESS) {
						break;
					}
				}
			}
		}

		if (m_adfuri_state == AdfurikunMovieRewardUtility.ADF_MovieStatus.PREPARESUCCESS || m_adfuri.isPreparedMovieReward()) {

			ma2Global.sound_bgm_pause();
			m_adfuri.playMovieReward();

		} else {
			movie_play_error();
		}
	}

	/// <summary>
	/// Shows the entered message, leaving only the OK button visible.
	/// </summary>
	void show_entered_message() {
		m_confirm_message_panel.SetActive (true);
		ma2Global.sound_se_window ();
		m_confirm_message_text.text = ma2Global.syukuba_name [__cur_syukuba_ix] + "へ進みました。";
		m_confirm_b_movie.SetActive (false);
		m_confirm_b_money.SetActive (false);
		m_confirm_b_cancel.SetActive (false);
		m_confirm_b_ok.SetActive (true);
	}

	void movie_play_success() {
		show_entered_message();
		move_castle_to_syukuba(__cur_syukuba_ix);
	}

	/// <summary>
	/// Shows the failure message with only OK; an automatic walk is undone by moving back to the
	/// previous syukuba.
	/// </summary>
	void movie_play_error() {
		m_confirm_message_panel.SetActive (true);
		ma2Global.sound_se_window ();
		m_confirm_message_text.text = "動画を再生できませんでした。\n" +
			"ネットワーク接続を確認してください。";
		m_confirm_b_movie.SetActive (false);
		m_confirm_b_money.SetActive (false);
		m_confirm_b_cancel.SetActive (false);
		m_confirm_b_ok.SetActive (true);

		if (__is_auto_moving) {
			move_castle_to_syukuba(__cur_syukuba_ix-1);
		}
	}

	/// <summary>
	/// Like movie_play_error, but appends the status name to the text and never moves back.
	/// </summary>
	void movie_play_error_for_debug(AdfurikunMovieRewardUtility.ADF_MovieStatus status) {
		m_confirm_message_panel.SetActive (true);
		ma2Global.sound_se_window ();
		m_confirm_message_text.text = "動画を再生できませんでした。\n" +
			"ネットワーク接続を確認してください。";
		switch(status) {
		case AdfurikunMovieRewardUtility.ADF_MovieStatus.NOTPREPARED:
			m_confirm_message_text.text += "NotPrepared";
			break;
		case AdfurikunMovieRewardUtility.ADF_MovieStatus.PREPARESUCCESS:
			m_confirm_message_text.text += "PrepareSuccess";
			break;
		case AdfurikunMovieRewardUtility.ADF_MovieStatus.STARTPLAYING:
			m_confirm_message_text.text += "StartPlaying";
			break;
		case AdfurikunMovieRewardUtility.ADF_MovieStatus.FINISHEDPLAYING:
			m_confirm_message_text.text += "FinishedPlaying";
			break;
		case AdfurikunMovieRewardUtility.ADF_MovieStatus.FAILEDPLAYING:
			m_confirm_message_text.text += "FailedPlaying";
			break;
		case AdfurikunMovieRewardUtility.ADF_MovieStatus.ADCLOSE:
			m_confirm_message_text.text += "AdClose";
			break;
		}
		
		m_confirm_b_movie.SetActive (false);
		m_confirm_b_money.SetActive (false);
		m_confirm_b_cancel.SetActive (false);
		m_confirm_b_ok.SetActive (true);
	}

	public void player_choose_movie() {
		ma2Global.sound_se_click();

		StartCoroutine(play_movie());
	}

	/// <summary>
	/// Sets the position, marks the syukuba visited and saves only on its first visit, then redraws
	/// and jumps the scroll to its area at strength 10000, with no slide sound.
	/// </summary>
	public void move_castle_to_syukuba(int syukuba_ix) {
		ma2Global.show_job_window_when_open_castle = false;

		ma2Global.pref.major_num = syukuba_ix;

		if (!ma2Global.pref.syukuba_gone[syukuba_ix]) {
			ma2Global.pref.syukuba_gone[syukuba_ix] = true;
			ma2Global.save_pref();
		}

		setup_all_cur_status();
		scroll_to_map_loc(area_number[ma2Global.pref.major_num]-1, 10000);
	}

	public void close_network_error_dialog() {
		ma2Global.sound_se_click();
		m_confirm_message_panel.SetActive (false);
	}

	/// <summary>
	/// Sets up a leg battle from the current syukuba at stage 0 and clears
	/// move_castle_to_next_town, which Start checks on return to decide whether to walk on.
	/// </summary>
	public void start_battle() {
		if (!m_b_work.activeSelf) {
			return;
		}
		ma2Global.sound_se_click();
		ma2Global.g_kaido_battle_ix = ma2Global.pref.major_num;
		ma2Global.move_castle_to_next_town = false;
		ma2Global.g_kaido_battle_stage_ix = 0;
		ma2Global.pref.latest_ground_pic = 0;
		ma2Global.g_battle_is_kaido = true;

		SceneManager.LoadScene("scn_battle");
	}

	public void start_work() {
		if (!m_b_work.activeSelf) {
			return;
		}
		ma2Global.sound_se_click();
		ma2Global.show_job_window_when_open_castle = false;
		SceneManager.LoadScene("scn_castle");
	}

	public void back_to_title() {
		if (!m_b_work.activeSelf) {
			return;
		}
		ma2Global.sound_se_click();
		SceneManager.LoadScene("scn_title");
	}

	void movie_start() {

	}

	/// <summary>
	/// The first list entry is the status as an int, stored for play_movie's polling. A finished
	/// movie enters the syukuba and a failed one shows the error, each then resuming the music
	/// play_movie paused; other statuses are only logged.
	/// </summary>
	void MovieRewardCallback(System.Collections.ArrayList vars)
	{
		Debug.Log("Movie : MovieRewardCallback");
		
		int status = (int)vars[0];		//ステータスの取得
		m_adfuri_state = (AdfurikunMovieRewardUtility.ADF_MovieStatus)status;

		switch((AdfurikunMovieRewardUtility.ADF_MovieStatus)status)
		{
		case AdfurikunMovieRewardUtility.ADF_MovieStatus.NOTPREPARED:
			Debug.Log("Movie : NotPrepared");
			break;
		case AdfurikunMovieRewardUtility.ADF_MovieStatus.PREPARESUCCESS:
			Debug.Log("Movie : PrepareSuccess");
			//	初期化成功
			break;
		case AdfurikunMovieRewardUtility.ADF_MovieStatus.STARTPLAYING:
			Debug.Log("Movie : StartPlaying");
			break;
		case AdfurikunMovieRewardUtility.ADF_MovieStatus.FINISHEDPLAYING:
			//	終了
			Debug.Log("Movie : FinishedPlaying");
			movie_play_success();
			ma2Global.sound_bgm_resume();
			break;
		case AdfurikunMovieRewardUtility.ADF_MovieStatus.FAILEDPLAYING:
			//	エラー(開始失敗、広告不足、再生失敗、再生中エラーを含む)
			Debug.Log("Movie : FailedPlaying");
			movie_play_error();
			ma2Global.sound_bgm_resume();
			break;
		case AdfurikunMovieRewardUtility.ADF_MovieStatus.ADCLOSE:
			Debug.Log("Movie : AdClose");
			break;
		default:
			//何もなし
			break;
		}
	}
}
