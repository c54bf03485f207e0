	/*
	 * Holds the game's shared state in static fields and sets up data, preferences and sound when
	 * the singleton's Awake runs. Awake keeps only the instance equal to Instance and keeps it
	 * across scene loads. It then loads each data asset by name from Resources, allocates the
	 * per-dungeon record arrays and copies the attack-circle asset into the runtime circles. Last,
	 * it loads saved preferences, builds the cat's battle parameters and creates the audio
	 * objects. The other static methods read pref and the loaded assets, so they depend on this
	 * order. set_scene picks background music for each scene, and Update polls it so the title
	 * track hands off to a looping one when it ends.
	 */
	using UnityEngine;

public class ma2Global : SingletonMonoBehaviour<ma2Global>
{
   
	public static bool RELEASE_NOW   = true;
	public static int  DEBUG_NOW  = 0;
    public static bool show_job_window_when_open_castle = false;
    public static bool final_job_is_success = false;
    
    // custom asset
    public const string name_of_custom_asset_attack_test = "MyParams.custom";
    /// <summary>
    /// Awake passes each name constant to Resources.Load, which takes a path under a Resources
    /// folder without the extension: "Assets/Resources/MCNekos.custom.asset" is loaded as
    /// "MCNekos.custom". No method here reads the path constants.
    /// </summary>
    public const string path_of_custom_asset_attack_test = "Assets/Resources/MyParams.custom.asset";
    public const string name_of_custom_asset_BattleParams = "MCBattleParams.custom";
    public const string path_of_custom_asset_BattleParams = "Assets/Resources/MCBattleParams.custom.asset";
    public const string name_of_custom_asset_Monsters = "MCMonsters.custom";
    public const string path_of_custom_asset_Monsters = "Assets/Resources/MCMonsters.custom.asset";
    public const string name_of_custom_asset_MonsterLevel = "MCMonsterLevel.custom";
    public const string path_of_custom_asset_MonsterLevel = "Assets/Resources/MCMonsterLevel.custom.asset";
    public const string name_of_custom_asset_Nekos = "MCNekos.custom";
    public const string path_of_custom_asset_Nekos = "Assets/Resources/MCNekos.custom.asset";
    public const string name_of_custom_asset_Equipments = "MCEquipments.custom";
    public const string path_of_custom_asset_Equipments = "Assets/Resources/MCEquipments.custom.asset";
    /// <summary>
    /// These assets sit under Assets/MapAsset/Resources, a second Resources folder, so the bare
    /// name still resolves through Resources.Load.
    /// </summary>
    public const string name_of_custom_asset_NSD_MapsMap = "NSD_MapsMap";
    public const string path_of_custom_asset_NSD_MapsMap = "Assets/MapAsset/Resources/NSD_MapsMap.asset";
    public const string name_of_custom_asset_NSD_StayInfo = "NSD_StayInfo";
    public const string path_of_custom_asset_NSD_StayInfo = "Assets/MapAsset/Resources/NSD_StayInfo.asset";
    public const string name_of_custom_asset_NSD_Kaido = "NSD_Kaido";
    public const string path_of_custom_asset_NSD_Kaido = "Assets/MapAsset/Resources/NSD_Kaido.asset";
    public const string name_of_custom_asset_NSD_TutorialInfo = "NSD_TutorialInfo";
    public const string path_of_custom_asset_NSD_TutorialInfo = "Assets/MapAsset/Resources/NSD_TutorialInfo.asset";
    
    /// <summary>
    /// These stay null until Awake loads them, and every method that reads them needs that load
    /// first; setup_attack_circle also writes back into test_circle_param.
    /// </summary>
    public static MyCustomAsset        test_circle_param;          // 攻撃円
    public static MC_BattleParams      mc_battle_params;           // 戦闘パラメータ
    public static MC_Monsters          mc_monsters;                // モンスターパラメータ
    public static MC_MonsterLevel      mc_monsterlevel;            // モンスターレベル
    public static MC_Nekos             mc_nekos;                   // にゃんこレベル
    public static MC_Equipments        mc_equipments;              // 装備

    /// <summary>
    /// Awake allocates these: 50 item slots, and K_MAX_HELPERS (5) slots in each of the two monster
    /// arrays, which run in parallel by index.
    /// </summary>
    public static int   [] items_found_in_this_dngn; // このダンジョンで見つけたアイテムの記録
    public static int   [] mon_number_of_got_in_this_dngn; // このダンジョンでゲットしたモンスターの記録
    public static int   [] n_monsters_of_got_in_this_dngn; // このダンジョンでゲットしたモンスターの数の記録
    public static int   neko_exp_in_this_dngn; // このダンジョンで戦って得たにゃんこEXPの記録
    public static bool  back_from_dngn_and_work_fine; // ダンジョンから帰ったとき、きちんと帰っていた
    public static int   g_cur_monster_number; // 現在君がやっつけているモンスターのモンスターリスト上の番号
    /// <summary>
    /// Awake resets this to 0.
    /// </summary>
    public static int   g_cur_monster_ix; // 現在君がやっつけているモンスターのモンスターリスト上のインデックス
    public static bool  g_battle_is_kaido;
    public static int   g_kaido_battle_ix;
    public static bool  move_castle_to_next_town;
    public static int   g_kaido_battle_stage_ix;
    public static bool  this_battle_is_wm; // このバトルがワールドマップであること
    public static bool  final_battle_result_is_win;
    public static int   cur_dngn_ix_b4battle; // ダンジョンに入る前の現在のダンジョンのインデックスの記憶 
    public static int   dngn_x_b4battle; // ダンジョンに入る前の現在位置xの記憶
	public static int   dngn_y_b4battle; // ダンジョンに入る前の現在位置yの記憶 
    public static int   player_loc_x_b4battle; // ダンジョンに入る前の現在位置xの記憶 
    public static int   player_loc_y_b4battle; // ダンジョンに入る前の現在位置yの記憶 
    public static int   player_face_b4battle;
    public static bool  m_player_wants_no_back_to_castle; // プレイヤーは城のメニュー画面に戻りたくないと思ってる true なら戻らない。
    public static int   final_monster_oix ;

    /// <summary>
    /// 19 floors with N_ROOMS_IN_FLOOR 3 rooms each gives K_MAX_ROOMS 57, the same count as
    /// n_monster.
    /// </summary>
    public const  int   K_MAX_FLOORS = 19;
    public const  int   K_MAX_ROOMS  = 57;
    /// <summary>
    /// IX_ITEM matches get_item_name, where 0 is the coin and 1 to 10 are souls, so 11 entries come
    /// first and number 11 is the first material.
    /// </summary>
    public const  int   N_ROOMS_IN_FLOOR = 3, n_monster = 57, IX_ITEM = 11, C_MONSTERS_PER_MAP = 10; // 一階の部屋数, モンスター数, 小判+魂, 一マップの敵数
    public const  string NEKO_ANIM_FACE_N_IDLE = "N_idle", NEKO_ANIM_FACE_E_IDLE = "E_idle", NEKO_ANIM_FACE_W_IDLE = "W_idle", NEKO_ANIM_FACE_S_IDLE = "S_idle";
    public const  string NEKO_ANIM_FACE_N_ENCOUNT = "N_encount", NEKO_ANIM_FACE_E_ENCOUNT = "E_encount", NEKO_ANIM_FACE_W_ENCOUNT = "W_encount", NEKO_ANIM_FACE_S_ENCOUNT = "S_encount";
    /// <summary>
    /// These numbers match the cases in ma2Text.get_item_name: 0 is the coin, 30 is heal and 31 is
    /// 成敗フォース.
    /// </summary>
    public enum VirtualItemType { coin = 0, heal = 30, power = 31 };

    public static int   battle_got_coin        ; // バトルゲットコイン
    public static int   battle_got_force_count ; // バトルゲットアイテム個数（ここでは『成敗フォース』限定！)
    public static int   battle_got_hand_count  ; // バトルゲットアイテム個数（ここでは『引ったくりフォース』限定！)

    public static bool  random_tre_box_exist   ; // バトルゲットのランダム箱存在 
    public static int   random_tre_box_x       ; 
    public static int   random_tre_box_y       ; 

    /// <summary>
    /// Awake loads nsd_mapsmap, nsd_stayinfo, nsd_kaido and nsd_tutorialinfo, and sets nsd_tema to
    /// null; nsd_map is not assigned in this class.
    /// </summary>
    public static NSD_MapsMap    nsd_mapsmap   ;
    public static NSD_Map        nsd_map       ;
    public static NSD_Tema       nsd_tema      ;
    public static NSD_StayInfo   nsd_stayinfo  ;
    public static NSD_Kaido      nsd_kaido     ;
    public static NSD_TutorialInfo nsd_tutorialinfo;

    /// <summary>
    /// Stays null until load_pref runs; the sound methods and calc_neko_battle_param dereference it
    /// without a check.
    /// </summary>
    public static PlayerData    pref = null;

    public const  int   K_MAX_HELPERS         = 5;

    /// <summary>
    /// Base stats from the level table, plus one bonus per equipment slot; calc_neko_battle_param
    /// sums the two into bp.
    /// </summary>
    public struct NekoRec {
        public int     level                ;
        public string  name                 ;
        public BParam  bp                   ;
    
        public float   yaruki               ;
        public float   ap                   ;		
        public float   dp                   ;
        public float   quick                ;	
        public float   luck                 ;
        public float   katana_ap            ;	// 刀の攻撃力
        public float   yoroi_dp             ;	// 鎧の防御力
        public float   boots_quick          ;	// ブーツのすばやさ
        public float   suzu_luck            ;	// 鈴の運	
    };

    /// <summary>
    /// Current battle values, plus the saved_* copies and the per-turn flags. For the cat,
    /// calc_neko_battle_param sets saved_* equal to the fresh values and clears the flags; teki_bp
    /// uses the same layout.
    /// </summary>
    public struct BParam {
        public float yaruki                 ;
        public float max_yaruki             ;
        public float ap                     ;		
        public float dp                     ;
        public float quick                  ;	
        public float luck                   ;	
        public float runaway                ;	
        public bool  ichikabachika          ;
        public bool  restore_ap_at_next_turn;
        public float saved_ap_for_next_turn ;
        public bool  restore_dp_at_next_turn;
        public float saved_dp_for_next_turn ;
        public bool  freeze_now             ;
        public float saved_ap               ;	// 元のAP
        public float saved_dp               ;	// 元のDP
        public float saved_quick            ;	// 元のquick
        public float saved_luck             ;	// 元のluck
    };  // end struct BParam


    /// <summary>
    /// Filled by init_neko_rec; teki_bp is not written in this class.
    /// </summary>
    public static NekoRec neko_rec;

    public static BParam  teki_bp;
    
    /// <summary>
    /// ma2Text.get_monster_type_name turns each value into its on-screen label.
    /// </summary>
    public enum MonsterType {
        ichi      ,
        attack_up ,
        attack_down,
        defence_down,
        freeze,
        heal,
        normal
    };

    public static DescMode m_desc_mode;

    public enum DescMode {
        tutorial ,
        start_tutorial ,
        final_town,
        game_clear
    };

    /// <summary>
    /// Town names in route order: 55 entries, so valid indices run from 0 to 54.
    /// </summary>
    public static readonly string[] syukuba_name = {
        "日本橋",
        "品川",
        "川崎",
        "神奈川",
        "保土ヶ谷",
        "戸塚",
        "藤沢",
        "平塚",
        "大磯",
        "小田原",
        "箱根",
        "三島",
        "沼津",
        "原",
        "吉原",
        "蒲原",
        "由比",
        "興津",
        "江尻",
        "府中",
        "鞠子",
        "岡部",
        "藤枝",
        "島田",
        "金谷",
        "日坂",
        "掛川",
        "袋井",
        "見附",
        "浜松",
        "舞坂",
        "新居",
        "白須賀",
        "二川",
        "吉田",
        "御油",
        "赤坂",
        "藤川",
        "岡崎",
        "池鯉鮒",
        "鳴海",
        "宮",
        "桑名",
        "四日市",
        "石薬師",
        "庄野",
        "亀山",
        "関",
        "坂下",
        "土山",
        "水口",
        "石部",
        "草津",
        "大津",
        "三条大橋"
    };

    public static double   ac_persentage = 0;
    public static int      score = 0;

    public enum MyScene {
        none ,
        title,
        dev  ,
        battle ,
        castle ,
        map ,
        route ,
        desc
    };

    /// <summary>
    /// init_scene sets both to none, and set_scene changes them only when the scene actually
    /// differs.
    /// </summary>
    public static MyScene cur_scene;
    public static MyScene prev_scene;

    /// <summary>
    /// In sound_bgm_switch_to, map plays the theme clip, battle plays the battle clip, title plays
    /// move1 once, and other loops move2; none stops the music and plays nothing.
    /// </summary>
    public enum MyBGM {
        none ,
        map  ,
        battle ,
        title ,
        other
    };


    // 攻撃円
    public struct AttackCircle {
        /// <summary>
        /// setup_attack_circle sets the *_org fields and param_1; size, speed_h, speed_v and
        /// center_pos are not written in this class.
        /// </summary>
        public CircleMove move     ;    // モード         none,normal,rand
        public float size_org      ;	// 初期設定半径
        public float speed_org_h   ;	// 初期設定速度
        public float speed_org_v   ;	// 初期設定速度
        public float param_1       ;	// パラメータ

        public float size          ;	// 現在半径
        public float speed_h       ;	// 速度
        public float speed_v       ;	// 速度
        public Vector3 center_pos  ;    // 円の中心
    };
    public enum CircleMove {
        none       ,
        normal     ,
        rand       ,
    };

    /// <summary>
    /// K_MAX_CIRCLES is a const, so it can size this array even though it is declared further down.
    /// </summary>
    public static AttackCircle [] ac = new AttackCircle[K_MAX_CIRCLES];
    public static bool show_attack_circle = false; // attack_circle を出しておくか

    public static bool attack_circle_was_moving = false;

    public static bool waiting_for_neko_attack_anim  = false;
    public static bool waiting_for_monster_idle      = false;
    public static bool waiting_for_monster_hit       = false;
    public static bool waiting_for_neko_idle         = false;

    public const int   K_MAX_CIRCLES  = 2;
    /// <summary>
    /// Copies one circle's settings into ac and mirrors them into the loaded asset, casting the
    /// floats to int there (a size of 12.7 is stored as 12). param_1 is not mirrored. An index
    /// outside 0 to K_MAX_CIRCLES-1, such as 2, returns with nothing written. The asset's inner
    /// array must have at least cix+1 entries.
    /// </summary>
    public static void setup_attack_circle(int  cix, CircleMove m, float size, float h, float v, float p ) {

        if(cix < 0){ return;}
        if(K_MAX_CIRCLES <= cix ){ return;} // ここは定数です

        ac[cix].move        = m;
        ac[cix].size_org    = size;
        ac[cix].speed_org_h = h;
        ac[cix].speed_org_v = v;
        ac[cix].param_1     = p;

        // Awake passes in values read from this same asset, so at startup the write-back stores
        // the values it already holds, apart from the int cast.
        test_circle_param.inner[cix].ix       = cix      ;
        test_circle_param.inner[cix].mode     = m        ;
        test_circle_param.inner[cix].size     = (int) size     ;
        test_circle_param.inner[cix].speed_h  = (int) h  ;
        test_circle_param.inner[cix].speed_v  = (int) v  ;
                                  

    } // end of setup_attack_circle
	
	// 戦闘パラメータ計算
	public static void calc_neko_battle_param ()
	{
		//プレイヤーBattleParam
		setup_neko_level (pref.neko_level);
		{
			// Equipment levels start at 1, so level L reads row L-1. A level past the end of the
			// table is clamped to the last row: with 10 rows, level 12 gives ix 11, which becomes
			// 9.
			int ix =  pref.neko_katana_level - 1 ;
			if(ix >= mc_equipments.inner.Length){ ix = mc_equipments.inner.Length -1; }
			neko_rec.katana_ap = mc_equipments.inner[ix].katana_ap;

			ix =  pref.neko_yoroi_level - 1 ;
			if(ix >= mc_equipments.inner.Length){ ix = mc_equipments.inner.Length -1; }
			neko_rec.yoroi_dp = mc_equipments.inner[ix].yoroi_dp;    

			ix =  pref.neko_boots_level - 1 ;
			if(ix >= mc_equipments.inner.Length){ ix = mc_equipments.inner.Length -1; }
			neko_rec.boots_quick = mc_equipments.inner[ix].boots_quick;   

			ix =  pref.neko_suzu_level - 1 ;
			if(ix >= mc_equipments.inner.Length){ ix = mc_equipments.inner.Length -1; }
			neko_rec.suzu_luck = mc_equipments.inner[ix].suzu_luck;
		}

		// Each battle value is base plus equipment; for example, ap 20 with a katana bonus of 5
		// gives bp.ap 25. max_yaruki takes the level table's yaruki.
		neko_rec.bp.max_yaruki = neko_rec.yaruki;
		neko_rec.bp.ap = neko_rec.ap + neko_rec.katana_ap;
		neko_rec.bp.dp = neko_rec.dp + neko_rec.yoroi_dp;
		neko_rec.bp.quick = neko_rec.quick + neko_rec.boots_quick;
		neko_rec.bp.luck = neko_rec.luck + neko_rec.suzu_luck;

		// Clears the status flags and records the new totals as the saved_* baseline.
		neko_rec.bp.ichikabachika = false;
		neko_rec.bp.freeze_now    = false;
		neko_rec.bp.restore_ap_at_next_turn = false;
		neko_rec.bp.restore_dp_at_next_turn = false;
		neko_rec.bp.saved_ap    = neko_rec.bp.ap;
		neko_rec.bp.saved_dp    = neko_rec.bp.dp;
		neko_rec.bp.saved_quick = neko_rec.bp.quick;
		neko_rec.bp.saved_luck  = neko_rec.bp.luck;
	}

    /// <summary>
    /// Searches the level table in order and uses the first row whose level matches. If no row
    /// matches, neko_rec keeps all its previous values, level included.
    /// </summary>
    public static void setup_neko_level (int new_level)
    {
		for (int i = 0; i < mc_nekos.inner.Length; i++)
		{
			if (mc_nekos.inner [i].level == new_level) 
            {
				neko_rec.level = new_level;

				neko_rec.yaruki = mc_nekos.inner [i].yaruki;
				neko_rec.ap = mc_nekos.inner [i].attack_pow;
				neko_rec.dp = mc_nekos.inner [i].defence_pow;
				neko_rec.quick = mc_nekos.inner [i].quick;
				neko_rec.luck = mc_nekos.inner [i].luck;
				
				break;
			}
		}
    }

    /// <summary>
    /// Needs pref, mc_nekos and mc_equipments to be loaded, since calc_neko_battle_param reads all
    /// three.
    /// </summary>
    public static void init_neko_rec ()
    {
        neko_rec.name = pref.neko_name ;
        calc_neko_battle_param();
    }

    public void Awake ()
    {
        // A duplicate destroys only this component, not its GameObject, and returns before any of
        // the shared statics are reset.
        if (this != ma2Global.Instance)
        {
            Destroy (this);
            return;
        }

        DontDestroyOnLoad (this.gameObject);

        // Resets the scene state so the first set_scene call counts as a change.
        init_scene();
		
        // パラメータロード
        test_circle_param   = Resources.Load<MyCustomAsset>(name_of_custom_asset_attack_test);
        mc_battle_params    = Resources.Load<MC_BattleParams>(name_of_custom_asset_BattleParams);
        mc_monsters         = Resources.Load<MC_Monsters>(name_of_custom_asset_Monsters);
        mc_monsterlevel     = Resources.Load<MC_MonsterLevel>(name_of_custom_asset_MonsterLevel);
		mc_nekos            = Resources.Load<MC_Nekos>(name_of_custom_asset_Nekos); // にゃんこレベル

        nsd_mapsmap         = Resources.Load<NSD_MapsMap>(name_of_custom_asset_NSD_MapsMap);
        nsd_stayinfo        = Resources.Load<NSD_StayInfo>(name_of_custom_asset_NSD_StayInfo);
        nsd_tutorialinfo    = Resources.Load<NSD_TutorialInfo>(name_of_custom_asset_NSD_TutorialInfo);
        nsd_kaido           = Resources.Load<NSD_Kaido>(name_of_custom_asset_NSD_Kaido);
        mc_equipments       = Resources.Load<MC_Equipments>(name_of_custom_asset_Equipments);
        nsd_tema            = null; 
        g_cur_monster_ix    = 0;

        items_found_in_this_dngn = new int[50];
        mon_number_of_got_in_this_dngn = new int[K_MAX_HELPERS];
        n_monsters_of_got_in_this_dngn = new int[K_MAX_HELPERS];

        // ランタイムデータ初期化
        for (int k = 0; k < test_circle_param.inner.Length; k ++) {
            // The asset's own ix field picks the slot, not k. Entries whose ix is out of range are
            // skipped, and param_1 starts at 0.
            setup_attack_circle        (
                    test_circle_param.inner[k].ix       ,
                    test_circle_param.inner[k].mode     ,
                    test_circle_param.inner[k].size     ,
                    test_circle_param.inner[k].speed_h  ,
                    test_circle_param.inner[k].speed_v  ,
                    0.0f
                );
            
        } // end for
        
        // load_pref must come before init_neko_rec, which reads pref. On a first run load_pref
        // already calls init_neko_rec, so it runs twice. sound_init comes last, and set_scene and
        // the sound methods need its player objects.
        load_pref ();
        init_neko_rec();
        sound_init();

    } // end of Awake

    void Update ()
    {
        // Called every frame so the one-shot title track can be replaced by a looping one after it
        // finishes.
        sound_bgm_loop_monitor();
    }

    public static void save_pref ()
    {
        // Uses the same "saved_prefs" key that load_pref reads.
        PrefsSerialize.Save<PlayerData> ("saved_prefs", pref);
    }

    public static void load_pref ()
    {
        // The load returns null when nothing has been saved yet; that case builds fresh defaults,
        // and otherwise the loaded data goes through check_data.
        pref = PrefsSerialize.Load<PlayerData> ("saved_prefs");

        // めも　初めての場合null
        if (pref == null) {
            pref = new PlayerData ();
            Debug.Log ("pref inited.");
            pref.playing = false;
            init_neko_rec ();
        } else {
            pref.check_data ();
        }
    }

    /// <summary>
    /// Does nothing when the scene is unchanged. Otherwise it records the old scene and picks
    /// music: battle and map get their own tracks, desc leaves the music as it is, and title starts
    /// move1 unless coming from desc. none, dev, castle and route all fall to other.
    /// </summary>
    public static void set_scene (MyScene new_scene) {
        if (ma2Global.cur_scene != new_scene) {
            ma2Global.prev_scene = ma2Global.cur_scene;   
            ma2Global.cur_scene = new_scene;

            switch (cur_scene) {
            case MyScene.battle:
                ma2Global.sound_bgm_switch_to (MyBGM.battle);
                break;
            case MyScene.map:
                ma2Global.sound_bgm_switch_to (MyBGM.map);
                break;
            case MyScene.desc:
                // めも　なにもしない
                break;
            case MyScene.title:
                if (ma2Global.prev_scene == MyScene.desc) {
                    // なにもしない
                } else {
                    ma2Global.sound_bgm_switch_to (MyBGM.title);
                }
                break;
            default:
                ma2Global.sound_bgm_switch_to (MyBGM.other);
                break;
            }
        }
    }

    void init_scene () {
        cur_scene = MyScene.none;
        prev_scene = MyScene.none;
    }


    // 音関係
    //---------------------------------------------------------------------
    static GameObject m_bgm_obj;
    static AudioSource m_bgm_player;
    static AudioClip m_bgm_theme;
    static AudioClip m_bgm_battle;
    static AudioClip m_bgm_move1;
    static AudioClip m_bgm_move2;
    static MyBGM m_cur_bgm_number;

    static GameObject m_se_obj;
    static AudioSource m_se_player;
    static AudioClip m_se_click;
    static AudioClip m_se_window;

    // 初期化
    public static void sound_init() {
        // めも　gameobject 名をみればＳＥかＢＧＭかがわかるよ
        m_se_obj = new GameObject("Sound");
        // Both audio objects survive scene loads, and each call creates two more GameObjects.
        DontDestroyOnLoad(m_se_obj);
        m_se_player = m_se_obj.AddComponent<AudioSource>();
        m_se_click = Resources.Load<AudioClip>("Sounds/click"); 
        m_se_window = Resources.Load<AudioClip>("Sounds/message"); 
        m_bgm_obj = new GameObject("BGM");
        DontDestroyOnLoad(m_bgm_obj);
        m_bgm_player = m_bgm_obj.AddComponent<AudioSource>();
        m_cur_bgm_number = MyBGM.none;
        m_bgm_theme = Resources.Load<AudioClip>("Sounds/nyan_theme"); 
        m_bgm_battle = Resources.Load<AudioClip>("Sounds/nyan_battle"); 
        m_bgm_move1 = Resources.Load<AudioClip>("Sounds/nyan_move1");
        m_bgm_move2 = Resources.Load<AudioClip>("Sounds/nyan_move2");
    }


    /// <summary>
    /// Skipped when SE is switched off in pref; PlayOneShot lets clicks overlap without replacing
    /// the clip on the player.
    /// </summary>
    public static void sound_se_click() {
        if (!pref.se_is_off) {
            m_se_player.PlayOneShot(m_se_click); // めも　これは１回なる音を鳴らす
        } 
    }
    public static void sound_se_window() {
        if (!pref.se_is_off) {
            m_se_player.PlayOneShot(m_se_window); // めも　これは１回なる音を鳴らす
        }
    }

    /// <summary>
    /// A repeat of the current track does nothing. Otherwise the old track stops, and the clip and
    /// loop mode are set. With BGM off, it does not play, but the track is still recorded, so
    /// sound_bgm_resume or sound_bgm_toggle can start it later.
    /// </summary>
    public static void sound_bgm_switch_to(MyBGM new_bgm_number) {
        if (ma2Global.m_cur_bgm_number != new_bgm_number) {
            if (ma2Global.m_cur_bgm_number != MyBGM.none) {
                ma2Global.m_bgm_player.Stop ();
            }

            ma2Global.m_cur_bgm_number = new_bgm_number;

            switch (ma2Global.m_cur_bgm_number) {
            case MyBGM.none:
                return;
            case MyBGM.map:
                ma2Global.m_bgm_player.loop = true;
                ma2Global.m_bgm_player.clip = m_bgm_theme;
                break;
            case MyBGM.battle:
                ma2Global.m_bgm_player.loop = true;
                ma2Global.m_bgm_player.clip = m_bgm_battle;
                break;
            case MyBGM.title:
                ma2Global.m_bgm_player.loop = false; // めも　ループしない
                ma2Global.m_bgm_player.clip = m_bgm_move1;
                //  めも　それからループにする　
                break;
            case MyBGM.other:
                ma2Global.m_bgm_player.loop = true; // めも　move2 はループ
                ma2Global.m_bgm_player.clip = m_bgm_move2;
                break;
            } // end of switch
            if (!pref.bgm_is_off) {
                ma2Global.m_bgm_player.Play ();
            }

        } // end of if
    }

    // めも　ループさせる。
    public static void sound_bgm_loop_monitor() {
        // When the title track is no longer playing, this switches to looping move2 as other. With
        // BGM off the player never starts, so this switch happens on the very next frame.
        if (m_cur_bgm_number == MyBGM.title && ma2Global.m_bgm_player != null && ma2Global.m_bgm_move1 != null && ma2Global.m_bgm_move2 != null && !m_bgm_player.isPlaying) {
            ma2Global.m_cur_bgm_number = MyBGM.other;
            ma2Global.m_bgm_player.clip = m_bgm_move2;
            ma2Global.m_bgm_player.loop = true; 
			if (!pref.bgm_is_off) {
				ma2Global.m_bgm_player.Play (); 
			}
		}
    }

    public static void sound_bgm_pause() {
        if (ma2Global.m_cur_bgm_number != MyBGM.none) {
            // Stop rather than Pause, so sound_bgm_resume restarts the clip from its beginning.
            ma2Global.m_bgm_player.Stop();
        }
    }

    public static void sound_bgm_resume() {
        if (ma2Global.m_cur_bgm_number != MyBGM.none) {
            if (!pref.bgm_is_off) {
                ma2Global.m_bgm_player.Play();
            }
        }
    }

    public static void sound_bgm_toggle() {
        // Changes pref only in memory; the choice persists only after save_pref runs.
        pref.bgm_is_off = !pref.bgm_is_off;

        if (pref.bgm_is_off) {
            ma2Global.m_bgm_player.Stop();
        } else {
            ma2Global.m_bgm_player.Play();
        }

    } // end of sound_bgm_toggle

    public static void sound_se_toggle() {
        // Takes effect on the next sound_se_click or sound_se_window, which check the flag each
        // time.
        pref.se_is_off = !pref.se_is_off;

    } // end of sound_se_toggle



} // end of class
