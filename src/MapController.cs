/*
 * Runs the dungeon map scene, where the player character moves over a 10×10 map of rooms whose
 * floors are 5×5 cells. A flick moves one cell; a touch starts a multi-step walk. Each room is
 * built from map data into one of two object sets, main_blocks on screen and sub_blocks for the
 * next room; both slide together and scroll_finish swaps them. Items, gates, NPCs, monsters and a
 * random chest lead to pickups, key checks, dialog chains or battles. The room and position are
 * copied to ma2Global before a battle and restored by map_init afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Expects the scene to hold many objects found by name in Start and map_init (blk_main,
/// item_0…item_19, L_00…L_44 and others); a missing one makes the matching Find return null and
/// later use of it fail.
/// </summary>
public class MapController : MonoBehaviour {
    /// <summary>
    /// Message modes for show_msg. auto_hide fades out by timer in update_msg. touch_hide,
    /// touch_next and yesno also open the NPC window. confirm_exit and only_msg_wait_touch show
    /// m_bg_cover_for_buttons. only_msg_wait_touch sets wait_msg_simple_touch, so a tap closes the
    /// message.
    /// </summary>
    enum MsgStat {
        none,
        auto_hide,
        touch_hide,
        touch_next,
        yesno,
        confirm_exit,
        only_msg_wait_touch,

    };
    /// <summary>
    /// Chooses the portrait show_msg puts in the NPC window: monster uses NPC_Mon_Pic with an
    /// "icon_monster_" sprite, xpc and npc use NPC_Pic with "xpc_" or "npc_" plus a three-digit
    /// number.
    /// </summary>
    enum NPC_PIC_TYPE {
        npc,
        xpc,
        monster,
    };
    /// <summary>
    /// A floor cell in random-item coordinates, where the room floor runs 0..4 on each axis; used
    /// by free_grid_memo.
    /// </summary>
    private struct Point {
        public int x;
        public int y;
    }
    /// <summary>
    /// Number of lines kept in debug_texts and shown together by print_debug_text.
    /// </summary>
    const int n_debug_texts = 5;

    /// <summary>
    /// Indices into main_blocks and sub_blocks (and, for items, the same slot numbering minus
    /// K_ITEM_0 into anim_main/anim_sub): 0 is the floor block, 1–4 the wall pieces, 5–8 the exit
    /// arrows, 9–28 twenty item sprites, 29 the chest sprite, 30 the carpet.
    /// </summary>
    private const int K_MAIN_BLOCK = 0;

    /// <summary>
    /// Wall pieces for each side; setup_ground shows one only when the room's dngn_type_link value
    /// has the matching K_LINK bit.
    /// </summary>
    private const int K_BLOCK_N = 1;
    private const int K_BLOCK_E = 2;
    private const int K_BLOCK_W = 3;
    private const int K_BLOCK_S = 4;

    /// <summary>
    /// Exit arrow icons, set up by check_and_setup_arrows either as an enter arrow, a one-way icon
    /// or hidden.
    /// </summary>
    private const int K_ARROW_N = 5;
    private const int K_ARROW_E = 6;
    private const int K_ARROW_W = 7;
    private const int K_ARROW_S = 8;

    /// <summary>
    /// Fixed item i of a room is drawn in slot K_ITEM_0 + i; random items take the next free slots
    /// after the fixed ones, starting at rand_item_spr_ix_from.
    /// </summary>
    private const int K_ITEM_0 = 9;
    private const int K_ITEM_1 = 10;
    private const int K_ITEM_2 = 11;
    private const int K_ITEM_3 = 12;
    private const int K_ITEM_4 = 13;
    private const int K_ITEM_5 = 14;
    private const int K_ITEM_6 = 15;
    private const int K_ITEM_7 = 16;
    private const int K_ITEM_8 = 17;
    private const int K_ITEM_9 = 18;
    private const int K_ITEM_10 = 19;
    private const int K_ITEM_11 = 20;
    private const int K_ITEM_12 = 21;
    private const int K_ITEM_13 = 22;
    private const int K_ITEM_14 = 23;
    private const int K_ITEM_15 = 24;
    private const int K_ITEM_16 = 25;
    private const int K_ITEM_17 = 26;
    private const int K_ITEM_18 = 27;
    private const int K_ITEM_19 = 28;

    private const int K_ITEM_TRE = 29;
    private const int K_ITEM_CARPET = 30;

    /// <summary>
    /// Length of main_blocks, sub_blocks, anim_main and anim_sub (one entry per K_ constant 0..30).
    /// </summary>
    private const int K_MAX_OBJECTS = 31;
    /// <summary>
    /// Cap on item sprites per room; setup_ground trims the room's n_items and the random item
    /// count so fixed plus random items fit into these twenty slots.
    /// </summary>
    private const int K_MAX_ITEMS = 20;

    /// <summary>
    /// Item names are sprite names in the map data. For gates the "_1" name is the closed gate and
    /// "_2" the open one; is_item_gate matches any name starting with "gate_".
    /// </summary>
    private const string no_item_name = "";
    private const string npc_name = "npc";
    private const string monster_name = "monster";
    private const string itemname_gates_names = "gate_";
    private const string itemname_gate1_close = "gate_001_1";
    private const string itemname_gate1_open = "gate_001_2";
    private const string itemname_gate2_close = "gate_002_1";
    private const string itemname_gate2_open = "gate_002_2";
    private const string itemname_gate3_close = "gate_003_1";
    private const string itemname_gate3_open = "gate_003_2";
    private const string itemname_gate4_close = "gate_004_1";
    private const string itemname_gate4_open = "gate_004_2";
    private const string itemname_gate5_close = "gate_005_1";
    private const string itemname_gate5_open = "gate_005_2";
    private const string itemname_gate6_close = "gate_006_1";
    private const string itemname_gate6_open = "gate_006_2";
    private const string itemname_gate7_close = "gate_007_1";
    private const string itemname_gate7_open = "gate_007_2";
    private const string itemname_gate8_close = "gate_008_1";
    private const string itemname_gate8_open = "gate_008_2";
    /// <summary>
    /// Names starting with this prefix set the flag in item1_val2 when picked up
    /// (check_item_name_and_set_flag); the coin name starts with it too, so coins do as well.
    /// </summary>
    private const string itemname_flaggable = "item_";
    private const string itemname_coin = "item_001";
    private const string itemname_hand = "item_031";
    private const string itemname_key_blue = "item_007";
    private const string itemname_key_gold = "item_008";
    /// <summary>
    /// Material names map in show_item_get_message to item numbers 11 to 19 in order;
    /// get_treasure_box builds the same names as "item_" + (ix + 12) in three digits, so ix 0 gives
    /// "item_012".
    /// </summary>
    private const string itemname_material_1 = "item_012";
    private const string itemname_material_2 = "item_013";
    private const string itemname_material_3 = "item_014";
    private const string itemname_material_4 = "item_015";
    private const string itemname_material_5 = "item_016";
    private const string itemname_material_6 = "item_017";
    private const string itemname_material_7 = "item_018";
    private const string itemname_material_8 = "item_019";
    private const string itemname_material_9 = "item_020";

    /// <summary>
    /// Scenery names. itemname_shadow never blocks walking or touches; itemname_castle and
    /// itemname_big_byobu block extra cells in the touch path map; the chest names are swapped when
    /// a random chest is opened.
    /// </summary>
    private const string itemname_fuukei1 = "str_001";
    private const string itemname_castle = "str_012";
    private const string itemname_big_byobu = "str_019";
    private const string itemname_shadow = "str_015";
    private const string itemname_takarabako = "tre_001";
    private const string itemname_opened_takarabako = "tre_002";
    /// <summary>
    /// Length of randitems; setup_ground adds at most one entry, the random chest.
    /// </summary>
    private const int K_MAX_RANDOM_ITEMS = 10;

    /// <summary>
    /// Resting y of blk_root; each room slide starts here and scroll_finish puts blk_root back
    /// here.
    /// </summary>
    private const int K_blk_root_center_y = -50;
    /// <summary>
    /// Room floor width in cells, so neko_x and neko_y run 0..4 inside a room and an exit cell lies
    /// at -1 or 5.
    /// </summary>
    private const int K_FLOOR_WIDTH = 5;
    /// <summary>
    /// Local position of floor cell (0,0) for neko_root; cell (x,y) sits at center + cell ×
    /// K_FLOOR_GRID, so the middle cell (2,2) is at (0, -74).
    /// </summary>
    private const int K_FLOOR_CENTER_X = -160;
    private const int K_FLOOR_CENTER_Y = -234;
    /// <summary>
    /// Pixel size of one floor cell. Fixed items are placed at (x - 3) × 80 because their
    /// coordinates are one larger than room cells, and random items at (x - 2) × 80; both put room
    /// cell 2 at 0.
    /// </summary>
    private const int K_FLOOR_GRID = 80;

    /// <summary>
    /// While this status window is active, grid touches, flicks and the walking loop are all
    /// ignored.
    /// </summary>
    public GameObject m_status_cover;

    /// <summary>
    /// Set by status_show and consumed by check_walking_on_update, so the status window opens only
    /// between walking steps.
    /// </summary>
    private bool m_open_status_request = false;

    /// <summary>
    /// Activated in Start; touches on it reach grid_was_touched and the flick methods.
    /// </summary>
    public GameObject m_toucher;

    public UILabel m_debug_text;
    /// <summary>
    /// Holds the last n_debug_texts lines written by print_debug_text.
    /// </summary>
    private string[] debug_texts;

    /// <summary>
    /// Result panel listing coins, experience and up to three items; shown by show_got_items and
    /// closed by close_got_items.
    /// </summary>
    public GameObject m_got_item_list_cover;
    public GameObject m_one_list_prefab;


    /// <summary>
    /// Banner that finish_dngn drops in when the tema's end flag is set.
    /// </summary>
    public GameObject m_spr_work_finished;

    /// <summary>
    /// True from finish_dngn until the player answers No; it stops the walking loop so finish_dngn
    /// is not started again every frame.
    /// </summary>
    private bool m_now_finish_sequence = false;
    /// <summary>
    /// Set when the player answers Yes to the finish question; close_got_items then starts
    /// back_to_castle.
    /// </summary>
    private bool m_player_wants_back_to_castle = false;
    /// <summary>
    /// Set when the player declines the finish question, so the end flag no longer starts
    /// finish_dngn; kept across a battle through ma2Global.
    /// </summary>
    private bool m_player_wants_no_back_to_castle = false;

    /// <summary>
    /// Full-screen cover shown behind confirm_exit and only_msg_wait_touch messages.
    /// </summary>
    public GameObject m_bg_cover_for_buttons;

    /// <summary>
    /// Sprite that pops out of an opened chest for each reward in get_tre_item.
    /// </summary>
    private GameObject m_treasure_item;

    /// <summary>
    /// Fade script on the Main Camera; its FadeOut runs before every scene load here.
    /// </summary>
    private CameraFade CameraFadeScript;
    /// <summary>
    /// Parent of both room object sets; tween_room slides it 640 px per room and scroll_finish
    /// resets it.
    /// </summary>
    private GameObject blk_root;
    /// <summary>
    /// Objects of the room on screen (main_blocks) and of the room being slid in (sub_blocks);
    /// scroll_finish swaps the two arrays after each slide.
    /// </summary>
    private GameObject[] main_blocks;
    private GameObject[] sub_blocks;

    /// <summary>
    /// Animated monster and NPC roots per fixed item index; anim_sub holds the incoming room's and
    /// is swapped with anim_main in scroll_finish, then the old room's roots are destroyed.
    /// </summary>
    private GameObject[] anim_main;
    private GameObject[] anim_sub;
    /// <summary>
    /// The 5×5 radar cells, found by names "L_" plus x and y digits; cell (2,2) shows the current
    /// room.
    /// </summary>
    private GameObject[,] radar_obj;
    private GameObject radar_root;
    /// <summary>
    /// Heal button; setup_recover_button enables or disables it each frame.
    /// </summary>
    private GameObject m_btn_recover;

    private UILabel mission_label_1;
    private UILabel mission_label_2;
    private GameObject mission_window;


    /// <summary>
    /// Fill bar showing yaruki divided by max_yaruki.
    /// </summary>
    private UISprite spr_yaruki_bar;
    private UILabel tx_yaruki;

    private UILabel tx_key1;
    private UILabel tx_key2;
    private UILabel tx_coin;

    /// <summary>
    /// Background sprite of the spow counter, switched between two sprite names when spow crosses
    /// 10.
    /// </summary>
    private UISprite spr_spow;
    private UILabel tx_spow;

    /// <summary>
    /// neko_root is moved by TweenPosition; neko_dngn carries the Animator driven by set_neko_anim.
    /// </summary>
    private GameObject neko_root;
    private GameObject neko_dngn;

    private Animator neko_animator;

    private int drop_item_sprite_start_ix;

    /// <summary>
    /// Number of entries in randitems in use for the current room.
    /// </summary>
    private int n_rand_items;
    /// <summary>
    /// main_blocks index of the first random item sprite, equal to K_ITEM_0 plus the number of
    /// fixed items; find_random_object and the chest code add the randitems index to it.
    /// </summary>
    private int rand_item_spr_ix_from;
    /// <summary>
    /// Maps dngn_type 0..17 to a mask of open sides using K_LINK_N = 1, E = 2, W = 4, S = 8; for
    /// example type 5 gives 2 + 8 = 10, so east and south are open. Types 16 and 17 are corridors
    /// and get a special floor sprite in setup_ground.
    /// </summary>
    private int[] dngn_type_link = new int[]{
        0, //kuuhaku
        8, // min_S
        4,  //min_W
        1,  // min_N
        2,  // min_E
        2+8, // min_E_S
        2+4, // min_E_W
        4+8, // min_S_W
        1+8, // min_N_S

        1+4, // min_N_W
        1+2, // min_N_E
        2+4+8, //min_E_S_W
        1+4+8, //min_N_S_W
        1+2+4, //min_N_E_W
        1+2+8, //min_N_E_S
        1+2+4+8, //min_N_E_S_W
        1+8, //min_N_S corridor
        2+4, //min_E_W corridor
    };

    /// <summary>
    /// Random items of the current room in random-item coordinates (0..4); allocated once in
    /// map_init and refilled by setup_ground.
    /// </summary>
    private NSD_Map.NSD_Item[] randitems;
    /// <summary>
    /// True while an unopened random chest is in the room; copied to ma2Global before a battle so
    /// the chest comes back at the same cell.
    /// </summary>
    private bool random_tre_box_exist;
    /// <summary>
    /// True while get_treasure_box runs; it blocks input and the walking loop, and stops
    /// onFinishTweenAlpha_fixed_object from treating cur_action_item_ix as a fixed item.
    /// </summary>
    private bool tre_getting;
    /// <summary>
    /// Chest cell in random-item coordinates; process_touch_request_on_update adds 1 on each axis
    /// to block it in floor_map.
    /// </summary>
    private int random_tre_box_x;
    private int random_tre_box_y;

    /// <summary>
    /// Candidate chest cells found by setup_ground; only the first n_free_grids entries are valid.
    /// </summary>
    private int n_free_grids;
    private Point[] free_grid_memo;

    /// <summary>
    /// True while a touch walk is in progress. A successful step in check_walking_on_update returns
    /// before it is cleared, so the walk goes on after each step's tween ends.
    /// </summary>
    private bool now_walking_for_player_command;

    /// <summary>
    /// 7×7 path map over the room floor plus a one-cell border ring (index = room cell + 1). The
    /// target holds 0, reachable cells their step count, cells with no path just under 1000,
    /// blocked cells 2000.
    /// </summary>
    private int[,] floor_map;
    /// <summary>
    /// A touch is stored here by grid_was_touched and handled on the next walking-loop frame.
    /// </summary>
    private bool m_touch_request = false;
    private int m_touch_req_y;
    /// <summary>
    /// Touch target in floor_map coordinates, clamped to 0..6.
    /// </summary>
    private int m_touch_req_tg_x;
    private int m_touch_req_tg_y;

    /// <summary>
    /// Chance per finished walking step of starting a random battle: 0.2 or 0 from
    /// setup_new_block_parameters, and set to 0 after one battle, so a room gives at most one.
    /// </summary>
    private float wm_walk_ratio;
    /// <summary>
    /// Steps taken since the room or scene was entered; the random battle check needs it above 0,
    /// so the direct idle call in map_init never starts a battle.
    /// </summary>
    private int neko_total_walk;

    /// <summary>
    /// Per-direction cell offsets indexed by FACE_ values; north is +y and south -y.
    /// </summary>
    private int[] neko_delta_x;
    private int[] neko_delta_y;
    /// <summary>
    /// True from neko_walk until neko_tween_position_finished; all movement input waits for it.
    /// </summary>
    private bool walking_now;

    /// <summary>
    /// Set when a battle is about to start; walking and flicks stop until the scene changes.
    /// </summary>
    private bool wait_for_execute_battle;

    /// <summary>
    /// Current room position on the 10×10 map.
    /// </summary>
    private int dngn_x;
    private int dngn_y;
    /// <summary>
    /// Index of the current room in nsd_map.dngn.
    /// </summary>
    private int cur_dngn_ix;
    /// <summary>
    /// Player cell inside the room, 0..4 on each axis; neko_walk can briefly set -1 or 5 before
    /// wrapping into the next room.
    /// </summary>
    private int neko_x;
    private int neko_y;
    private int neko_face = 1;
    /// <summary>
    /// Room index for each map cell, or -1 where there is no room.
    /// </summary>
    private int[,] dngn_map;

    private GameObject smoke_particle_obj;
    private ParticleSystem smoke_particle;

    /// <summary>
    /// Tween durations in seconds: one walking step, a room slide, the item pickup effects, and a
    /// message fade.
    /// </summary>
    private const float K_WALK_SPEED = 0.25f;
    private const float K_SCROLL_SPEED = 0.75f;
    private const float K_GETITEM_SPEED = 0.5f;
    private const float K_MSG_FADE_SPEED = 0.25f;

    /// <summary>
    /// Seconds an auto_hide message stays up; finish_dngn also waits this long before asking.
    /// </summary>
    private const float K_MSG_AUTO_HIDE_SPEED = 1.5f;

    /// <summary>
    /// Index of the object currently being acted on, or -1. For fixed items it indexes the room's
    /// items, and during the chest it indexes randitems. While it is set, try_action only turns the
    /// player and does nothing else.
    /// </summary>
    private int cur_action_item_ix = -1;

    /// <summary>
    /// 5 floor cells plus one border cell on each side.
    /// </summary>
    const int K_FLOOR_MAP_SIZE = 7;
    /// <summary>
    /// Facing directions, also used as indices into neko_delta_x and neko_delta_y.
    /// </summary>
    const int FACE_N = 0;
    const int FACE_E = 1;
    const int FACE_W = 2;
    const int FACE_S = 3;

    /// <summary>
    /// Taken from this object's AudioSource; every sound effect below is skipped when
    /// pref.se_is_off is set.
    /// </summary>
    private AudioSource m_se_player;
    public AudioClip m_se_message;
    public AudioClip m_se_gate_open;
    public AudioClip m_se_treasure;
    public AudioClip m_se_slide;
    public AudioClip m_se_cat_threat;
    public AudioClip m_se_clear;
    public AudioClip m_se_go_home;
    /// <summary>
    /// Looping walk sound, started in neko_walk and stopped in neko_tween_position_finished.
    /// </summary>
    public AudioSource m_se_player_walk;

    /// <summary>
    /// Set by set_flag and break_item; while true, check_walking_on_update keeps calling
    /// check_object_triggers_and_dynamic_showhide until a pass changes nothing.
    /// </summary>
    private bool m_dynamic_object_appearance_request = false;

    /// <summary>
    /// Set once spow or yaruki runs out; from then on btn_back does nothing and tapping the message
    /// starts back_to_castle.
    /// </summary>
    private bool back_sequence_started = false;
    
    /// <summary>
    /// none means the message panel is hidden; show_msg fades the panel in only when the state is
    /// none.
    /// </summary>
    private MsgStat cur_msg_stat = MsgStat.none;
    /// <summary>
    /// Panel with child objects triangle, Message, Msg_Yes and Msg_No, looked up in init_msg.
    /// </summary>
    public GameObject message_panel;
    private GameObject message_continue_triangle;
    private UILabel message_label;
    private GameObject message_yes_btn;
    private GameObject message_no_btn;

    /// <summary>
    /// Alpha tweeners added to the message panel and the NPC window in init_msg; their enabled flag
    /// tells a fade is running.
    /// </summary>
    private TweenAlpha message_panel_tweener;
    private TweenAlpha npc_tweener;

    /// <summary>
    /// npc_shown is true while the NPC window is up and wait_msg_simple_touch while an
    /// only_msg_wait_touch message waits; either one blocks movement and routes clicks to
    /// npc_touched.
    /// </summary>
    private bool npc_shown = false;
    private bool wait_msg_simple_touch = false;

    /// <summary>
    /// When true, update_msg fades the message out once Time.time passes time_to_hide_msg.
    /// </summary>
    private bool now_waiting_for_msg_hide_by_time = false;
    /// <summary>
    /// Time the last message was shown; npc_touched ignores taps in the next 0.25 s.
    /// </summary>
    private float time_to_show_msg;
    private float time_to_hide_msg;

    /// <summary>
    /// NPC portrait window with children NPC_Pic and NPC_Mon_Pic.
    /// </summary>
    public GameObject NPC_Win;
    private GameObject NPC_Pic;
    private GameObject NPC_Mon_Pic;

    /// <summary>
    /// For a monster with a message before its battle, get_item stores the battle here and
    /// npc_fadeout_callback starts it when the window has faded out.
    /// </summary>
    private bool start_battle_when_npc_fadeout = false;
    private int teki_number_for_battle;
    private int oix_for_battle;

    /// <summary>
    /// Portrait number and type of the current dialog, reused when a dialog chain goes on.
    /// </summary>
    private int cur_npc_number;
    private NPC_PIC_TYPE cur_npc_pic_type;

    /// <summary>
    /// Position in nsd_map.msgs and its msg_rec list of the record shown; touch_next and the yes/no
    /// buttons read its chain_l and chain_r.
    /// </summary>
    private int cur_msg_ix;
    private int cur_msg_rec_ix;


    /// <summary>
    /// Side bits for dngn_type_link values.
    /// </summary>
    private const int K_LINK_N = 1;
    private const int K_LINK_E = 2;
    private const int K_LINK_W = 4;
    private const int K_LINK_S = 8;
    //
    private float ld_yaruki_ratio = -1f;
    /// <summary>
    /// Values last drawn by update_top_info; the -1 starting values differ from any real value, so
    /// the first frame writes every label.
    /// </summary>
    private float ld_yaruki = -1f;
    private int ld_key1 = -1;
    private int ld_key2 = -1;
    private int ld_coin = -1;
    /// <summary>
    /// Starts at or above 10 so the first spow below 10 switches the sprite.
    /// </summary>
    private int ld_spow = 99999;
    /// <summary>
    /// Finds the smoke effect once, stops and clears it and leaves it hidden until show_smoke.
    /// </summary>
    private void load_particle(){
        smoke_particle_obj = GameObject.Find("smoke_effect");
        smoke_particle_obj.SetActive(false);
        smoke_particle = smoke_particle_obj.GetComponent<ParticleSystem>();
        smoke_particle.Stop();
        smoke_particle.Clear();
    }
    
    
    /// <summary>
    /// Moves the single smoke effect under the target's parent at the target's local position, then
    /// restarts it from an empty state; a new call cuts off any smoke still playing elsewhere.
    /// </summary>
    private void show_smoke(GameObject which_object){
        smoke_particle_obj.transform.parent = (which_object.transform.parent);
        smoke_particle_obj.transform.localPosition = (which_object.transform.localPosition);
        smoke_particle.Stop();
        smoke_particle.Clear();
        smoke_particle_obj.SetActive(true);
        smoke_particle.Play();
    }
    /// <summary>
    /// Called when a room slide starts, so the smoke does not slide along with the old room.
    /// </summary>
    private void hide_smoke(){
        smoke_particle_obj.SetActive(false);
    }
    /// <summary>
    /// Hides debug objects in release builds, resets the per-scene state and finds the header UI.
    /// init_msg must come before map_init because map_init can end in
    /// after_process_of_final_battle, which shows messages; the mission labels are found before
    /// show_mission_text fills them.
    /// </summary>
    private void Start(){
        if ( ma2Global.RELEASE_NOW ){
            GameObject obj1 = GameObject.Find("Deb-SPow+10");
            if (obj1 != null ){
                obj1.SetActive(false);
            }
            GameObject obj2 = GameObject.Find("Deb-TemaEnd");
            if (obj2 != null ){
                obj2.SetActive(false);
            }
            GameObject obj3 = GameObject.Find("DebugText");
            if (obj3 != null ){
                obj3.SetActive(false);
            }
        }
        // Records this scene as the current one in ma2Global.
        ma2Global.set_scene(ma2Global.MyScene.map);

        debug_texts = new string[n_debug_texts];
        for (int i = 0; i < n_debug_texts; ++i){
            debug_texts[i] = string.Empty;
        }

        m_se_player = (this.gameObject.GetComponent<AudioSource>());

        m_toucher.SetActive(true);

        now_walking_for_player_command = false;
        m_touch_request = false;
        m_open_status_request = false;
        m_now_finish_sequence = false;
        m_player_wants_back_to_castle = false;
        m_dynamic_object_appearance_request = false;

        cur_action_item_ix = -1;

        neko_face = FACE_E;
        walking_now = false;
        m_se_player_walk.Stop();

        wait_for_execute_battle = false;

        m_treasure_item = GameObject.Find("tresure_item");

        mission_window = GameObject.Find("Mission window");
        mission_label_1 = GameObject.Find("MissionLabel1").GetComponent<UILabel>();
        mission_label_2 = GameObject.Find("MissionLabel2").GetComponent<UILabel>();

        spr_yaruki_bar  = GameObject.Find("hp_bar_player").GetComponent<UISprite>();
        tx_yaruki       = GameObject.Find("tx_yaruki").GetComponent<UILabel>();

        tx_key1         = GameObject.Find("tx_key1").GetComponent<UILabel>();
        tx_key2         = GameObject.Find("tx_key2").GetComponent<UILabel>();
        tx_coin         = GameObject.Find("tx_coin").GetComponent<UILabel>();
        tx_spow         = GameObject.Find("tx_spow").GetComponent<UILabel>();
        spr_spow        = GameObject.Find("spr_spow").GetComponent<UISprite>();

        // Message objects and tweeners are set up here before anything can call show_msg.
        init_msg();
        // Builds the room, restores the state after a battle and applies the battle result.
        map_init();

        // Sets up the smoke effect after map_init, which does not use it.
        load_particle();

        show_mission_text();
    }
    /// <summary>
    /// Fills the two mission labels from one of three mission kinds: a win-battle counter, a
    /// get-item counter, or plain text from the map. For a counter the second label reads progress
    /// over goal, e.g. pref counter 2 and map counter 5 give "2 / 5".
    /// </summary>
    private void show_mission_text(){
        // A target teki number of 0 means any enemy counts, so the text names no monster.
        if ( ma2Global.nsd_map.special_flag_for_win_battle_counter > 0){
            if ( ma2Global.nsd_map.special_flag_for_win_battle_teki_number == 0 ){
                mission_label_1.text = "敵を" + ma2Global.nsd_map.special_flag_for_win_battle_counter.ToString() + "匹成敗せよ！";
            }else{
                mission_label_1.text = get_monster_name_from_monster_number(ma2Global.nsd_map.special_flag_for_win_battle_teki_number) + "を" + ma2Global.nsd_map.special_flag_for_win_battle_counter.ToString() + "匹成敗せよ！";
            }
            mission_label_2.text = ma2Global.pref.special_flag_for_win_battle_counter.ToString() + " / " + ma2Global.nsd_map.special_flag_for_win_battle_counter.ToString();
        }else if ( ma2Global.nsd_map.special_flag_for_get_item_counter > 0){
            // Target item number 0 is worded with a different counting word than other items.
            switch ( ma2Global.nsd_map.special_flag_for_get_item_target_item_number ){
            case 0:
                mission_label_1.text = ma2Text.get_item_name((ma2Global.nsd_map.special_flag_for_get_item_target_item_number)) + "を" + ma2Global.nsd_map.special_flag_for_get_item_counter.ToString() + "両集めろ！";
                break;
            default:
                mission_label_1.text = ma2Text.get_item_name((ma2Global.nsd_map.special_flag_for_get_item_target_item_number)) + "を" + ma2Global.nsd_map.special_flag_for_get_item_counter.ToString() + "個集めろ！";
                break;
            }
            mission_label_2.text = ma2Global.pref.special_flag_for_get_item_counter.ToString() + " / " + ma2Global.nsd_map.special_flag_for_get_item_counter.ToString();
        }else{
            mission_label_1.text = ma2Global.nsd_map.dont_use_special_flag_mission_text;
            mission_label_2.text = string.Empty;
        }
    }

    /// <summary>
    /// Sets alpha on every SpriteRenderer below obj, recursing through all depths; obj itself is
    /// not changed.
    /// </summary>
    private void set_alpha_of_all_childs(GameObject obj, float a){
        foreach(Transform child in obj.transform){
            SpriteRenderer spr = (child.GetComponent<SpriteRenderer>());
            if ( spr != null ){
                Color c = spr.color;
                c.a = a;
                spr.color = c;
            }
            this.set_alpha_of_all_childs(child.gameObject,a);
        }
    }

    /// <summary>
    /// Runs once per frame: button state, message timer and clicks, one walking-loop step, header
    /// labels, then the check for running out of spow or yaruki.
    /// </summary>
    private void Update(){
        setup_recover_button();

        update_msg();
        check_walking_on_update();
        update_top_info();
        // back_sequence_started makes the out-of-spow or out-of-yaruki message appear only once;
        // spow is checked first, so it wins when both are at zero.
        if ( !this.back_sequence_started ){
            if ( ma2Global.pref.spow <= 0 ){
                this.back_sequence_started = true;
                this.show_msg(
                    "成敗フォースがなくなりました。\n城へ戻ります。",
                    MsgStat.only_msg_wait_touch
                );
            }else if ( ma2Global.neko_rec.bp.yaruki <= 0f ){
                this.back_sequence_started = true;
                this.show_msg(
                    "やる気がなくなりました。\n城へ戻ります。",
                    MsgStat.only_msg_wait_touch
                );
            }
        }
    }

    /// <summary>
    /// Redraws each header value only when it differs from the last drawn value, then stores all
    /// current values for the next frame.
    /// </summary>
    private void update_top_info(){
        float yaruki_ratio = ma2Global.neko_rec.bp.yaruki / ma2Global.neko_rec.bp.max_yaruki;
        // max_yaruki of 0 would give a non-finite ratio here.
        if ( this.ld_yaruki_ratio != yaruki_ratio ){
            this.spr_yaruki_bar.fillAmount = yaruki_ratio;
        }
        if ( this.ld_yaruki != ma2Global.neko_rec.bp.yaruki){
            // yaruki is truncated and padded to three digits, e.g. 7.9 shows "007".
            this.tx_yaruki.text = ((int)ma2Global.neko_rec.bp.yaruki).ToString("D3");
        }
        if ( this.ld_key1 != ma2Global.pref.n_blue_key){
            this.tx_key1.text = ma2Global.pref.n_blue_key.ToString();
        }
        if ( this.ld_key2 != ma2Global.pref.n_gold_key){
            this.tx_key2.text = ma2Global.pref.n_gold_key.ToString();
        }
        if ( this.ld_coin != ma2Global.pref.items[0] ){
            // Coins use group separators, e.g. 12345 shows "12,345".
            this.tx_coin.text = ma2Global.pref.items[0].ToString("#,0");
        }
        // The sprite changes only when spow crosses 10 in either direction, e.g. 10 → 9 switches
        // to the second sprite and 9 → 12 switches back.
        if ( this.ld_spow != ma2Global.pref.spow ){
            if ( ma2Global.pref.spow < 10 ){
                if ( this.ld_spow >= 10 ){
                    this.spr_spow.spriteName = "base_taikyu_2";
                }
            }else{
                if ( this.ld_spow < 10 ){
                    this.spr_spow.spriteName = "base_taikyu_1";
                }
            }
            this.tx_spow.text = ma2Global.pref.spow.ToString("#,0");
        }

        this.ld_yaruki_ratio = yaruki_ratio;
        this.ld_yaruki = ma2Global.neko_rec.bp.yaruki;
        this.ld_key1 = ma2Global.pref.n_blue_key;
        this.ld_key2 = ma2Global.pref.n_gold_key;
        this.ld_coin = ma2Global.pref.items[0];
        this.ld_spow = ma2Global.pref.spow;


    }

    /// <summary>
    /// Evaluates an item or message trigger against saved flags and broken items; any trigger value
    /// outside 1..4 counts as satisfied.
    /// </summary>
    private bool check_trigger(int trigger, int tri_tg){
        // none 0
        // flag on 1
        // flag off 2
        // item not broken 3
        // item broken 4
        bool ret=true;
        // Trigger 0 and unknown values leave ret true.
        switch (trigger)
        {
        case 0:
            break;
        case 1:
            ret = ma2Global.pref.get_flag(tri_tg);
            break;
        case 2:
            ret = !ma2Global.pref.get_flag(tri_tg);
            break;
        case 3:
            ret = !ma2Global.pref.is_item_broken(tri_tg);
            break;
        case 4:
            ret = ma2Global.pref.is_item_broken(tri_tg);
            break;
        }

        return ret;
    }

    /// <summary>
    /// Puts every descendant of obj on layer_num; obj keeps its own layer.
    /// </summary>
    private void change_object_child_layer_to(GameObject obj, int layer_num){
        foreach(Transform child in obj.transform){
            child.gameObject.layer = layer_num;
            this.change_object_child_layer_to(child.gameObject, layer_num);
        }
    }

    /// <summary>
    /// Sets the colour of every descendant SpriteRenderer and puts each descendant on layer 5; obj
    /// itself is left unchanged.
    /// </summary>
    private void change_color_of_all_child_sprite_and_layer(GameObject obj, Color c){
        foreach(Transform child in obj.transform){
            SpriteRenderer spr = (child.GetComponent<SpriteRenderer>());
            if ( spr != null ){
                spr.color = c;
            }
            child.gameObject.layer = 5;

            this.change_color_of_all_child_sprite_and_layer(child.gameObject,c);
        }
    }

    /// <summary>
    /// Creates an empty root under parent_obj at the fixed item's cell, loads the prefab from
    /// Resources and places an instance under the root. The root goes into
    /// animation_objects[item_ix] and the instance is returned so callers can adjust it.
    /// </summary>
    private GameObject create_anim_chara(
        GameObject parent_obj, int item_ix,
        GameObject[] animation_objects,
        string prefab_file_name,
        string root_name
        ){
        // Any earlier object in this slot is replaced without being destroyed here; callers remove
        // old ones first.
        animation_objects[item_ix] = new GameObject(root_name);
        animation_objects[item_ix].transform.parent = parent_obj.transform;
        // Default root scale; create_monster_animation_object overrides it.
        animation_objects[item_ix].transform.localScale = new Vector3(568f, 568f, 568f);
        // Fixed item coordinates are one larger than room cells, so x - 3 puts room cell 2 at the
        // centre.
        animation_objects[item_ix].transform.localPosition = new Vector3(
            (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].x - 3) * K_FLOOR_GRID,
            (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].y - 3) * K_FLOOR_GRID,
            0f
        );
        // Returns null if no prefab exists at this path, and Instantiate then fails.
        GameObject prefab_obj = (GameObject)Resources.Load(prefab_file_name, typeof(GameObject));
        GameObject son_obj = (GameObject)Instantiate(prefab_obj, animation_objects[item_ix].transform.position, animation_objects[item_ix].transform.rotation);
        son_obj.transform.parent = (animation_objects[item_ix].transform);

        son_obj.layer = 5;

        return son_obj;
    }

    /// <summary>
    /// Builds a monster's animated object for a fixed item. The prefab path comes from the
    /// monster's pic_num, e.g. pic_num 7 gives "battle/monster007/monster007"; the object is
    /// smaller than an NPC, lowered slightly and tinted with the monster's colour.
    /// </summary>
    private void create_monster_animation_object(
        GameObject[] tg, int item_ix,
        GameObject[] animation_objects,
        int teki_number
        ){
        int monster_ix = get_monster_ix_from_monster_number(teki_number);
        // get_monster_ix_from_monster_number returns 0 for an unknown teki number, so the first
        // monster's picture is used then.
        string prefab_path = monster_name + ma2Global.mc_monsters.inner[monster_ix].pic_num.ToString("D3");
        string prefab_file_name = "battle/" + prefab_path + "/" + prefab_path;
        GameObject obj = this.create_anim_chara(
                tg[0],
                item_ix,
                animation_objects,
                prefab_file_name,
                "mon"
        );
        // Overrides the 568 scale set by create_anim_chara.
        animation_objects[item_ix].transform.localScale = new Vector3(426f, 426f, 426f);

        obj.transform.localPosition = new Vector3(0f, -0.05f, 0f);

        // Colours and layers the prefab's children, not the prefab root.
        this.change_color_of_all_child_sprite_and_layer(obj, ma2Global.mc_monsters.inner[monster_ix].col);
    }
    /// <summary>
    /// Brings one fixed item's display in line with its trigger and broken state. Monsters and NPCs
    /// use animated objects and keep the sprite slot hidden. Gates always show, with the open or
    /// closed sprite. Other items show only while active. With active_now false the animated
    /// objects are left inactive, as during room setup before fadein_on_animation.
    /// </summary>
    private void setup_item_sprite(
        GameObject[] tg, int item_ix,
        GameObject[] animation_objects,
        bool active_now
    ){
        GameObject spr =tg[K_ITEM_0 + item_ix];
        bool active_flag = this.check_trigger(
            ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].trigger,
            ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].tri_tg
        );
        // An item is active when its trigger holds and its item_id has not been broken.
        active_flag = active_flag && !ma2Global.pref.is_item_broken(ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item_id);
        // There is one carpet object, so with several carpet items the last one processed decides
        // its position; the carpet is shown even when the item is inactive.
        if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_carpet){
            tg[K_ITEM_CARPET].transform.localPosition = new Vector3(
                (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].x - 3) * K_FLOOR_GRID,
                (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].y - 3) * K_FLOOR_GRID,
                0f
            );
            tg[K_ITEM_CARPET].SetActive(true);
        }

        // Places the sprite bottom-aligned on its cell; see set_item_loc_to.
        set_item_loc_to(
            spr,
            new Vector3(
                (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].x - 3) * K_FLOOR_GRID,
                (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].y - 3) * K_FLOOR_GRID,
                0f
            )
        );

        // Monsters are drawn only by their animated object.
        if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(monster_name) ){
            spr.SetActive(false);
            if ( active_flag ){
                // An existing active animation is kept; otherwise a new one is built.
                if ( animation_objects[item_ix] != null && animation_objects[item_ix].activeSelf ){
                }else{
                    this.create_monster_animation_object(
                        tg, item_ix,
                        animation_objects,
                        ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_val1
                    );
                }
                // Newly built objects stay inactive unless active_now; fadein_on_animation
                // activates them for the room on screen.
                if ( active_now ){
                    animation_objects[item_ix].SetActive(true);
                }
            }else{
                // An inactive monster's object is destroyed and its slot cleared.
                if ( animation_objects[item_ix] != null ){
                    animation_objects[item_ix].SetActive(false);
                    Destroy(animation_objects[item_ix]);
                    animation_objects[item_ix] = null;
                }
            }
        }else if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(npc_name) ){
            // Once the tema is finished, all NPCs except the kirikabu NPC (number 13) are hidden.
            if ( ma2Global.pref.get_flag(ma2Global.nsd_tema.tema[ma2Global.nsd_map.minor_num].end_flag) && !is_kirikabu(item_ix) ){
                active_flag = false;
            }
            spr.SetActive(false);

            if ( active_flag ){
                if ( animation_objects[item_ix] != null && animation_objects[item_ix].activeSelf ){
                }else{
                    // item1_val4 == 1 draws this NPC with a monster prefab chosen by item1_val1.
                    if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_val4 == 1){
                        this.create_monster_animation_object(
                            tg, item_ix,
                            animation_objects,
                            ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_val1
                        );
                    }else{
                        // NPC prefab path uses item1_val1 as a three-digit number, e.g. 4 gives
                        // "dungeon/npc/npc004".
                        string prefab_file_name = "dungeon/" + npc_name +"/" + npc_name +ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_val1.ToString("D3");
                        GameObject obj = this.create_anim_chara(
                                tg[0],
                                item_ix,
                                animation_objects,
                                prefab_file_name,
                                (npc_name)
                        );
                        obj.transform.localPosition = new Vector3(0f, -0.045f, 0f);
                        this.change_object_child_layer_to(obj, 5);
                    }
                }
                if ( active_now ){
                    animation_objects[item_ix].SetActive(true);
                }
            }else{
                if ( animation_objects[item_ix] != null ){
                    animation_objects[item_ix].SetActive(false);
                    Destroy(animation_objects[item_ix]);
                    animation_objects[item_ix] = null;
                }
            }
        }else if ( this.is_item_gate(item_ix)){
            // Gates already stored as open show their stored sprite.
            if (
                ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate1_open)
                || ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate2_open)
                || ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate3_open)
                || ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate4_open)
                || ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate5_open)
                || ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate6_open)
                || ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate7_open)
                || ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate8_open)
            ){
                set_item_name_and_size(spr, ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name);
            }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate1_close)){
                if ( this.is_gate_open(item_ix) ){
                    set_item_name_and_size(spr, itemname_gate1_open);
                }else{
                    set_item_name_and_size(spr, itemname_gate1_close);
                }
            }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate2_close)){
                if ( this.is_gate_open(item_ix) ){
                    set_item_name_and_size(spr, itemname_gate2_open);
                }else{
                    set_item_name_and_size(spr, itemname_gate2_close);
                }
            }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate3_close)){
                if ( this.is_gate_open(item_ix) ){
                    set_item_name_and_size(spr, itemname_gate3_open);
                }else{
                    set_item_name_and_size(spr, itemname_gate3_close);
                }
            }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate4_close)){
                if ( this.is_gate_open(item_ix) ){
                    set_item_name_and_size(spr, itemname_gate4_open);
                }else{
                    set_item_name_and_size(spr, itemname_gate4_close);
                }
            }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate5_close)){
                if ( this.is_gate_open(item_ix) ){
                    set_item_name_and_size(spr, itemname_gate5_open);
                }else{
                    set_item_name_and_size(spr, itemname_gate5_close);
                }
            }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate6_close)){
                if ( this.is_gate_open(item_ix) ){
                    set_item_name_and_size(spr, itemname_gate6_open);
                }else{
                    set_item_name_and_size(spr, itemname_gate6_close);
                }
            }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate7_close)){
                if ( this.is_gate_open(item_ix) ){
                    set_item_name_and_size(spr, itemname_gate7_open);
                }else{
                    set_item_name_and_size(spr, itemname_gate7_close);
                }
            }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(itemname_gate8_close)){
                if ( this.is_gate_open(item_ix) ){
                    set_item_name_and_size(spr, itemname_gate8_open);
                }else{
                    set_item_name_and_size(spr, itemname_gate8_close);
                }
            }else{
                set_item_name_and_size(spr, ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name);
            }
            // Places the gate at its cell centre without the bottom alignment other items get.
            spr.transform.localPosition = new Vector3(
                (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].x - 3) * K_FLOOR_GRID,
                (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].y - 3) * K_FLOOR_GRID,
                0f
            );

            // A reused slot may still be faded out or scaled up by the pickup effects, so alpha
            // and scale are reset before showing.
            TweenAlpha tweener_before = (TweenAlpha)spr.GetComponent("TweenAlpha");
            if (tweener_before != null ){
                tweener_before.value = 1f;
            }
            TweenScale tweener_scale = (TweenScale)spr.GetComponent("TweenScale");
            if (tweener_scale != null ){
                tweener_scale.value = new Vector3(1f, 1f, 1f);
                tweener_scale.enabled = false;
            }
            spr.SetActive(true);
        }else if ( active_flag ){
            // An item already on screen is left alone so a running effect on it is not reset.
            if ( spr.activeSelf ){
            }else{
                set_item_name_and_size_and_loc(
                    spr, 
                    ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name,
                    new Vector3(
                        (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].x - 3) * K_FLOOR_GRID,
                        (ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].y - 3) * K_FLOOR_GRID,
                        0f
                    )
                );

                TweenAlpha tweener_before = (TweenAlpha)spr.GetComponent("TweenAlpha");
                if (tweener_before != null ){
                    tweener_before.value = 1f;
                }
                TweenScale tweener_scale = (TweenScale)spr.GetComponent("TweenScale");
                if (tweener_scale != null ){
                    tweener_scale.value = new Vector3(1f, 1f, 1f);
                    tweener_scale.enabled = false;
                }
                spr.SetActive(true);
            }
        }else{
            // Inactive items are hidden and the method returns.
            if ( spr.activeSelf ){
                spr.SetActive(false);
            }
            spr.SetActive(false);
            return;
        }
    }
    /// <summary>
    /// Records entry into the current room, resets radar_root after its slide, and redraws the 5×5
    /// radar centred on the room: radar cell (x,y) shows map cell (dngn_x-2+x, dngn_y-2+y). Also
    /// used as the finish callback of the radar tween.
    /// </summary>
    private void make_radar(){
        ma2Global.pref.enter_dngn(dngn_x, dngn_y);
        this.radar_root.transform.localPosition = new Vector3(
            0f,
            0f,
            0f
        );
        // Off-map cells and cells without a room get radar_none and are hidden.
        for (int x=0; x<5; x++){
            for ( int y=0; y<5; y++){
                string spriteName = "radar_none";
                int tx = this.dngn_x-2+x;
                int ty = this.dngn_y-2+y;
                if ( tx >= 0 && tx < 10 && ty >= 0 && ty < 10
                    && this.dngn_map[tx,ty] >= 0
                ){
                    // The goal room is drawn even if it has not been shown yet.
                    if ( ma2Global.nsd_map.goal_dngn_id == ma2Global.nsd_map.dngn[this.dngn_map[tx, ty]].dngn_id ){
                        spriteName = "goal";
                    }else{
                        // Other rooms appear only once shown, with a sprite per room type, e.g.
                        // type 5 gives "radar_05".
                        if ( ma2Global.pref.is_dngn_shown(tx, ty) ){
                            spriteName = "radar_" + ma2Global.nsd_map.dngn[this.dngn_map[tx, ty]].dngn_type.ToString("D2");
                        }
                    }
                }

                // The sprite name is set even for cells that are then hidden.
                ma2Utils.set_ngui_sprite_name_nosize(this.radar_obj[x,y] , spriteName);
                if ( !spriteName.Equals("radar_none") ){
                    this.radar_obj[x,y].SetActive(true);
                }else{
                    this.radar_obj[x,y].SetActive(false);
                }
            }
        }

    }
    /// <summary>
    /// Tells whether a room cell (0..4 coordinates) may hold the random chest. The four cells in
    /// front of the exits and the centre are refused, as are cells holding a fixed item or standing
    /// directly north of one. setup_ground only asks for cells 1..3, so up to eight cells can pass.
    /// </summary>
    private bool is_free_grid_for_rand_item(int x,int y){
        // (2,4), (0,2), (2,0) and (4,2) are the cells next to the north, west, south and east
        // exits.
        if ( x == 2 && y == 4 ){
            return false;
        }
        if ( x == 0 && y == 2 ){
            return false;
        }
        if ( x == 2 && y == 0 ){
            return false;
        }
        if ( x == 4 && y == 2 ){
            return false;
        }
        if ( x == 2 && y == 2 ){
            return false;
        }


        // 固定アイテムの座標指定が0〜4だった時は+1する。
        // つまりfixed_item座標空間はrand_item座標空間を+1
        x+= 1;
        y+= 1;
        // Compares in fixed-item coordinates; an item one row below the candidate (y - 1) also
        // rules it out.
        for (int ix = 0; ix < ma2Global.nsd_map.dngn[cur_dngn_ix].n_items; ix++)
        {
            if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].x == x
                && ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].y == y
                 ){
                return false;
            }
            // A cell directly north of a fixed item is also refused.
            if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].x == x
                && ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].y == (y-1)
            ){
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Fisher–Yates shuffle over the first n_free_grids entries, giving each order with equal
    /// chance. The caller then takes the last entry as a random free cell.
    /// </summary>
    private void shuffle_points(){
        // A new generator is made on each call and seeded by default from the clock.
        System.Random rnd = new System.Random();
        // With 0 or 1 entries the loop does nothing; setup_ground only takes the last entry when
        // at least one exists.
        int n = this.n_free_grids;
        // Walks n down from the last entry; each pass swaps entry n with a random entry k in 0..n,
        // so the loop makes n_free_grids - 1 swaps.
        while ( n > 1) {
            n--;
            int k = rnd.Next(n + 1);  // 0 <= k <= n なる整数乱数：
            Point tmp = free_grid_memo[k];
            free_grid_memo[k] = free_grid_memo[n];
            free_grid_memo[n] = tmp;
        }
    }

    /// <summary>
    /// Moves a sprite to loc with its bottom edge on the cell's bottom edge: y is raised by half of
    /// (padded height - 80). E.g. a padded height of 160 lifts it by 40. Does nothing when the
    /// sprite is missing from the atlas or no UIRect is found.
    /// </summary>
    public static void set_item_loc_to(GameObject obj, Vector3 loc){
        UISprite uisprite = obj.GetComponent<UISprite>();
        UISpriteData uispriteData = uisprite.GetAtlasSprite();
        if (uispriteData == null)
        {
            return ;
        }
        UIRect uirect = uisprite.GetComponent<UIRect>();
        if (uirect == null)
        {
            return;
        }
        // Only y is adjusted; x and z come from loc as given.
        uirect.transform.localPosition = new Vector3(
            loc.x,
            loc.y 
              + (uispriteData.height + uispriteData.paddingTop + uispriteData.paddingBottom - K_FLOOR_GRID ) 
                    / 2,
            loc.z
        );
    }

    /// <summary>
    /// Sets the sprite name, sizes the rect to the sprite with its padding and places it
    /// bottom-aligned at loc like set_item_loc_to.
    /// </summary>
    public static void set_item_name_and_size_and_loc(GameObject obj, string name, Vector3 loc){
        UISprite uisprite = obj.GetComponent<UISprite>();
        uisprite.spriteName = name;
        UISpriteData uispriteData = uisprite.GetAtlasSprite();
        if (uispriteData == null)
        {
            return ;
        }
        UIRect uirect = uisprite.GetComponent<UIRect>();
        if (uirect == null)
        {
            return;
        }
        // Size includes the atlas padding so the full sprite frame is shown.
        uirect.SetRect(
            0f, 
            0f,
            uispriteData.width + uispriteData.paddingLeft + uispriteData.paddingRight,
            uispriteData.height +  uispriteData.paddingTop + uispriteData.paddingBottom
        );
        uirect.transform.localPosition = new Vector3(
            loc.x,
            loc.y + (uispriteData.height + uispriteData.paddingTop + uispriteData.paddingBottom - K_FLOOR_GRID) / 2,
            loc.z
        );
    }
    /// <summary>
    /// Changes the sprite and resizes the rect to it while keeping the current position; the
    /// position is saved before SetRect and put back after, so only the size changes.
    /// </summary>
    public static void set_item_name_and_size(GameObject obj, string name){
        UISprite uisprite = obj.GetComponent<UISprite>();
        uisprite.spriteName = name;
        UISpriteData uispriteData = uisprite.GetAtlasSprite();
        if (uispriteData == null)
        {
            return ;
        }
        UIRect uirect = uisprite.GetComponent<UIRect>();
        if (uirect == null)
        {
            return;
        }
        // Saved so the size change keeps the sprite where it was.
        Vector3 center = uirect.transform.localPosition;
        uirect.SetRect(
            0f, 
            0f,
            uispriteData.width + uispriteData.paddingLeft + uispriteData.paddingRight,
            uispriteData.height +  uispriteData.paddingTop + uispriteData.paddingBottom
        );
        uirect.transform.localPosition = center;
    }
    /// <summary>
    /// Builds a room into a set of objects (tg) and its animation slots: floor and walls, fixed
    /// items, an optional random chest, remaining slots hidden, then the exit arrows. It runs for
    /// the starting room in map_init and for each next room in make_next_room.
    /// </summary>
    private void setup_ground(GameObject[] tg, GameObject[] animation_objects){
        // Hides every item slot, the chest and carpet first, so nothing of the room last built
        // into this set stays visible.
        for(int ix = 0; ix < K_MAX_ITEMS; ix++)
        {
            tg[ K_ITEM_0 + ix].SetActive(false);
        }
        tg[K_ITEM_TRE].SetActive(false);
        m_treasure_item.SetActive(false);
        tg[K_ITEM_CARPET].SetActive(false);

        // Any action in progress is cancelled with the old room.
        cur_action_item_ix = -1;

        // Types below 16 use five sprites named from the map's ground picture, e.g. ground_pic 3
        // gives "blk03_0" for the floor and "blk03_n" for the north wall.
        if ( ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type < 16 ){
            ma2Global.pref.latest_ground_pic = ma2Global.nsd_map.ground_pic;
            // Only ordinary rooms record the ground picture in pref.
            ma2Utils.set_ngui_sprite_name_and_size(tg[K_MAIN_BLOCK], "blk" + ma2Global.nsd_map.ground_pic.ToString("00") + "_0");
            tg[K_BLOCK_N].GetComponent<UISprite>().spriteName = "blk" + ma2Global.nsd_map.ground_pic.ToString("00") + "_n";
            tg[K_BLOCK_E].GetComponent<UISprite>().spriteName = "blk" + ma2Global.nsd_map.ground_pic.ToString("00") + "_e";
            tg[K_BLOCK_W].GetComponent<UISprite>().spriteName = "blk" + ma2Global.nsd_map.ground_pic.ToString("00") + "_w";
            tg[K_BLOCK_S].GetComponent<UISprite>().spriteName = "blk" + ma2Global.nsd_map.ground_pic.ToString("00") + "_s";
            // Each wall piece is shown when its side's bit is set in dngn_type_link.
            tg[K_BLOCK_N].SetActive((dngn_type_link[ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type] & K_LINK_N) != 0);
            tg[K_BLOCK_E].SetActive((dngn_type_link[ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type] & K_LINK_E) != 0);
            tg[K_BLOCK_W].SetActive((dngn_type_link[ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type] & K_LINK_W) != 0);
            tg[K_BLOCK_S].SetActive((dngn_type_link[ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type] & K_LINK_S) != 0);
        }else{
            // Corridor types 16 and 17 use one floor sprite and no wall pieces.
            if ( ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type == 16 ){
                ma2Utils.set_ngui_sprite_name_and_size(tg[K_MAIN_BLOCK], "blk" + ma2Global.nsd_map.ground_pic.ToString("00")  + "_16");
            }else if ( ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type == 17 ){
                ma2Utils.set_ngui_sprite_name_and_size(tg[K_MAIN_BLOCK], "blk" + ma2Global.nsd_map.ground_pic.ToString("00")  + "_17");
            }
            tg[K_BLOCK_N].SetActive(false);
            tg[K_BLOCK_E].SetActive(false);
            tg[K_BLOCK_W].SetActive(false);
            tg[K_BLOCK_S].SetActive(false);
        }

        // Ends up as the number of fixed items, i.e. the first slot free for random items.
        int n_item = 0;
        // Trims the room's n_items in the shared map data, so the cap also holds for every later
        // pass over the room's items.
        if ( ma2Global.nsd_map.dngn[cur_dngn_ix].n_items > K_MAX_ITEMS ){
            ma2Global.nsd_map.dngn[cur_dngn_ix].n_items = K_MAX_ITEMS;
        }
        // Fixed items are set up with active_now false; their animated objects stay inactive for
        // now.
        for(n_item=0; n_item < ma2Global.nsd_map.dngn[cur_dngn_ix].n_items; n_item++)
        {
            this.setup_item_sprite(
                tg,
                n_item,
                animation_objects,
                false
            );
        }
        // Random items are rebuilt from scratch for each room.
        this.n_rand_items = 0;
        this.random_tre_box_exist = false;
        this.tre_getting = false;
        
        
        // Returning from a battle keeps the chest as it was: the saved cell becomes the only
        // candidate and no new roll is made.
        this.n_free_grids = 0;
        bool tre_box_active_flag = false;
        // prev_scene is battle only right after a battle; make_next_room sets it to castle, so
        // later rooms take the normal path.
        if ( ma2Global.prev_scene == ma2Global.MyScene.battle ){
            tre_box_active_flag = ma2Global.random_tre_box_exist;
            if ( tre_box_active_flag ){
                this.n_free_grids = 1;
                this.free_grid_memo[0].x = ma2Global.random_tre_box_x;
                this.free_grid_memo[0].y = ma2Global.random_tre_box_y;
            }
        }else{
            // Scans the inner 3×3 cells 1..3 for chest candidates.
            for(int x=1; x<=3; x++){
                for(int y=1; y<=3; y++){
                    if ( is_free_grid_for_rand_item(x,y)){
                        this.free_grid_memo[this.n_free_grids].x = x;
                        this.free_grid_memo[this.n_free_grids].y = y;
                        this.n_free_grids++;
                    }
                }
            }
            // A chest appears with 30% chance when a cell is free, this map's chest count is below
            // tre_max, pref allows one in this room, and there is no get-item mission.
            if (
                this.n_free_grids > 0
                && UnityEngine.Random.value < 0.3
                && ma2Global.pref.tre_get_counter[ma2Global.nsd_map.major_num, ma2Global.nsd_map.minor_num] < ma2Global.nsd_map.tre_max
                && ma2Global.pref.can_takarabako_place(dngn_x, dngn_y)
                && ma2Global.nsd_map.special_flag_for_get_item_counter <= 0
                
            ){
                tre_box_active_flag = true;
            }
        }


        // The chest is placed on a random candidate cell.
        if ( tre_box_active_flag ){
            // Shuffling even a single candidate keeps it in place, so the saved cell after a
            // battle is reused.
            this.shuffle_points();

            // The chest takes the last shuffled cell and then decrements n_free_grids, so that
            // cell is treated as used.
            this.randitems[this.n_rand_items].x = this.free_grid_memo[this.n_free_grids - 1].x;
            this.randitems[this.n_rand_items].y = this.free_grid_memo[this.n_free_grids - 1].y;
            // item_id -1 marks the chest as having no map item id.
            this.randitems[this.n_rand_items].item_id = -1;

            this.randitems[this.n_rand_items].trigger = 0;
            this.randitems[this.n_rand_items].tri_tg = 0;
            // item1_val fields are zeroed; get_treasure_box reads item1_val1 for the opening
            // message.
            this.randitems[this.n_rand_items].item1_breakable = true;
            this.randitems[this.n_rand_items].item1_name = itemname_takarabako;
            this.randitems[this.n_rand_items].item1_val1 = 0;
            this.randitems[this.n_rand_items].item1_val2 = 0;
            this.randitems[this.n_rand_items].item1_val3 = 0;
            this.randitems[this.n_rand_items].item1_val4 = 0;

            this.random_tre_box_exist = true;
            this.random_tre_box_x = this.randitems[this.n_rand_items].x;
            this.random_tre_box_y = this.randitems[this.n_rand_items].y;

            this.n_rand_items++;
            this.n_free_grids--;
        }
        // Keeps fixed plus random items within the twenty slots.
        if ( n_item + this.n_rand_items > K_MAX_ITEMS ){
            this.n_rand_items = K_MAX_ITEMS - n_item;
        }
        // Random item sprites start right after the last fixed item slot.
        this.rand_item_spr_ix_from = K_ITEM_0 + n_item;
        for(int rand_ix = 0; rand_ix < this.n_rand_items; rand_ix++)
        {
            set_item_name_and_size(tg[K_ITEM_0 + n_item], this.randitems[rand_ix].item1_name);
            // Random items use room coordinates, hence x - 2; they are centred on the cell without
            // bottom alignment.
            tg[K_ITEM_0 + n_item].transform.localPosition = new Vector3(
                (this.randitems[rand_ix].x - 2) * K_FLOOR_GRID,
                (this.randitems[rand_ix].y - 2) * K_FLOOR_GRID,
                0f
            );

            // Same reset as for fixed items, since this slot may have faded in a previous room.
            TweenAlpha tweener_before = (TweenAlpha)tg[K_ITEM_0 + n_item].GetComponent("TweenAlpha");
            if (tweener_before != null ){
                tweener_before.value = 1f;
            }
            TweenScale tweener_scale = (TweenScale)tg[K_ITEM_0 + n_item].GetComponent("TweenScale");
            if (tweener_scale != null ){
                tweener_scale.value = new Vector3(1f, 1f, 1f);
                tweener_scale.enabled = false;
            }

            tg[K_ITEM_0 + n_item].SetActive(true);
            n_item++;
        }
        // Hides any slot left over after fixed and random items.
        for(int ix = n_item; ix < K_MAX_ITEMS; ix++)
        {
            tg[K_ITEM_0 + ix].SetActive(false);
        }
        this.check_and_setup_arrows(tg);
    }
    /// <summary>
    /// Tells whether the exit arrow for a side should show: the neighbouring map cell must be on
    /// the map and hold a room, the side must be open in dngn_type_link, and any fixed object on
    /// the exit cell outside the floor must be an open gate.
    /// </summary>
    private bool show_arrow(int face){
        int move_to_x = this.dngn_x + this.neko_delta_x[face];
        int move_to_y = this.dngn_y + this.neko_delta_y[face];
        if ( move_to_x < 0 ){
            return false;
        }
        if ( move_to_y < 0 ){
            return false;
        }
        if ( move_to_x >= 10 ){
            return false;
        }
        if ( move_to_y >= 10 ){
            return false;
        }
        // Bounds are checked first because next_map_exist indexes dngn_map without checking.
        if ( !next_map_exist(face) ){
            return false;
        }
        int arr_x;
        int arr_y;
        // arr_x and arr_y are the exit cell outside the floor in room coordinates, e.g. (5, 2) for
        // east.
        switch(face){
            case FACE_E:
                if ( (dngn_type_link[ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type] & K_LINK_E) == 0 ){
                    return false;
                }
                arr_x = 5;
                arr_y = 2;
                break;
            case FACE_W:
                if ( (dngn_type_link[ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type] & K_LINK_W) == 0 ){
                    return false;
                }
                arr_x = -1;
                arr_y = 2;
                break;
            case FACE_N:
                if ( (dngn_type_link[ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type] & K_LINK_N) == 0 ){
                    return false;
                }
                arr_x = 2;
                arr_y = 5;
                break;
            case FACE_S:
            default:
                if ( (dngn_type_link[ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type] & K_LINK_S) == 0 ){
                    return false;
                }
                arr_x = 2;
                arr_y = -1;
                break;
        }
        // No object on the exit cell means the way is clear; any non-gate object there hides the
        // arrow.
        int ix = this.find_fixed_object(arr_x, arr_y);
        if ( ix < 0 ){
            return true;
        }else{
            if ( this.is_gate_open(ix) ){
                return true;
            }else{
                return false;
            }
        }
    }
    /// <summary>
    /// A side flagged noEnter always shows its one-way icon, even when no room lies beyond;
    /// otherwise show_arrow decides between the arrow and nothing.
    /// </summary>
    private void setup_arrow_icon(GameObject obj, int face, bool noEnter, string canEnter_name, string noEnter_name){
        if ( noEnter ){
            ma2Utils.set_ngui_sprite_name_nosize(obj, noEnter_name);
            obj.SetActive(true);
        }else if ( this.show_arrow(face) ){
            ma2Utils.set_ngui_sprite_name_nosize(obj, canEnter_name);
            obj.SetActive(true);
        }else{
            obj.SetActive(false);
        }
    }
    /// <summary>
    /// Refreshes all four exit arrows; called after a room is built, a gate opens or objects
    /// change.
    /// </summary>
    private void check_and_setup_arrows(GameObject[] tg){

        this.setup_arrow_icon(
            tg[K_ARROW_N],
            FACE_N,
            ma2Global.nsd_map.dngn[cur_dngn_ix].noEnter_N,
            "arrow_N",
            "oneWay_N"
        );
        this.setup_arrow_icon(
            tg[K_ARROW_E],
            FACE_E,
            ma2Global.nsd_map.dngn[cur_dngn_ix].noEnter_E,
            "arrow_E",
            "oneWay_E"
        );
        this.setup_arrow_icon(
            tg[K_ARROW_W],
            FACE_W,
            ma2Global.nsd_map.dngn[cur_dngn_ix].noEnter_W,
            "arrow_W",
            "oneWay_W"
        );
        this.setup_arrow_icon(
            tg[K_ARROW_S],
            FACE_S,
            ma2Global.nsd_map.dngn[cur_dngn_ix].noEnter_S,
            "arrow_S",
            "oneWay_S"
        );
    }
    /// <summary>
    /// Fires an Animator trigger after resetting the one fired before, so an unconsumed earlier
    /// trigger cannot fire later. Does nothing if no Animator was found.
    /// </summary>
    private void set_neko_anim(string statestring){
        if ( neko_animator == null ){
            return;
        }
        // The stored trigger is static, so it survives a scene reload and may be reset on a new
        // Animator.
        if ( latest_trigger_string_for_neko_anim != null ){
            neko_animator.ResetTrigger(latest_trigger_string_for_neko_anim);
        }
        neko_animator.SetTrigger(statestring);
        latest_trigger_string_for_neko_anim = statestring;
    }
    /// <summary>
    /// Shared by all instances of this class.
    /// </summary>
    private static string latest_trigger_string_for_neko_anim = null;
    /// <summary>
    /// Sets up the map scene: finds both room object sets, the radar and the player; builds
    /// dngn_map from the map data; then either restores the state saved before a battle or starts
    /// the map fresh. Finally it builds the room, draws the radar and applies any battle result.
    /// </summary>
    private void map_init(){
        CameraFadeScript = GameObject.Find("Main Camera").GetComponent<CameraFade>();

        blk_root = GameObject.Find("blk_root");
        // Both sets use the same K_ index layout; the main set is named blk_/arr_/item_ and the
        // sub set blx_/arx_/itex_.
        main_blocks = new GameObject[K_MAX_OBJECTS];
        main_blocks[K_MAIN_BLOCK] = GameObject.Find("blk_main");

        main_blocks[K_BLOCK_N] = GameObject.Find("blk_n");
        main_blocks[K_BLOCK_E] = GameObject.Find("blk_e");
        main_blocks[K_BLOCK_W] = GameObject.Find("blk_w");
        main_blocks[K_BLOCK_S] = GameObject.Find("blk_s");

        main_blocks[K_ARROW_N] = GameObject.Find("arr_n");
        main_blocks[K_ARROW_E] = GameObject.Find("arr_e");
        main_blocks[K_ARROW_W] = GameObject.Find("arr_w");
        main_blocks[K_ARROW_S] = GameObject.Find("arr_s");

        main_blocks[K_ITEM_0] = GameObject.Find("item_0");
        main_blocks[K_ITEM_1] = GameObject.Find("item_1");
        main_blocks[K_ITEM_2] = GameObject.Find("item_2");
        main_blocks[K_ITEM_3] = GameObject.Find("item_3");
        main_blocks[K_ITEM_4] = GameObject.Find("item_4");
        main_blocks[K_ITEM_5] = GameObject.Find("item_5");
        main_blocks[K_ITEM_6] = GameObject.Find("item_6");
        main_blocks[K_ITEM_7] = GameObject.Find("item_7");
        main_blocks[K_ITEM_8] = GameObject.Find("item_8");
        main_blocks[K_ITEM_9] = GameObject.Find("item_9");
        main_blocks[K_ITEM_10] = GameObject.Find("item_10");
        main_blocks[K_ITEM_11] = GameObject.Find("item_11");
        main_blocks[K_ITEM_12] = GameObject.Find("item_12");
        main_blocks[K_ITEM_13] = GameObject.Find("item_13");
        main_blocks[K_ITEM_14] = GameObject.Find("item_14");
        main_blocks[K_ITEM_15] = GameObject.Find("item_15");
        main_blocks[K_ITEM_16] = GameObject.Find("item_16");
        main_blocks[K_ITEM_17] = GameObject.Find("item_17");
        main_blocks[K_ITEM_18] = GameObject.Find("item_18");
        main_blocks[K_ITEM_19] = GameObject.Find("item_19");
        main_blocks[K_ITEM_TRE] = GameObject.Find("item_tre");
        main_blocks[K_ITEM_CARPET] = GameObject.Find("item_carpet");


        // The sub set is filled in by make_next_room when a slide starts.
        sub_blocks = new GameObject[K_MAX_OBJECTS];
        sub_blocks[K_MAIN_BLOCK] = GameObject.Find("blx_main");
        sub_blocks[K_BLOCK_N] = GameObject.Find("blx_n");
        sub_blocks[K_BLOCK_E] = GameObject.Find("blx_e");
        sub_blocks[K_BLOCK_W] = GameObject.Find("blx_w");
        sub_blocks[K_BLOCK_S] = GameObject.Find("blx_s");

        sub_blocks[K_ARROW_N] = GameObject.Find("arx_n");
        sub_blocks[K_ARROW_E] = GameObject.Find("arx_e");
        sub_blocks[K_ARROW_W] = GameObject.Find("arx_w");
        sub_blocks[K_ARROW_S] = GameObject.Find("arx_s");

        sub_blocks[K_ITEM_0] = GameObject.Find("itex_0");
        sub_blocks[K_ITEM_1] = GameObject.Find("itex_1");
        sub_blocks[K_ITEM_2] = GameObject.Find("itex_2");
        sub_blocks[K_ITEM_3] = GameObject.Find("itex_3");
        sub_blocks[K_ITEM_4] = GameObject.Find("itex_4");
        sub_blocks[K_ITEM_5] = GameObject.Find("itex_5");
        sub_blocks[K_ITEM_6] = GameObject.Find("itex_6");
        sub_blocks[K_ITEM_7] = GameObject.Find("itex_7");
        sub_blocks[K_ITEM_8] = GameObject.Find("itex_8");
        sub_blocks[K_ITEM_9] = GameObject.Find("itex_9");
        sub_blocks[K_ITEM_10] = GameObject.Find("itex_10");
        sub_blocks[K_ITEM_11] = GameObject.Find("itex_11");
        sub_blocks[K_ITEM_12] = GameObject.Find("itex_12");
        sub_blocks[K_ITEM_13] = GameObject.Find("itex_13");
        sub_blocks[K_ITEM_14] = GameObject.Find("itex_14");
        sub_blocks[K_ITEM_15] = GameObject.Find("itex_15");
        sub_blocks[K_ITEM_16] = GameObject.Find("itex_16");
        sub_blocks[K_ITEM_17] = GameObject.Find("itex_17");
        sub_blocks[K_ITEM_18] = GameObject.Find("itex_18");
        sub_blocks[K_ITEM_19] = GameObject.Find("itex_19");
        sub_blocks[K_ITEM_TRE] = GameObject.Find("itex_tre");
        sub_blocks[K_ITEM_CARPET] = GameObject.Find("itex_carpet");


        
        m_btn_recover = GameObject.Find("btn_recover");

        // All animation slots start empty; create_anim_chara fills them.
        this.anim_main = new GameObject[K_MAX_OBJECTS];
        this.anim_sub = new GameObject[K_MAX_OBJECTS];
        for(int ix = 0; ix < K_MAX_OBJECTS; ix++)
        {
            this.anim_main[ix] = null;
            this.anim_sub[ix] = null;
        }

        // Radar cell objects found by name, e.g. x 1 and y 3 give "L_13".
        this.radar_obj = new GameObject[5,5];
        for (int x=0; x<5; x++){
            for ( int y=0; y<5; y++){
                this.radar_obj[x,y] = GameObject.Find("L_" + x.ToString("D1") + y.ToString("D1"));
            }
        }
        this.radar_root = GameObject.Find("L_root");


        // North is +y, matching the floor positions where a larger neko_y is higher on screen.
        this.neko_delta_x = new int[4];
        this.neko_delta_x[FACE_N] = 0;
        this.neko_delta_x[FACE_E] = 1;
        this.neko_delta_x[FACE_W] = -1;
        this.neko_delta_x[FACE_S] = 0;

        this.neko_delta_y = new int[4];
        this.neko_delta_y[FACE_N] = 1;
        this.neko_delta_y[FACE_E] = 0;
        this.neko_delta_y[FACE_W] = 0;
        this.neko_delta_y[FACE_S] = -1;

        // The sub set's floor stays hidden until a room slide moves it into view.
        sub_blocks[K_MAIN_BLOCK].SetActive(false);

        // The randitems entries are made once and reused by every room.
        this.n_rand_items = 0;
        this.randitems = new NSD_Map.NSD_Item[K_MAX_RANDOM_ITEMS];
        for(int ix = 0; ix < K_MAX_RANDOM_ITEMS; ix++)
        {
            this.randitems[ix] = new NSD_Map.NSD_Item();
        }
        this.n_free_grids = 0;
        // 25 entries, more than the 9 inner cells setup_ground can fill.
        this.free_grid_memo = new Point[25];


        // 猫
        this.neko_root = GameObject.Find("neko_root");
        // The player object under neko_root that carries the Animator.
        this.neko_dngn = GameObject.Find("neko_dungeon");
        this.neko_animator = this.neko_dngn.GetComponent<Animator>();
        // Starts facing east, matching neko_face set in Start.
        this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_E_IDLE);

        // When no map was chosen before this scene, a default map and tema are loaded and a new
        // map is started with spow 50.
        if ( ma2Global.nsd_map == null ){
            ma2Global.nsd_map = Resources.Load<NSD_Map>("map_000_000");
            ma2Global.nsd_tema = Resources.Load<NSD_Tema>("tema_000");
            ma2Global.pref.start_new_map(0,0);
            ma2Global.pref.spow = 50;
        }

        // Every cell starts unreachable until the first touch builds the path map.
        this.floor_map = new int[K_FLOOR_MAP_SIZE, K_FLOOR_MAP_SIZE];
        for(int x=0; x<K_FLOOR_MAP_SIZE; x++){
            for(int y=0; y<K_FLOOR_MAP_SIZE; y++){
                floor_map[x,y] = 1000;
            }
        }

        // Every cell starts as -1 (no room); rooms are written in below.
        this.dngn_map = new int[10,10];
        for(int x=0; x<10; x++){
            for(int y=0; y<10; y++){
                // -1 marks a map cell with no room. next_map_exist and make_radar depend on it.
                dngn_map[x,y] = -1;
            }
        }

        // Each room's map coordinates must lie in 0..9; a later room at the same cell replaces an
        // earlier one.
        for (int ix=0; ix<ma2Global.nsd_map.n_dngns; ix++){
            this.dngn_map[
                ma2Global.nsd_map.dngn[ix].x,
                ma2Global.nsd_map.dngn[ix].y
            ] = ix;
        }

        // Defaults used if no start room matches below.
        this.cur_dngn_ix = 0;
        this.dngn_x = 0;
        this.dngn_y = 0;
        // After a battle the saved room, cell, facing and finish answer are restored; chest and
        // battle result are handled later by setup_ground and after_process_of_final_battle.
        if (ma2Global.prev_scene == ma2Global.MyScene.battle){
            // wm_walk_ratio is not rolled here and keeps its 0 default, so no random battle
            // happens until the player enters another room.
            this.neko_total_walk = 0;
            this.cur_dngn_ix = ma2Global.cur_dngn_ix_b4battle;
            this.dngn_x = ma2Global.dngn_x_b4battle;
            this.dngn_y = ma2Global.dngn_y_b4battle;
            this.neko_x = ma2Global.player_loc_x_b4battle;
            this.neko_y = ma2Global.player_loc_y_b4battle;
            this.neko_face = ma2Global.player_face_b4battle;
            // Keeps a declined finish question declined across the battle.
            this.m_player_wants_no_back_to_castle = ma2Global.m_player_wants_no_back_to_castle;
        }else{
            this.m_player_wants_no_back_to_castle = false;
            ma2Global.pref.dngn_now = true;
            // Finds the start room by id; if several match, the last one wins.
            for(int ix = 0; ix < ma2Global.nsd_map.n_dngns; ix++)
            {
                if ( ma2Global.nsd_map.start_dngn_id  == ma2Global.nsd_map.dngn[ix].dngn_id ){
                    this.cur_dngn_ix = ix;
                    this.dngn_x = ma2Global.nsd_map.dngn[ix].x;
                    this.dngn_y = ma2Global.nsd_map.dngn[ix].y;
                }
            }
            // A fresh map resets spow, the per-dungeon item and experience counters and the
            // monster tallies.
            ma2Global.pref.spow = ma2Global.nsd_map.s_pow;
            // reset counter
            for(int ix = 0; ix < 50; ix++){
                ma2Global.items_found_in_this_dngn[ix] = 0;
            }
            ma2Global.neko_exp_in_this_dngn = 0;
            for(int ix = 0; ix < ma2Global.K_MAX_HELPERS; ix++){
                ma2Global.mon_number_of_got_in_this_dngn[ix] = 0;
                ma2Global.n_monsters_of_got_in_this_dngn[ix] = 0;
            }
            // A new map starts in the centre cell facing east.
            this.neko_x = 2;
            this.neko_y = 2;
            this.neko_face = FACE_E;
            this.neko_total_walk = 0;

            // Rolls the random battle chance for the first room.
            this.setup_new_block_parameters();
            ma2Global.neko_rec.bp.yaruki = ma2Global.neko_rec.bp.max_yaruki;
        }
        // A zero-length tween snaps the player onto its cell.
        TweenPosition.Begin(neko_root, 0f,
            new Vector3(
                K_FLOOR_CENTER_X + neko_x * K_FLOOR_GRID,
                K_FLOOR_CENTER_Y + neko_y * K_FLOOR_GRID,
                0f
            )
        );
        // Called directly to set the idle animation; neko_total_walk is 0, so no battle can start
        // here.
        this.neko_tween_position_finished();
        // From now on every walk tween ends in neko_tween_position_finished.
        EventDelegate.Set(((TweenPosition)neko_root.GetComponent("TweenPosition")).onFinished, this.neko_tween_position_finished);
        // The main set's animation objects are built inactive here and turned on by
        // fadein_on_animation below.
        this.setup_ground(main_blocks, anim_main);
        main_blocks[K_MAIN_BLOCK].SetActive(true);
        // Also records entry into the room in pref.
        this.make_radar();
        this.fadein_on_animation();

        // Must come after setup_ground, since it uses anim_main and the item sprites of the
        // restored room.
        this.after_process_of_final_battle();
    }

    /// <summary>
    /// Rolls once per room whether random battles can happen there: a value 0..100 at or below the
    /// map's wm_ratio gives a 20% chance per step, e.g. wm_ratio 30 with a roll of 25 enables it.
    /// DEBUG_NOW 1 forces a battle chance of 1.
    /// </summary>
    private void setup_new_block_parameters()
    {
        float rate = UnityEngine.Random.value;
        rate *= 100f;
        // wm_ratio is compared as a percentage.
        if (rate <= ma2Global.nsd_map.wm_ratio){
            this.wm_walk_ratio = 20f / 100f;
        }else{
            this.wm_walk_ratio = 0f;
        }

        
        // With a chance of 1 the Random.value check never fails, so a battle starts after the
        // first step.
        if ( ma2Global.DEBUG_NOW == 1){
            this.wm_walk_ratio = 1f;
        }

    }

    /// <summary>
    /// Called when a room slide finishes. The arrays are swapped so the room just slid in becomes
    /// main; both parents are reset to rest; the old room's animation objects are destroyed, and
    /// unused assets are unloaded if any were.
    /// </summary>
    public void scroll_finish(){
        // Swaps sets by reference; no objects are copied.
        GameObject[] ary = this.main_blocks;
        this.main_blocks = this.sub_blocks;
        this.sub_blocks = ary;
        ary = this.anim_main;
        this.anim_main = this.anim_sub;
        this.anim_sub = ary;
        this.fadein_on_animation();

        // The new main floor sits at (0,0) under blk_root, which returns to rest, so the room
        // stays where it ended on screen.
        this.blk_root.transform.localPosition = new Vector3(
            0f,
            K_blk_root_center_y,
            0f
        );
        this.main_blocks[K_MAIN_BLOCK].transform.localPosition = new Vector3(
            0f, 0f, 0f
        );
        this.sub_blocks[K_MAIN_BLOCK].SetActive(false);
        // Unloading happens only when something was destroyed, which avoids an unload after every
        // slide.
        bool unload_assets = false;
        for(int ix = 0; ix < K_MAX_OBJECTS; ix++)
        {
            if ( this.anim_sub[ix] != null ){
                unload_assets = true;
                this.anim_sub[ix].transform.parent = null;
                Destroy(this.anim_sub[ix]);
                this.anim_sub[ix] = null;
            }
        }
        // Frees the prefabs loaded for the destroyed objects once nothing references them.
        if ( unload_assets ){
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Starts a position tween from fromPos to toPos. EventDelegate.Set replaces any earlier
    /// callback, so the tween ends in make_radar when is_radar is true and in scroll_finish
    /// otherwise.
    /// </summary>
    private void do_tween(GameObject obj, Vector3 fromPos, Vector3 toPos, float speed, bool is_radar){
        TweenPosition tweener = (TweenPosition)obj.GetComponent("TweenPosition");
        if ( tweener == null){
            tweener = obj.AddComponent<TweenPosition>();
        }
        tweener.from = fromPos;
        tweener.to = toPos;
        // The tween starts exactly at fromPos even if obj was left elsewhere.
        tweener.value = fromPos;
        // Radar and room slides run together with the same duration; each ends in its own
        // callback.
        if ( is_radar ){
            EventDelegate.Set(tweener.onFinished, this.make_radar);
        }else{
            EventDelegate.Set(tweener.onFinished, this.scroll_finish);
        }
        tweener.enabled = true;

        TweenPosition.Begin(obj, speed, toPos);
    }
    /// <summary>
    /// Slides rooms and radar one room in the given direction. The deltas are the direction the
    /// view content moves, opposite to the player: entering the east room passes (-1, 0), moving
    /// blk_root to x = -640 so the sub room placed at +640 comes to the centre.
    /// </summary>
    private void tween_room(int delta_x, int delta_y){
        this.hide_smoke();
        if (!ma2Global.pref.se_is_off){
            this.m_se_player.PlayOneShot(this.m_se_slide);
        }
        // Each room is 640 px across, so a full slide is 640 px per delta.
        do_tween(
            this.blk_root,
            new Vector3(
                0f,
                K_blk_root_center_y,
                0f
            ),
            new Vector3(
                delta_x * 640,
                K_blk_root_center_y + delta_y * 640,
                0f
            ),
            K_SCROLL_SPEED,
            false
        );
        if ( delta_x < 0 ){
            // Sliding the rooms east means the old radar column at x = 0 is about to leave the 5×5
            // window, so it is hidden before the radar root tweens; make_radar rebuilds every cell
            // when that tween finishes.
            for(int y = 0; y<5; y++){
                this.radar_obj[0,y].SetActive(false);
            }
        }else if ( delta_x > 0 ){
            for(int y = 0; y<5; y++){
                this.radar_obj[4,y].SetActive(false);
            }
        }else if ( delta_y < 0 ){
            for(int x = 0; x<5; x++){
                this.radar_obj[x,0].SetActive(false);
            }
        }else if ( delta_y > 0 ){
            for(int x = 0; x<5; x++){
                this.radar_obj[x,4].SetActive(false);
            }
        }
        // Each radar cell is 40 px, so the radar moves one cell; make_radar redraws it and resets
        // radar_root when this ends.
        do_tween(
            this.radar_root,
            new Vector3(
                0f,
                0f,
                0f
            ),
            new Vector3(
                delta_x * 40f,
                delta_y * 40f,
                0f
            ),
            K_SCROLL_SPEED,
            true
        );
    }
    /// <summary>
    /// Tells whether the map cell next to the current room in that direction holds a room. It does
    /// not check map bounds, so callers must check them first.
    /// </summary>
    private bool next_map_exist(int face){
        int tg_dngn_x = this.dngn_x + this.neko_delta_x[face];
        int tg_dngn_y = this.dngn_y + this.neko_delta_y[face];
        int map_ix = this.dngn_map[tg_dngn_x,tg_dngn_y];
        if ( map_ix < 0 ){
            return false;
        }
        return true;
    }
    /// <summary>
    /// Switches the current room to the neighbour, rolls its battle chance and builds it into the
    /// sub set.
    /// </summary>
    private void make_next_room(int face){
        this.dngn_x = this.dngn_x + this.neko_delta_x[face];
        this.dngn_y = this.dngn_y + this.neko_delta_y[face];
        this.cur_dngn_ix = this.dngn_map[dngn_x,dngn_y];
        this.setup_new_block_parameters();
        // Marks the previous scene as castle so setup_ground treats the new room as fresh and does
        // not reuse a chest saved before a battle.
        ma2Global.prev_scene = ma2Global.MyScene.castle;
        // The next room is built into sub_blocks while the slide runs; scroll_finish then makes it
        // main.
        this.setup_ground(sub_blocks, anim_sub);
        this.fadeout_on_animation(anim_main);
    }
    /// <summary>
    /// Enters the room to the south: the sub floor is placed one room below, rooms and radar slide
    /// up, the player walks out of the bottom and reappears at the top, then the room is built.
    /// goto_n_room, goto_e_room and goto_w_room work the same way for their sides.
    /// </summary>
    private void goto_s_room(){
        this.sub_blocks[K_MAIN_BLOCK].transform.localPosition = new Vector3(
            0f, -640f, 0f
        );
        this.sub_blocks[K_MAIN_BLOCK].SetActive(true);
        this.tween_room(0,1);
        this.neko_walk(FACE_S,false);
        this.make_next_room(FACE_S);
    }
    private void goto_n_room(){
        this.sub_blocks[K_MAIN_BLOCK].transform.localPosition = new Vector3(
            0f, 640f, 0f
        );
        this.sub_blocks[K_MAIN_BLOCK].SetActive(true);
        this.tween_room(0,-1);
        this.neko_walk(FACE_N,false);
        this.make_next_room(FACE_N);
    }
    private void goto_e_room(){
        this.sub_blocks[K_MAIN_BLOCK].transform.localPosition = new Vector3(
            640f, 0f, 0f
        );
        this.sub_blocks[K_MAIN_BLOCK].SetActive(true);
        this.tween_room(-1,0);
        this.neko_walk(FACE_E,false);
        this.make_next_room(FACE_E);
    }
    private void goto_w_room(){
        this.sub_blocks[K_MAIN_BLOCK].transform.localPosition = new Vector3(
            -640f, 0f, 0f
        );
        this.sub_blocks[K_MAIN_BLOCK].SetActive(true);
        this.tween_room(1,0);
        this.neko_walk(FACE_W,false);
        this.make_next_room(FACE_W);
    }
    /// <summary>
    /// End of every walk tween, and called once from map_init. It sets the idle animation for the
    /// facing, stops the walk sound and may start a random battle, which also stops any touch walk
    /// in progress.
    /// </summary>
    public void neko_tween_position_finished(){
        // Without map data there is nothing to roll against.
        if ( ma2Global.nsd_map == null ){
            return;
        }
        if ( neko_face == FACE_W ){
            this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_W_IDLE);
        }else if ( neko_face == FACE_E ){
            this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_E_IDLE);
        }else if ( neko_face == FACE_S ){
            this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_S_IDLE);
        }else if ( neko_face == FACE_N ){
            this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_N_IDLE);
        }
        this.walking_now = false;
        this.m_se_player_walk.Stop();


        // A random battle needs monsters on the map, a chance for this room, at least one step
        // taken and no tema-only debugging, then a roll below the chance.
        if ( ma2Global.nsd_map.n_wm > 0
            && this.wm_walk_ratio > 0f
            && neko_total_walk > 0
            && !ma2Global.pref.now_debugging_only_tema
            && UnityEngine.Random.value < this.wm_walk_ratio
        ){
            // Set to 0 so this room gives at most one random battle.
            this.wm_walk_ratio = 0f;
            int random_monster_ix = UnityEngine.Random.Range(0, ma2Global.nsd_map.n_wm);
            // Keeps the index inside the map's monster list when n_wm is larger than
            // C_MONSTERS_PER_MAP.
            if ( random_monster_ix >= ma2Global.C_MONSTERS_PER_MAP ){
                random_monster_ix = ma2Global.C_MONSTERS_PER_MAP - 1;
            }
            int monster_number = ma2Global.nsd_map.wm[random_monster_ix];


            if ( neko_face == FACE_W ){
                this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_W_ENCOUNT);
            }else if ( neko_face == FACE_E ){
                this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_E_ENCOUNT);
            }else if ( neko_face == FACE_S ){
                this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_S_ENCOUNT);
            }else if ( neko_face == FACE_N ){
                this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_N_ENCOUNT);
            }
            // Blocks walking and flicks from now on.
            this.wait_for_execute_battle = true;
            if (!ma2Global.pref.se_is_off){
                m_se_player.PlayOneShot(this.m_se_cat_threat);
            }

            now_walking_for_player_command = false;
            m_touch_request = false;
            // Waits for the length of the Animator's current state before going to battle.
            StartCoroutine(wait_neko_animation_and_go_to_battle( this.neko_animator.GetCurrentAnimatorStateInfo(0).length, monster_number));
        }
    }
    /// <summary>
    /// Waits for secs seconds, then starts a random battle against teki_number with no map item
    /// attached.
    /// </summary>
    private IEnumerator wait_neko_animation_and_go_to_battle(float secs, int teki_number) {
        yield return new WaitForSeconds(secs);
        this.setup_and_start_battle(
            teki_number,
            true,
            0
        );
    }
    /// <summary>
    /// Moves the player one cell in a direction and starts the walk animation and sound. A simple
    /// walk stays in the room; otherwise the player wraps to the opposite edge of the next room
    /// during the slide, e.g. from (2,4) going north: y becomes 5, then 5 - 5 = 0, so the player
    /// arrives at (2,0).
    /// </summary>
    private void neko_walk(int face, bool simple_walk){
        // Counted so the random battle check can tell that the player has walked.
        this.neko_total_walk++;

        this.walking_now = true;
        if (!ma2Global.pref.se_is_off){
            m_se_player_walk.Play();
        }
        this.neko_face = face;
        TweenPosition tweener = (TweenPosition)this.neko_root.GetComponent("TweenPosition");
        if ( tweener == null){
            tweener = this.neko_root.AddComponent<TweenPosition>();
        }
        // The tween starts from the cell the player is in before the step.
        Vector3 fromPos = new Vector3(
            K_FLOOR_CENTER_X + neko_x * K_FLOOR_GRID,
            K_FLOOR_CENTER_Y + neko_y * K_FLOOR_GRID,
            0f
        );
        this.neko_x += this.neko_delta_x[face];
        this.neko_y += this.neko_delta_y[face];

        // Moves the target by one floor width back, onto the entry cell of the next room.
        if ( !simple_walk ){
            this.neko_x -= this.neko_delta_x[face] * K_FLOOR_WIDTH;
            this.neko_y -= this.neko_delta_y[face] * K_FLOOR_WIDTH;
        }
        Vector3 toPos = new Vector3(
            K_FLOOR_CENTER_X + neko_x * K_FLOOR_GRID,
            K_FLOOR_CENTER_Y + neko_y * K_FLOOR_GRID,
            0f
        );
        tweener.from = fromPos;
        tweener.to = toPos;
        tweener.value = fromPos;
        // A room change uses the slide duration so the player moves with the rooms.
        if ( simple_walk ){
            TweenPosition.Begin(neko_root, K_WALK_SPEED, toPos);
        }else{
            TweenPosition.Begin(neko_root, K_SCROLL_SPEED, toPos);
        }

        if ( neko_face == FACE_W ){
            this.set_neko_anim("W_walk");
        }else if ( neko_face == FACE_E ){
            this.set_neko_anim("E_walk");
        }else if ( neko_face == FACE_S ){
            this.set_neko_anim("S_walk");
        }else if ( neko_face == FACE_N ){
            this.set_neko_anim("N_walk");
        }
    }

    /// <summary>
    /// item1_val1 13 marks the one NPC (the kirikabu) that stays after the tema ends.
    /// </summary>
    private bool is_kirikabu(int item_ix){
        if ( !ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_name.Equals(npc_name) ){
            return false;
        }
        if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[item_ix].item1_val1 != 13 ){
            return false;
        }
        return true;
    }
    /// <summary>
    /// Returns the index of the fixed item at a room cell, or -1. Accepts -1..5 so exit cells
    /// outside the floor can hold gates, and converts to item coordinates by adding 1. Shadows,
    /// items whose trigger fails, broken items and, after the tema ends, NPCs other than the
    /// kirikabu one are skipped; the first match is returned.
    /// </summary>
    private int find_fixed_object(int x, int y){
        if ( x < -1 ){
            return -1;
        }
        if ( x > 5 ){
            return -1;
        }
        if ( y < -1 ){
            return -1;
        }
        if ( y > 5 ){
            return -1;
        }
        // Fixed item coordinates run one larger than room cells.
        x+= 1;
        y+= 1;
        for (int ix = 0; ix < ma2Global.nsd_map.dngn[cur_dngn_ix].n_items; ix++)
        {
            if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item1_name.Equals(itemname_shadow) ){
                continue;
            }
            if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].x == x
                && ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].y == y
                && check_trigger(ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].trigger,
                      ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].tri_tg)
                && !ma2Global.pref.is_item_broken(ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item_id)
                 ){
                // The kirikabu NPC (number 13) is returned before the end-flag check, so it stays interactive
                // after the tema is finished, while other NPCs are skipped then.
                if ( this.is_kirikabu(ix)){
                    return ix;
                }
                if ( ma2Global.pref.get_flag(ma2Global.nsd_tema.tema[ma2Global.nsd_map.minor_num].end_flag) && ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item1_name.Equals(npc_name)){
                    continue;
                }
                return ix;
            }
        }
        return -1;
    }
    /// <summary>
    /// Returns the index in randitems of a visible random item at a room cell, or -1. Random items
    /// use room coordinates directly; an opened chest whose sprite has been hidden no longer
    /// counts.
    /// </summary>
    private int find_random_object(int x, int y){
        if ( x < -1 ){
            return -1;
        }
        if ( x > 5 ){
            return -1;
        }
        if ( y < -1 ){
            return -1;
        }
        if ( y > 5 ){
            return -1;
        }
        
        // Only the first n_rand_items entries are valid.
        for (int ix = 0; ix < this.n_rand_items; ix++)
        {
            if ( this.randitems[ix].x == x
                && this.randitems[ix].y == y
                && this.main_blocks[this.rand_item_spr_ix_from + ix].activeSelf
                 ){
                return ix;
            }
        }
        return -1;
    }

    /// <summary>
    /// Scales obj from 1 up to how_big over the pickup time; the tweener is added on first use.
    /// </summary>
    private void bigger_effect(GameObject obj, float how_big){
        TweenScale tweener = (TweenScale)obj.GetComponent("TweenScale");
        if ( tweener == null){
            tweener = obj.AddComponent<TweenScale>();
        }
        Vector3 fromPos = new Vector3(1f,1f,1f);
        Vector3 toPos = new Vector3(how_big, how_big , how_big);
        tweener.from = fromPos;
        tweener.to = toPos;
        tweener.value = fromPos;
        tweener.enabled = true;

        TweenScale.Begin(obj, K_GETITEM_SPEED, toPos);
    }
    /// <summary>
    /// Raises obj by 160 px over the pickup time, for items that do not count toward the mission.
    /// </summary>
    private void moveup_effect(GameObject obj){
        TweenPosition tweener = (TweenPosition)obj.GetComponent("TweenPosition");
        if ( tweener == null){
            tweener = obj.AddComponent<TweenPosition>();
        }
        Vector3 fromPos = obj.transform.localPosition;
        Vector3 toPos = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y + 160, 0f);
        tweener.from = fromPos;
        tweener.to = toPos;
        tweener.value = fromPos;
        tweener.enabled = true;

        TweenPosition.Begin(obj, K_GETITEM_SPEED, toPos);
    }
    /// <summary>
    /// Flies obj to (120, 360), the same point get_tre_item uses for rewards that count toward the
    /// mission.
    /// </summary>
    private void moveup_to_target_window(GameObject obj){
        TweenPosition tweener = (TweenPosition)obj.GetComponent("TweenPosition");
        if ( tweener == null){
            tweener = obj.AddComponent<TweenPosition>();
        }
        Vector3 fromPos = obj.transform.localPosition;
        Vector3 toPos = new Vector3(120, 360 , 0f);
        tweener.from = fromPos;
        tweener.to = toPos;
        tweener.value = fromPos;
        tweener.enabled = true;

        TweenPosition.Begin(obj, K_GETITEM_SPEED, toPos);
    }
    /// <summary>
    /// Snaps the mission window to 0.9 scale and bounces it back to 1 over the pickup time.
    /// </summary>
    private void action_mission_window() {
        TweenScale.Begin(mission_window, 0f, new Vector3(0.9f, 0.9f, 0.9f));
        TweenScale.Begin(mission_window, K_GETITEM_SPEED, new Vector3(1.0f, 1.0f, 1.0f)).method = UITweener.Method.BounceOut;
    }
    /// <summary>
    /// Fades obj from 1 to 0 over 0.5 s and, when the fade ends, calls the fixed or random finish
    /// handler.
    /// </summary>
    private void disappear_effect(GameObject obj, bool is_fixed_object){
        TweenAlpha tweener = (TweenAlpha)obj.GetComponent("TweenAlpha");
        if ( tweener == null){
            tweener = obj.AddComponent<TweenAlpha>();
        }
        tweener.from = 1.0f;
        tweener.to = 0.0f;
        // The finish callback replaces any earlier one on this tweener.
        if (is_fixed_object){
            EventDelegate.Set(tweener.onFinished, this.onFinishTweenAlpha_fixed_object);
        }else{
            EventDelegate.Set(tweener.onFinished, this.onFinishTweenAlpha_random_object);
        }
        tweener.enabled = true;

        // Begin restarts the fade from the current alpha to 0.
        TweenAlpha.Begin(obj, 0.5f, 0.0f);
    }

    private void fadeout_on_animation(GameObject[] anims){
    }
    /// <summary>
    /// Activates every animation object of the room on screen; called after messages, windows and
    /// room slides.
    /// </summary>
    private void fadein_on_animation( ){
        for(int ix = 0; ix < K_MAX_OBJECTS; ix++)
        {
            if ( anim_main[ix] != null ){
                anim_main[ix].SetActive(true);
            }
        }        
    }

    /// <summary>
    /// Hides the random item sprite that was being acted on and ends the action.
    /// </summary>
    public void onFinishTweenAlpha_random_object(){
        if ( cur_action_item_ix < 0 ){
            return ;
        }
        main_blocks[this.rand_item_spr_ix_from + cur_action_item_ix].SetActive(false);


        cur_action_item_ix = -1;
    }
    /// <summary>
    /// Monster items and any item name starting with "item_" set the flag numbered by item1_val2;
    /// set_flag ignores 0.
    /// </summary>
    private void check_item_name_and_set_flag(string item_name, int item_value2){
        if ( item_name.Equals(monster_name) || item_name.StartsWith(itemname_flaggable) ){
            set_flag(item_value2);
        }
    }
    /// <summary>
    /// Runs when a picked-up fixed item has faded: the item is marked broken, which stays saved and
    /// makes the next showhide pass hide it, and the action ends.
    /// </summary>
    public void onFinishTweenAlpha_fixed_object(){
        if ( cur_action_item_ix < 0 ){
            return ;
        }
        // During a chest, cur_action_item_ix indexes randitems, so it must not be used as a fixed
        // item index here.
        if ( this.tre_getting ){
            return ;
        }
        break_item(ma2Global.nsd_map.dngn[cur_dngn_ix].items[cur_action_item_ix].item_id);
        cur_action_item_ix = -1;
    }

    /// <summary>
    /// Same handler under another name for tween callbacks.
    /// </summary>
    public void onFinishTweenAlpha_fixed_monster_kill(){
        onFinishTweenAlpha_fixed_object();
    }

    /// <summary>
    /// Applies a won battle on return to the map: coin and heal rewards, the win-battle mission
    /// counter, and for a battle started by a map monster its message, flag and removal. Does
    /// nothing after a loss or when the scene was not entered from a battle.
    /// </summary>
    private void after_process_of_final_battle(){
        if ( ma2Global.prev_scene != ma2Global.MyScene.battle ){
            return ;
        }
        if ( !ma2Global.final_battle_result_is_win ){
            return;
        }
        // Rewards go through the same counting as pickups, so they can also advance a get-item
        // mission.
        if ( ma2Global.battle_got_coin > 0 ){
            get_item_and_check_flags(0, ma2Global.battle_got_coin );
        }
        if ( ma2Global.battle_got_hand_count > 0 ){
            get_item_and_check_flags((int)ma2Global.VirtualItemType.heal, ma2Global.battle_got_hand_count );
        }
        // Counts the win when the mission targets any enemy (0) or the monster just fought, and
        // sets the mission flag once the goal is reached.
        if ( ma2Global.nsd_map.special_flag_for_win_battle_counter > 0 ){
            if ( ma2Global.nsd_map.special_flag_for_win_battle_teki_number == 0
                || ma2Global.nsd_map.special_flag_for_win_battle_teki_number == ma2Global.g_cur_monster_number
            ){
                ma2Global.pref.special_flag_for_win_battle_counter++;
                if ( ma2Global.pref.special_flag_for_win_battle_counter >= ma2Global.nsd_map.special_flag_for_win_battle_counter){
                    set_flag(ma2Global.nsd_map.special_flag_for_win_battle_flag);
                }
            }
            show_mission_text();
        }
        // A random battle has no map item to remove.
        if ( ma2Global.this_battle_is_wm ){
            return ;
        }
        // 敵を倒した
        int oix = ma2Global.final_monster_oix;
        // The defeated monster becomes the current action so onFinishTweenAlpha_fixed_object below
        // breaks it.
        this.cur_action_item_ix = oix;
        // item1_val4 above 0 shows that message id with the monster's portrait; otherwise the
        // plain defeat message is shown.
        if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val4 > 0 ){
            this.show_npc(
                NPC_PIC_TYPE.monster,
                get_pic_number_from_monster_number(ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val1),
                ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val4
            );
        }else{
            this.show_item_get_message(ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name,
                ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val1);
        }
        // Sets the monster's flag from item1_val2.
        this.set_flag(ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val2);
        // The monster was rebuilt by setup_ground, so its object is hidden and then destroyed.
        this.anim_main[oix].SetActive(false);
        // fade 中のanim_mainクリアはonFinish中に行われるのでcompleteする。
        this.kill_tween_complete();
        // Breaks the monster's item right away instead of waiting for a fade; tre_getting is false
        // here, so the break goes through.
        this.onFinishTweenAlpha_fixed_object();
        // A removed monster may have blocked an exit cell.
        this.check_and_setup_arrows(main_blocks);
    }
    /// <summary>
    /// Destroys the animated object of the defeated monster and clears its slot.
    /// </summary>
    private void kill_tween_complete(){
        Destroy(this.anim_main[ma2Global.final_monster_oix]);
        this.anim_main[ma2Global.final_monster_oix] = null;
    }
    /// <summary>
    /// An item is a gate when its name starts with "gate_".
    /// </summary>
    private bool is_item_gate(int oix){
        if ( string.Compare(ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name, 0, itemname_gates_names, 0, itemname_gates_names.Length) == 0){
            return true;
        }
        return false;
    }
    /// <summary>
    /// A gate counts as open when it is stored under an open name, or when it is stored closed and
    /// its item has been broken by opening it with keys; every other item returns false.
    /// </summary>
    private bool is_gate_open(int oix){
        if (
            ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate1_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate2_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate3_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate4_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate5_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate6_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate7_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate8_open)
        ){
            return true;
        }else if (
            ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate1_close)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate2_close)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate3_close)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate4_close)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate5_close)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate6_close)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate7_close)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate8_close)
        ){
            // Opening a gate breaks its item, and that saved break is what keeps it open.
            if ( ma2Global.pref.is_item_broken( ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item_id ) ){
                return true;
            }
        }
        return false;

    }
    /// <summary>
    /// Tells whether the player holds enough keys: gates 1 and 7 need one blue key, 2 and 8 one
    /// gold, 3 two blue, 4 two gold, 5 three blue and 6 three gold. Open gates return true and any
    /// other item false.
    /// </summary>
    private bool can_gate_open(int oix){
        if (
            ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate1_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate2_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate3_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate4_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate5_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate6_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate7_open)
            || ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate8_open)
        ){
            return true;
        }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate1_close)){
            if ( ma2Global.pref.n_blue_key > 0 ){
                return true;
            }
        }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate2_close)){
            if ( ma2Global.pref.n_gold_key > 0 ){
                return true;
            }
        }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate3_close)){
            if ( ma2Global.pref.n_blue_key > 1 ){
                return true;
            }
        }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate4_close)){
            if ( ma2Global.pref.n_gold_key > 1 ){
                return true;
            }
        }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate5_close)){
            if ( ma2Global.pref.n_blue_key > 2 ){
                return true;
            }
        }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate6_close)){
            if ( ma2Global.pref.n_gold_key > 2 ){
                return true;
            }
        }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate7_close)){
            if ( ma2Global.pref.n_blue_key > 0 ){
                return true;
            }
        }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate8_close)){
            if ( ma2Global.pref.n_gold_key > 0 ){
                return true;
            }
        }
        return false;

    }

    /// <summary>
    /// Fades out the kirikabu NPC items of the current room; other NPCs are skipped.
    /// </summary>
    private void disappear_npc(){
        for (int ix = 0; ix < ma2Global.nsd_map.dngn[cur_dngn_ix].n_items; ix++){
            if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item1_name.Equals(npc_name)){
                if (!this.is_kirikabu(ix) ){
                    continue;
                }
                this.disappear_effect(main_blocks[K_ITEM_0 + ix], true);
            }
        }
    }
    /// <summary>
    /// Acts on a fixed breakable item the player walked into: monsters start a battle (after an
    /// optional message), NPCs talk, closed gates open with keys, and anything else is picked up
    /// with smoke, sound, fade and a flight effect.
    /// </summary>
    private void get_item(int oix){
        int spr_ix = K_ITEM_0 + oix;
        bool large_effect = false; // fixed effect now


        string item_name = ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name;
        int item_value = ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val1;
        int item_value2 = ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val2;

        // item1_val1 holds the monster's teki number, item1_val3 an optional message id shown
        // before the battle.
        if (item_name.Equals(monster_name)){
            // The battle waits until the message window has faded, see npc_fadeout_callback.
            if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val3 > 0 ){
                start_battle_when_npc_fadeout = true;
                teki_number_for_battle = item_value;
                oix_for_battle = oix;
                this.show_npc(NPC_PIC_TYPE.monster,get_pic_number_from_monster_number(item_value),ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val3);
            }else{
                this.setup_and_start_battle(
                    item_value,
                    false,
                    oix
                );
            }
        }else if (item_name.Equals(npc_name)){
            // item1_val3 == 1 removes the NPC for good before it speaks: its object is destroyed
            // and its item broken.
            if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val3 == 1){
                Destroy(this.anim_main[oix]);
                this.anim_main[oix] = null;
                this.break_item(ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item_id);
            }
            // NPCs speak the message id in item1_val2; item1_val4 == 1 uses the portrait of the
            // monster numbered by item1_val1.
            if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val4 == 1){
                this.show_npc(NPC_PIC_TYPE.monster,get_pic_number_from_monster_number(item_value),ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val2);
            }else{
                this.show_npc(NPC_PIC_TYPE.npc,item_value,ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_val2);
            }
        }else if ( this.is_item_gate(oix) ){
            // An open gate does nothing here; try_action lets the player pass it instead.
            if ( this.is_gate_open(oix) ){

                //already opened
            }else if ( this.can_gate_open(oix) ){
                // Opening consumes keys matching can_gate_open, breaks the gate item so it stays
                // open, swaps in the open sprite and refreshes the arrows.
                if (!ma2Global.pref.se_is_off){
                    this.m_se_player.PlayOneShot(this.m_se_gate_open);
                }
                this.show_msg("扉が開いた！", MsgStat.auto_hide);
                // break_item also requests a showhide pass, which waits for the smoke to finish.
                this.break_item(ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item_id);
                GameObject obj =  main_blocks[K_ITEM_0 + oix];
                show_smoke(obj);
                // Key costs mirror can_gate_open: e.g. gate 3 takes two blue keys.
                if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate1_close)){
                    ma2Global.pref.n_blue_key -= 1;
                    set_item_name_and_size(obj, itemname_gate1_open);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate2_close)){
                    ma2Global.pref.n_gold_key -= 1;
                    set_item_name_and_size(obj, itemname_gate2_open);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate3_close)){
                    ma2Global.pref.n_blue_key -= 2;
                    set_item_name_and_size(obj, itemname_gate3_open);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate4_close)){
                    ma2Global.pref.n_gold_key -= 2;
                    set_item_name_and_size(obj, itemname_gate4_open);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate5_close)){
                    ma2Global.pref.n_blue_key -= 3;
                    set_item_name_and_size(obj, itemname_gate5_open);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate6_close)){
                    ma2Global.pref.n_gold_key -= 3;
                    set_item_name_and_size(obj, itemname_gate6_open);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate7_close)){
                    ma2Global.pref.n_blue_key -= 1;
                    set_item_name_and_size(obj, itemname_gate7_open);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate8_close)){
                    ma2Global.pref.n_gold_key -= 1;
                    set_item_name_and_size(obj, itemname_gate8_open);
                }

                this.check_and_setup_arrows(main_blocks);
            }else{
                // Without enough keys only a message is shown; for gates needing two or three keys
                // it says how many are missing.
                if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate1_close) ){
                    this.show_msg("扉を開く鍵を持っていません！", MsgStat.auto_hide);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate2_close)){
                    this.show_msg("扉を開く鍵を持っていません！", MsgStat.auto_hide);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate3_close)){
                    // The missing count is need minus held, e.g. holding 1 blue key for gate 3
                    // gives 2 - 1 = 1.
                    this.show_msg("扉を開く鍵が" + (2 - ma2Global.pref.n_blue_key).ToString() + "本足りません！", MsgStat.auto_hide);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate4_close)){
                    this.show_msg("扉を開く鍵が" + (2 - ma2Global.pref.n_gold_key).ToString() + "本足りません！", MsgStat.auto_hide);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate5_close)){
                    this.show_msg("扉を開く鍵が" + (3 - ma2Global.pref.n_blue_key).ToString() + "本足りません！", MsgStat.auto_hide);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate6_close)){
                    this.show_msg("扉を開く鍵が" + (3 - ma2Global.pref.n_gold_key).ToString() + "本足りません！", MsgStat.auto_hide);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate7_close)){
                    this.show_msg("扉を開く鍵を持っていません！", MsgStat.auto_hide);
                }else if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[oix].item1_name.Equals(itemname_gate8_close)){
                    this.show_msg("扉を開く鍵を持っていません！", MsgStat.auto_hide);
                }
            }
        }else{
            // Marks the item as in action so further touches only turn the player until the fade
            // ends.
            this.cur_action_item_ix = oix;
            this.show_smoke(main_blocks[spr_ix]);
            if (!ma2Global.pref.se_is_off){
                this.m_se_player.PlayOneShot(this.m_se_treasure);
            }

            // When the fade ends, onFinishTweenAlpha_fixed_object breaks the item.
            this.disappear_effect(main_blocks[spr_ix],true);


            // The result tells whether the item counted toward a get-item mission.
            bool goes = this.show_item_get_message(item_name, item_value);
            // Uses item1_val2 as the flag number.
            this.check_item_name_and_set_flag(item_name, item_value2);
            if ( large_effect ){
                this.bigger_effect(main_blocks[spr_ix], 2.0f);
            }else if ( goes ){
                // Counted items fly to the mission window and grow; others rise in place.
                this.moveup_to_target_window(main_blocks[spr_ix]);
                this.bigger_effect(main_blocks[spr_ix], 3.0f);
                this.action_mission_window();
            }else{
                this.moveup_effect(main_blocks[spr_ix]);
            }
        }
    }

    /// <summary>
    /// Turns the player to face a direction without moving.
    /// </summary>
    private void neko_face_change(int face){
        if (face == FACE_W){
            this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_W_IDLE);
        }else if ( face == FACE_E ){
            this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_E_IDLE);
        }else if ( face == FACE_S ){
            this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_S_IDLE);
        }else if ( face == FACE_N ){
            this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_N_IDLE);
        }
    }
    /// <summary>
    /// Handles the cell next to the player in a direction. Returns true when that cell holds a
    /// fixed object other than an open gate, or when an action is already running; callers then do
    /// nothing more this time. A random chest starts opening but returns false; the walk and scroll
    /// checks that follow both refuse the chest cell.
    /// </summary>
    private bool try_action(int face){
        int move_to_x = this.neko_x + this.neko_delta_x[face];
        int move_to_y = this.neko_y + this.neko_delta_y[face];
        int ix;
        ix = this.find_fixed_object(move_to_x, move_to_y);
        if ( ix >= 0 ){
            // An open gate is passed over so the caller can scroll through it.
            if ( this.is_item_gate(ix) && this.is_gate_open(ix) ){
                // gate is open
            }else{
                this.neko_face_change(face);
                // While an item fades or a chest opens, touches only turn the player.
                if ( this.cur_action_item_ix >= 0 ){
                    // dialog is active
                    return true;
                }
                // Items not marked breakable block the way and turn the player but are not acted
                // on.
                if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item1_breakable){
                    this.get_item(ix);
                }
                return true;
            }
        }
        // The coordinates are room cells, which find_random_object compares directly.
        ix = this.find_random_object(move_to_x, move_to_y);
        if ( ix >= 0 ){
            this.neko_face_change(face);
            if ( this.cur_action_item_ix >= 0 ){
                // dialog is active
                return true;
            }
            // The randitems index of the chest becomes the action; get_treasure_box reads it.
            this.cur_action_item_ix = ix;
            // The coroutine runs until its first wait at once, so tre_getting is already true when
            // this returns.
            StartCoroutine(get_treasure_box());
        }
        // A chest also returns false, so callers go on to checks that the chest cell fails.
        return false;
    }
    /// <summary>
    /// Shows one chest reward: its message and sound, then the reward sprite growing out of the
    /// chest cell, flying to the mission window if it counted (getting 3× larger) or rising 160 px
    /// and growing to 1.5× otherwise, with smoke at the chest.
    /// </summary>
    private void get_tre_item(
        int tre_box_spr_ix,
        string name_of_item,
        int counter
    ){
        // Counts the reward and reports whether it advanced a get-item mission.
        bool got = this.show_item_get_message(name_of_item, counter);
        if (!ma2Global.pref.se_is_off){
            this.m_se_player.PlayOneShot(this.m_se_treasure);
        }
        // Starts at zero scale and full alpha, since the previous reward faded it out.
        this.m_treasure_item.transform.localScale = new Vector3(0f, 0f, 0f);
        TweenAlpha.Begin(m_treasure_item, 0f, 1f);
        set_item_name_and_size(
            this.m_treasure_item,
            name_of_item
        );
        this.m_treasure_item.transform.localPosition = main_blocks[tre_box_spr_ix].transform.localPosition;
        this.m_treasure_item.SetActive(true);
        // Counted rewards go to the same point as moveup_to_target_window.
        if ( got ){
            this.action_mission_window();
            TweenPosition.Begin(m_treasure_item, 0.3f, new Vector3(120, 360, 0f)); // from heder title
            TweenScale.Begin(m_treasure_item, 0.3f, new Vector3(3f, 3f , 3f));                    
        }else{
            // Otherwise the reward rises above the chest.
            TweenPosition.Begin(m_treasure_item, 0.3f, new Vector3(
                this.main_blocks[tre_box_spr_ix].transform.localPosition.x,
                this.main_blocks[tre_box_spr_ix].transform.localPosition.y + 160f,
                0f
            ));
            TweenScale.Begin(m_treasure_item, 0.3f, new Vector3(1.5f, 1.5f, 1.5f));
        }
        this.show_smoke(main_blocks[tre_box_spr_ix]);
    }
    /// <summary>
    /// Opens the random chest step by step: a message, the opened sprite after 0.5 s, coins after
    /// another 0.5 s, then one roll per entry of tre_ratio_materials, each win showing a reward,
    /// and finally the chest fades over 1 s and is hidden. Input stays blocked by tre_getting until
    /// the end.
    /// </summary>
    private IEnumerator get_treasure_box() {
        if (!ma2Global.pref.se_is_off){
            this.m_se_player.PlayOneShot(this.m_se_gate_open);
        }

        // Records the chest in pref for this room; setup_ground asks pref whether a new chest may
        // be placed.
        ma2Global.pref.place_takarabako(dngn_x, dngn_y);

        // Blocks flicks, the walking loop and the fixed-item fade handler until the end of this
        // coroutine.
        this.tre_getting = true;
        // The chest sprite slot comes after the fixed items.
        int tre_box_spr_ix = this.rand_item_spr_ix_from + cur_action_item_ix;
        this.show_smoke(main_blocks[tre_box_spr_ix]);
        // The chest's item1_name matches no item here, so this only plays the item-get animation
        // and shows no message.
        this.show_item_get_message(
            this.randitems[this.cur_action_item_ix].item1_name,
            this.randitems[this.cur_action_item_ix].item1_val1
        );

        // Each wait lets the previous effect play before the next one starts.
        yield return new WaitForSeconds(0.5f);
        set_item_name_and_size(
            this.main_blocks[tre_box_spr_ix],
            itemname_opened_takarabako
        );
        yield return new WaitForSeconds(0.5f);
        // The coin reward is the map's tre_coin.
        this.get_tre_item(
            tre_box_spr_ix,
            itemname_coin,
            ma2Global.nsd_map.tre_coin
        );
        yield return new WaitForSeconds(0.5f);
        TweenAlpha.Begin(m_treasure_item, 0.3f, 0.0f);
        yield return new WaitForSeconds(0.3f);
        // Ten rolls: entries 0..8 give one material each (item_012 to item_020), entry 9 gives one
        // heal item.
        for (int ix=0; ix<10; ix++){
            // Each entry is a chance between 0 and 1 compared with a fresh random value.
            if ( UnityEngine.Random.value < ma2Global.nsd_map.tre_ratio_materials[ix] ){
                if ( ix < 10 -1 ){ // last item is "kaihukuyaku"
                    this.get_tre_item(
                        tre_box_spr_ix,
                        itemname_flaggable + (ix + 12).ToString("000"),
                        1
                    );
                }else{
                    this.get_tre_item(
                        tre_box_spr_ix,
                        itemname_hand,
                        1
                    );
                }
                yield return new WaitForSeconds(0.5f);
                TweenAlpha.Begin(m_treasure_item, 0.3f, 0.0f);
                yield return new WaitForSeconds(0.4f);
            }
        }
        // Fades the chest out over 1 s.
        TweenAlpha.Begin(main_blocks[tre_box_spr_ix], 1f, 0f);
        // Counts chests taken on this map; setup_ground stops placing chests once this reaches
        // tre_max.
        ma2Global.pref.tre_get_counter[
            ma2Global.nsd_map.major_num, 
            ma2Global.nsd_map.minor_num
        ]++;
        // Waits for the chest fade before clearing the state; until then input is still blocked.
        yield return new WaitForSeconds(1f);
        this.main_blocks[tre_box_spr_ix].SetActive(false);
        this.random_tre_box_exist = false;
        this.tre_getting = false;
        this.cur_action_item_ix = -1;
    }

    /// <summary>
    /// Tells whether the player can step to the next cell inside the room: it must hold no fixed or
    /// random object and stay within 0..4 on both axes.
    /// </summary>
    private bool can_walk(int face){
        int move_to_x = this.neko_x + this.neko_delta_x[face];
        int move_to_y = this.neko_y + this.neko_delta_y[face];
        if ( this.find_fixed_object(move_to_x, move_to_y) >= 0 ){
            return false;
        }
        if ( this.find_random_object(move_to_x, move_to_y) >= 0 ){
            return false;
        }
        // An exit cell at -1 or 5 fails here; can_scroll handles those.
        if ( move_to_x < 0 ){
            return false;
        }
        if ( move_to_x >= K_FLOOR_WIDTH ){
            return false;
        }
        if ( move_to_y < 0 ){
            return false;
        }
        if ( move_to_y >= K_FLOOR_WIDTH ){
            return false;
        }
        return true;
    }
    /// <summary>
    /// Tells whether moving in a direction leaves the room: the neighbour map cell must be on the
    /// map, the exit cell must be empty or an open gate, and that exit must be one of the four
    /// middle exits, open in dngn_type_link, not marked noEnter, and lead to an existing room.
    /// </summary>
    private bool can_scroll(int face){
        int move_to_x = this.dngn_x + this.neko_delta_x[face];
        int move_to_y = this.dngn_y + this.neko_delta_y[face];
        if ( move_to_x < 0 ){
            return false;
        }
        if ( move_to_y < 0 ){
            return false;
        }
        if ( move_to_x >= 10 ){
            return false;
        }
        if ( move_to_y >= 10 ){
            return false;
        }

        // sub_x and sub_y are the exit cell in room coordinates, -1 or 5 on one axis.
        int sub_ix = 0;
        int sub_x = this.neko_x + this.neko_delta_x[face];
        int sub_y = this.neko_y + this.neko_delta_y[face];
        sub_ix = this.find_fixed_object(sub_x,sub_y);
        // Only an open gate may stand on the exit cell.
        if ( sub_ix >= 0 ){
            if (! this.is_item_gate(sub_ix) ){
                return false;
            }else{
                if ( !this.is_gate_open(sub_ix) ){
                    return false;
                }
            }
        }
        // A random item there also blocks the exit.
        sub_ix = this.find_random_object(sub_x,sub_y);
        if ( sub_ix >= 0 ){
            return false;
        }
        // Exits lie only at the middle of each side: (-1,2) west, (5,2) east, (2,-1) south and
        // (2,5) north.
        if (sub_x == -1
            && sub_y ==2
            && !ma2Global.nsd_map.dngn[cur_dngn_ix].noEnter_W
            && (dngn_type_link[ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type] & K_LINK_W) != 0
            && this.next_map_exist(face)
        ){
            return true;
        }else if (sub_x == 5
            && sub_y ==2
            && !ma2Global.nsd_map.dngn[cur_dngn_ix].noEnter_E
            && (dngn_type_link[ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type] & K_LINK_E) != 0
            && this.next_map_exist(face)
        ){
            return true;
        }else if (sub_x == 2
            && sub_y ==-1
            && !ma2Global.nsd_map.dngn[cur_dngn_ix].noEnter_S
            && (dngn_type_link[ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type] & K_LINK_S) != 0
            && this.next_map_exist(face)
        ){
            return true;
        }else if (sub_x == 2
            && sub_y ==5
            && !ma2Global.nsd_map.dngn[cur_dngn_ix].noEnter_N
            && (dngn_type_link[ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type] & K_LINK_N) != 0
            && this.next_map_exist(face)
        ){
            return true;
        }
        
        return false;
        
    }
    /// <summary>
    /// Tells whether an active fixed object stands on a cell in floor_map coordinates (0..6, the
    /// same as fixed item coordinates). Shadows, failed triggers and broken items are skipped;
    /// unlike find_fixed_object, NPCs are not hidden after the tema ends.
    /// </summary>
    private bool object_exist_on(int tgx,int tgy){
        if ( tgx < 0 ){
            return false;
        }
        if ( tgx > K_FLOOR_MAP_SIZE - 1 ){
            return false;
        }
        if ( tgy < 0 ){
            return false;
        }
        if ( tgy > K_FLOOR_MAP_SIZE - 1 ){
            return false;
        }
        // Items with coordinates outside 0..6 are skipped.
        for (int ix = 0; ix < ma2Global.nsd_map.dngn[cur_dngn_ix].n_items; ix++)
        {
            if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item1_name.Equals(itemname_shadow) ){
                continue;
            }
            if ( !this.check_trigger(ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].trigger,
                      ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].tri_tg)
            ){
                continue;
            }
            if ( ma2Global.pref.is_item_broken(ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item_id) ){
                continue;
            }

            int x = ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].x;
            int y = ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].y;
            if ( x < 0 ){
                continue;
            }
            if ( x > K_FLOOR_MAP_SIZE - 1 ){
                continue;
            }
            if ( y < 0 ){
                continue;
            }
            if ( y > K_FLOOR_MAP_SIZE - 1 ){
                continue;
            }
            if ( x == tgx
                && y == tgy
            ){
                return true;
            }
        }
        
        return false;
    }
    /// <summary>
    /// Stores a touch on the floor as the walk target in floor_map coordinates; the walking loop
    /// handles it on its next frame. Touches are ignored while a dialog, a touch-only message or
    /// the status window is up.
    /// </summary>
    public void grid_was_touched(int touch_x, int touch_y){
        // Touches during a message or NPC window are left to npc_touched.
        if ( npc_shown || wait_msg_simple_touch){
            return;
        }

        if ( this.m_status_cover.activeSelf){
            return;
        }
        // Corridors accept touches only on their strip: type 16 only x 2..4, type 17 only y 2..4.
        if ( ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type == 16 ){
            if ( touch_x < 2 ){ return;}
            if ( touch_x > 4 ){ return;}
        }
        if ( ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type == 17 ){
            if ( touch_y < 2 ){ return;}
            if ( touch_y > 4 ){ return;}
        }
        
        // Handled later by check_walking_on_update, which also waits for any running walk.
        this.m_touch_request = true;
        this.m_touch_req_tg_x = touch_x;
        if ( m_touch_req_tg_x < 0 ){
            m_touch_req_tg_x = 0;
        }
        if ( m_touch_req_tg_x >= K_FLOOR_MAP_SIZE ){
            m_touch_req_tg_x = K_FLOOR_MAP_SIZE - 1;
        }
        this.m_touch_req_tg_y = touch_y;
        if ( m_touch_req_tg_y < 0 ){
            m_touch_req_tg_y = 0;
        }
        if ( m_touch_req_tg_y >= K_FLOOR_MAP_SIZE ){
            m_touch_req_tg_y = K_FLOOR_MAP_SIZE - 1;
        }
        // A touch on an empty cell just above an object selects the object instead, e.g. touching
        // (3,4) with an item on (3,3) targets (3,3).
        if ( !this.object_exist_on(m_touch_req_tg_x, m_touch_req_tg_y)
            && this.object_exist_on(m_touch_req_tg_x, m_touch_req_tg_y - 1) ){
            m_touch_req_tg_y = m_touch_req_tg_y - 1;
        }

    }

    /// <summary>
    /// The banner drops in from y = 700 to y = 360. After 1.5 s the player is asked whether to
    /// return; the walking loop stays locked by m_now_finish_sequence meanwhile.
    /// </summary>
    private IEnumerator finish_dngn(){
        if (!ma2Global.pref.se_is_off){
            m_se_player.PlayOneShot(this.m_se_clear);
        }
        this.m_spr_work_finished.SetActive(true);
        this.m_now_finish_sequence = true;
        this.m_player_wants_back_to_castle = false;
        this.m_spr_work_finished.transform.localPosition = new Vector3(0, 700, 0f);
        TweenPosition.Begin(m_spr_work_finished, 0.5f, new Vector3(0f, 360f, 0f));
        yield return new WaitForSeconds(K_MSG_AUTO_HIDE_SPEED);
        this.show_msg("世直し仕事を完了しました。\n城に戻りますか？", MsgStat.confirm_exit);
    }
    /// <summary>
    /// One frame of the walking loop. It waits for battles, walks, dialogs, the status window, the
    /// finish sequence, zero spow and an opening chest; then it runs object show/hide, the finish
    /// check, a status request and a new touch request, and finally takes one step of a touch walk.
    /// </summary>
    private void check_walking_on_update(){
        if ( this.wait_for_execute_battle ){
            return;
        }
        if ( walking_now ){
            return;
        }
        if ( npc_shown || wait_msg_simple_touch){
            return;
        }

        if ( this.m_status_cover.activeSelf){
            return;
        }
        if ( this.m_now_finish_sequence ){
            return;
        }
        if ( ma2Global.pref.spow <= 0 ){
            return;
        }
        if ( this.tre_getting ){
            return;
        }

        // Runs one showhide pass per frame while requested; walking still goes on in the same
        // frame.
        if ( this.m_dynamic_object_appearance_request ){
            this.check_object_triggers_and_dynamic_showhide();
        }

        // Once the tema's end flag is set the finish sequence starts, unless the player already
        // declined it.
        if ( !this.m_player_wants_no_back_to_castle && ma2Global.pref.get_flag(ma2Global.nsd_tema.tema[ma2Global.nsd_map.minor_num].end_flag) ){
            StartCoroutine(this.finish_dngn());
            return;
        }
        
        // The status window opens only here, so it never opens in the middle of a step.
        if (m_open_status_request){
            this.m_open_status_request = false;
            this.status_open();
            return;
        }

        // Builds the path map and starts the walk toward the touched cell.
        if ( m_touch_request ){
            m_touch_request = false;
            this.process_touch_request_on_update();
        }
        // Takes one step downhill on floor_map. Each neighbour with a lower value is tried: an
        // action on it ends the walk, a walkable cell becomes a candidate scored by its distance
        // from the floor centre, and an exit leaves the room. The candidate nearest the centre is
        // walked to.
        if ( this.now_walking_for_player_command ){
            // The player's cell in floor_map coordinates.
            int X = this.neko_x + 1;
            int Y = this.neko_y + 1;
            // Up to four candidates, in the order west, east, north, south.
            int n_walkable = 0;
            int[] walk_face = new int[4];
            int[] center_dist = new int[4];

            // West is checked first, so on equal scores it is preferred.
            if ( X > 0 && this.floor_map[X-1, Y] < this.floor_map[X,Y]){
                if ( this.try_action(FACE_W) ){
                    this.now_walking_for_player_command = false;
                    return;
                }else  if ( this.can_walk(FACE_W) ){
                    walk_face[n_walkable] = FACE_W;
                    // Score is the Manhattan distance of the candidate cell from the floor centre
                    // (3,3), e.g. moving west from X 4, Y 3 gives |3 - 3| + |3 - 3| = 0.
                    center_dist[n_walkable] = System.Math.Abs(3 - ( X - 1 )) 
                        + System.Math.Abs(3 -Y);
                    n_walkable++;
                }else if ( this.can_scroll(FACE_W) ){
                    // A slide into the next room ends the touch walk.
                    this.goto_w_room();
                    this.now_walking_for_player_command = false;
                    return;
                }
            }
            // East: same checks as west.
            if ( X < 6 && this.floor_map[X+1, Y] < this.floor_map[X,Y]){
                if ( this.try_action(FACE_E) ){
                    this.now_walking_for_player_command = false;
                    return;
                }else if ( this.can_walk(FACE_E) ){
                    walk_face[n_walkable] = FACE_E;
                    center_dist[n_walkable] = System.Math.Abs(3 - ( X + 1 )) + System.Math.Abs(3 -Y);
                    n_walkable++;
                }else if ( this.can_scroll(FACE_E) ){
                    this.goto_e_room();
                    this.now_walking_for_player_command = false;
                    return;
                }
            }
            // North: same checks.
            if ( Y < 6 && this.floor_map[X, Y + 1] < this.floor_map[X,Y]){
                if ( this.try_action(FACE_N) ){
                    this.now_walking_for_player_command = false;
                    return ;
                }else if ( this.can_walk(FACE_N) ){
                    walk_face[n_walkable] = FACE_N;
                    center_dist[n_walkable] = System.Math.Abs(3 -X) + System.Math.Abs(3 -(Y + 1));
                    n_walkable++;
                }else if ( this.can_scroll(FACE_N) ){
                    this.goto_n_room();
                    this.now_walking_for_player_command = false;
                    return;
                }
            }
            // South: same checks.
            if ( Y > 0 && this.floor_map[X, Y - 1] < this.floor_map[X,Y]){
                // The south action is tried only when no other direction gave a candidate.
                if ( n_walkable <= 0 ){
                    if ( this.try_action(FACE_S) ){
                        this.now_walking_for_player_command = false;
                        return ;
                    }
                }
                if ( this.can_walk(FACE_S) ){
                    walk_face[n_walkable] = FACE_S;
                    center_dist[n_walkable] = System.Math.Abs(3 - X) + System.Math.Abs(3 -(Y - 1));
                    n_walkable++;
                }else if ( this.can_scroll(FACE_S) ){
                    this.goto_s_room();
                    this.now_walking_for_player_command = false;
                    return;
                }
            }
            // Ties keep the earlier candidate, so the order is west, east, north, south.
            if ( n_walkable > 0 ){
                int best_ix = 0;
                // Picks the smallest score.
                for (int ix = 1; ix<n_walkable; ++ix){
                    if (center_dist[ix] < center_dist[best_ix]){
                        best_ix = ix;
                    }
                }
                this.neko_walk(walk_face[best_ix], true);
                return;
            }else{
                // No step possible: the player turns toward the first lower neighbour and the walk
                // ends.
                if ( X > 0 && this.floor_map[X-1, Y] < this.floor_map[X,Y]){
                    this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_W_IDLE);
                }else if ( X < 6 && this.floor_map[X+1, Y] < this.floor_map[X,Y]){
                    this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_E_IDLE);
                }else if ( Y > 0 && this.floor_map[X, Y - 1] < this.floor_map[X,Y]){
                    this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_S_IDLE);
                }else if ( Y < 6 && this.floor_map[X, Y + 1] < this.floor_map[X,Y]){
                    this.set_neko_anim(ma2Global.NEKO_ANIM_FACE_N_IDLE);
                }
            }


        }
        // Any path that did not take a step ends the touch walk.
        this.now_walking_for_player_command = false;
    }
    /// <summary>
    /// Builds floor_map as a distance field from the touch target. Border cells other than the
    /// middle exits, corridor sides, active objects (with larger footprints for castle and
    /// big_byobu) and the chest are blocked with 2000. Distances spread from the target, and cells
    /// with no path get values just under 1000 that fall with their distance to the target.
    /// </summary>
    private void process_touch_request_on_update(){
        // Resets every cell to unreachable.
        for(int x=0; x<K_FLOOR_MAP_SIZE; x++){
            for(int y=0; y<K_FLOOR_MAP_SIZE; y++){
                floor_map[x,y] = 1000;
            }
        }

        // Type 16 corridors block columns 0–1 and 5–6, leaving x 2..4 open.
        if ( ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type == 16 ){
            for (int x = 0; x <= 1; x++){
                for(int y=0; y<K_FLOOR_MAP_SIZE; y++){
                    floor_map[x,y] = 2000;
                }
            }
            for (int x = 5; x < K_FLOOR_MAP_SIZE; x++){
                for(int y=0; y<K_FLOOR_MAP_SIZE; y++){
                    floor_map[x,y] = 2000;
                }
            }

        }else if ( ma2Global.nsd_map.dngn[cur_dngn_ix].dngn_type == 17 ){
            for (int y = 0; y <= 1; y++){
                for(int x=0; x<K_FLOOR_MAP_SIZE; x++){
                    floor_map[x,y] = 2000;
                }
            }
            for (int y = 5; y < K_FLOOR_MAP_SIZE; y++){
                for(int x=0; x<K_FLOOR_MAP_SIZE; x++){
                    floor_map[x,y] = 2000;
                }
            }
        }else{
            // Ordinary rooms block the border ring except the middle cell of each side, where the
            // exits are.
            for (int y = 0; y <= 2; y++){
                floor_map[0, y] = 2000;
            }
            for (int y = 4; y <= 6; y++){
                floor_map[0, y] = 2000;
            }
            for (int y = 0; y <= 2; y++){
                floor_map[6, y] = 2000;
            }
            for (int y = 4; y <= 6; y++){
                floor_map[6, y] = 2000;
            }
            for (int x = 0; x <= 2; x++){
                floor_map[x, 0] = 2000;
            }
            for (int x = 4; x <= 6; x++){
                floor_map[x, 0] = 2000;
            }
            for (int x = 0; x <= 2; x++){
                floor_map[x, 6] = 2000;
            }
            for (int x = 4; x <= 6; x++){
                floor_map[x, 6] = 2000;
            }
        }
        // Uses the same filters as find_fixed_object, so the path avoids exactly the objects that
        // block walking.
        for (int ix = 0; ix < ma2Global.nsd_map.dngn[cur_dngn_ix].n_items; ix++){
            if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item1_name.Equals(itemname_shadow) ){
                continue;
            }
            if ( !this.check_trigger(ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].trigger,
                      ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].tri_tg)
            ){
                continue;
            }
            if ( ma2Global.pref.is_item_broken(ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item_id) ){
                continue;
            }

            // After the tema's end flag is set, NPCs other than the kirikabu NPC (number 13) stop
            // blocking, matching find_fixed_object and setup_item_sprite, which hide them.
            if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item1_name.Equals(npc_name)
                && ma2Global.pref.get_flag(ma2Global.nsd_tema.tema[ma2Global.nsd_map.minor_num].end_flag)
                && !is_kirikabu(ix)
            ){
                continue;
            }
            // Items outside the 7×7 map are ignored.
            int x = ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].x;
            int y = ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].y;
            if ( x < 0 ){
                continue;
            }
            if ( x > K_FLOOR_MAP_SIZE - 1 ){
                continue;
            }
            if ( y < 0 ){
                continue;
            }
            if ( y > K_FLOOR_MAP_SIZE - 1 ){
                continue;
            }
            // The item's own cell is blocked.
            floor_map[ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].x, ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].y] = 2000;
            // Castle and big_byobu also block the cells left and right of them and the row above,
            // 3 wide and 2 tall.
            if (ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item1_name.Equals(itemname_castle)
                   || ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item1_name.Equals(itemname_big_byobu)){
                if ( x > 0 ){
                    floor_map[x-1, y] = 2000;
                    if ( y < K_FLOOR_MAP_SIZE - 1 ){
                        floor_map[x-1, y+1] = 2000;
                    }
                }
                if ( y < K_FLOOR_MAP_SIZE - 1 ){
                    floor_map[x, y+1] = 2000;
                }
                if ( x < K_FLOOR_MAP_SIZE - 1 ){
                    floor_map[x+1, y] = 2000;
                    if ( y < K_FLOOR_MAP_SIZE - 1 ){
                        floor_map[x+1, y+1] = 2000;
                    }
                }
            }
            // big_byobu also blocks two cells further out on each side, 5 wide and 2 tall in all.
            if ( ma2Global.nsd_map.dngn[cur_dngn_ix].items[ix].item1_name.Equals(itemname_big_byobu) ){
                if ( x > 1 ){
                    floor_map[x-2, y] = 2000;
                    if ( y < K_FLOOR_MAP_SIZE - 1 ){
                        floor_map[x-2, y+1] = 2000;
                    }
                }
                if ( x < K_FLOOR_MAP_SIZE-2 ){
                    floor_map[x+2, y] = 2000;
                    if ( y < K_FLOOR_MAP_SIZE - 1 ){
                        floor_map[x+2, y+1] = 2000;
                    }
                }
            }

        }
        // The chest uses room coordinates, so 1 is added on each axis.
        if (this.random_tre_box_exist){
            floor_map[this.random_tre_box_x + 1, this.random_tre_box_y + 1] = 2000;
        }

        // The target is set to 0 even if it is blocked, so the player walks up to objects.
        floor_map[
            m_touch_req_tg_x,
            m_touch_req_tg_y] = 0;
        // Each round gives distance n + 1 to unreached (1000) neighbours of cells with distance n,
        // stopping at 100 rounds or when a round finds nothing; blocked cells are never
        // overwritten.
        for (int n=0; n<100; n++){
            bool found = false;
            for(int x=0; x<K_FLOOR_MAP_SIZE; x++){
                for(int y=0; y<K_FLOOR_MAP_SIZE; y++){
                    if ( floor_map[x, y] == n){
                        if ( x > 0){
                            if ( floor_map[x - 1,y]==1000){
                                floor_map[x - 1, y] = n + 1;
                                found = true;
                            }
                        }
                        if ( x < K_FLOOR_MAP_SIZE - 1 ){
                            if ( floor_map[x + 1,y]==1000){
                                floor_map[x + 1, y] = n + 1;
                                found = true;
                            }
                        }
                        if ( y > 0){
                            if ( floor_map[x, y - 1]==1000){
                                floor_map[x, y - 1] = n + 1;
                                found = true;
                            }
                        }
                        // The target cell does not spread north unless it lies in row 0, so the
                        // cell directly north of the target gets its distance by a longer path,
                        // e.g. a target at (3,3) leaves (3,4) at 3.
                        if ( n > 0 || y == 0 ){
                            if ( y < K_FLOOR_MAP_SIZE - 1 ){
                                if ( floor_map[x, y + 1]==1000){
                                    floor_map[x, y + 1] = n + 1;
                                    found = true;
                                }
                            }
                        }
                    }
                }
            }
            // Stops once every reachable cell has a distance.
            if (!found){
                break;
            }
        }
        // Unreached cells get 1000 - (14 - distance to target), e.g. a distance of 4 gives 990, so
        // the player still moves closer to an unreachable target.
        for(int x=0; x<K_FLOOR_MAP_SIZE; x++){
            for(int y=0; y<K_FLOOR_MAP_SIZE; y++){
                if ( floor_map[x, y] == 1000 ){
                    // The largest Manhattan distance on the 7×7 map is 12, so these values stay
                    // between 986 and 998, above any path distance and below 1000.
                    floor_map[x, y] = 1000 - (14 - (System.Math.Abs(x - m_touch_req_tg_x) + System.Math.Abs(y - m_touch_req_tg_y)));
                }
            }
        }
        // Blocks the border ring except the middle exit cells once more; in corridor rooms this
        // also closes ring cells left open earlier, e.g. (2,0) in type 16.
        for (int x = 0; x <= 2; x++){
            floor_map[0, x] = 2000;
        }
        for (int x = 4; x <= 6; x++){
            floor_map[0, x] = 2000;
        }
        for (int x = 0; x <= 2; x++){
            floor_map[6, x] = 2000;
        }
        for (int x = 4; x <= 6; x++){
            floor_map[6, x] = 2000;
        }
        for (int x = 0; x <= 2; x++){
            floor_map[x, 0] = 2000;
        }
        for (int x = 4; x <= 6; x++){
            floor_map[x, 0] = 2000;
        }
        for (int x = 0; x <= 2; x++){
            floor_map[x, 6] = 2000;
        }
        for (int x = 4; x <= 6; x++){
            floor_map[x, 6] = 2000;
        }
        // check_walking_on_update takes steps from the next frame on.
        now_walking_for_player_command = true;
    }
    /// <summary>
    /// Flick south: tries an action on the next cell, then a simple step, then leaving the room.
    /// Ignored during a battle, a walk, dialogs, an opening chest or the status window. flick_up,
    /// flick_right and flick_left do the same for their directions.
    /// </summary>
    public void flick_down(){
        if ( this.wait_for_execute_battle ){
            return;
        }
        if ( walking_now ){
            return ;
        }
        if ( npc_shown || wait_msg_simple_touch || tre_getting){
            return;
        }
        if ( this.m_status_cover.activeSelf){
            return;
        }
        // try_action comes first, so walking into an object acts on it instead of moving.
        if (this.try_action(FACE_S)){
            return;
        }else if ( this.can_walk(FACE_S) ){
            this.neko_walk(FACE_S, true);
            return;
        }else if ( this.can_scroll(FACE_S) ){
            this.goto_s_room();
            return;
        }
    }

    /// <summary>
    /// Flick north, same order of checks as flick_down.
    /// </summary>
    public void flick_up(){
        if ( walking_now ){
            return ;
        }
        if ( this.wait_for_execute_battle ){
            return;
        }
        if ( npc_shown || wait_msg_simple_touch || tre_getting){
            return;
        }
        if ( this.m_status_cover.activeSelf){
            return;
        }
        if (this.try_action(FACE_N)){
            return;
        }else if ( this.can_walk(FACE_N) ){
            this.neko_walk(FACE_N, true);
            return;
        }else if ( this.can_scroll(FACE_N) ){
            this.goto_n_room();
            return;
        }
    }

    /// <summary>
    /// Flick east, same order of checks as flick_down.
    /// </summary>
    public void flick_right(){
        if ( walking_now ){
            return ;
        }
        if ( this.wait_for_execute_battle ){
            return;
        }
        if ( npc_shown || wait_msg_simple_touch || tre_getting){
            return;
        }
        if ( this.m_status_cover.activeSelf){
            return;
        }
        if (this.try_action(FACE_E)){
            return;
        }else if ( this.can_walk(FACE_E) ){
            this.neko_walk(FACE_E, true);
            return;
        }else if ( this.can_scroll(FACE_E) ){
            this.goto_e_room();
            return;
        }
    }

    /// <summary>
    /// Flick west, same order of checks as flick_down.
    /// </summary>
    public void flick_left(){
        if ( walking_now ){
            return ;
        }

        if ( this.wait_for_execute_battle ){
            return;
        }
        if ( npc_shown || wait_msg_simple_touch || tre_getting){
            return;
        }
        if ( this.m_status_cover.activeSelf){
            return;
        }
        if (this.try_action(FACE_W)){
            return;
        }else if ( this.can_walk(FACE_W) ){
            this.neko_walk(FACE_W, true);
            return;
        }else if ( this.can_scroll(FACE_W) ){
            this.goto_w_room();
            return;
        }
    }
    
    /// <summary>
    /// Waits 2 s, fades out and loads the development scene, leaving the dungeon.
    /// </summary>
    private IEnumerator back_to_menu() {
        yield return new WaitForSeconds(2f);
        CameraFadeScript.FadeOut();
        yield return new WaitForSeconds(1f);
        ma2Global.pref.dngn_now = false;
        SceneManager.LoadScene("scn_develop");
    }
    /// <summary>
    /// Fades out and loads the battle scene after 1 s; the battle state was stored before by
    /// setup_and_start_battle.
    /// </summary>
    private IEnumerator goto_battle() {
        CameraFadeScript.FadeOut();
        yield return new WaitForSeconds(1f);
        // Marks this battle as not coming from the kaido.
        ma2Global.g_battle_is_kaido = false;
        SceneManager.LoadScene("scn_battle");
    }
    /// <summary>
    /// Leaves the dungeon: fly animation and sound, pref saved, then after 3 s of waiting and
    /// fading the next scene is chosen by prev_scene. A normal return goes to the castle, or to the
    /// game-clear description when the finished tema has one specific end flag.
    /// </summary>
    private IEnumerator back_to_castle() {
        this.fadeout_on_animation(anim_main);
        if (!ma2Global.pref.se_is_off){
            this.m_se_player.PlayOneShot(this.m_se_go_home);
        }
        this.set_neko_anim("fly");
        // Progress is saved before the wait.
        ma2Global.save_pref();
        yield return new WaitForSeconds(2f);
        CameraFadeScript.FadeOut();
        yield return new WaitForSeconds(1f);

        // Marks the player as out of the dungeon whichever scene follows.
        ma2Global.pref.dngn_now = false;
        // route and map load no scene here.
        switch ( ma2Global.prev_scene ){
            case ma2Global.MyScene.route :
            break;
            case ma2Global.MyScene.dev :
                SceneManager.LoadScene("scn_develop");
                break;
            case ma2Global.MyScene.map :
                break;
            default :
                ma2Global.show_job_window_when_open_castle = true;
                ma2Global.final_job_is_success = ma2Global.pref.get_flag(ma2Global.nsd_tema.tema[ma2Global.nsd_map.minor_num].end_flag);
                ma2Global.pref.kaido_ok = true;
                // The tema's end flag is compared with one fixed value to choose the game-clear
                // description scene.
                if ( ma2Global.final_job_is_success && ma2Global.nsd_tema.tema[ma2Global.nsd_map.minor_num].end_flag == 27300 ){
                    ma2Global.m_desc_mode = ma2Global.DescMode.game_clear;
                    SceneManager.LoadScene("scn_desc");
                }else{
                    SceneManager.LoadScene("scn_castle");
                }
                break;
        }
    }
    /// <summary>
    /// Back button: ignored once the out-of-spow or out-of-yaruki sequence has started, since that
    /// sequence starts back_to_castle itself.
    /// </summary>
    public void btn_back(){
        ma2Global.sound_se_click();
        // The click sound plays even when the button is ignored.
        if ( this.back_sequence_started){
            return;
        }

        StartCoroutine(back_to_castle());        
    }

    /// <summary>
    /// Finds the message and NPC window children and adds the fade tweeners, leaving both windows
    /// hidden and all message state cleared.
    /// </summary>
    private void init_msg(){
        this.cur_msg_stat = MsgStat.none;
        this.message_continue_triangle = this.message_panel.transform.Find("triangle").gameObject;
        this.message_label = this.message_panel.transform.Find("Message").gameObject.GetComponent<UILabel>();
        this.message_yes_btn = this.message_panel.transform.Find("Msg_Yes").gameObject;
        this.message_no_btn = this.message_panel.transform.Find("Msg_No").gameObject;

        // The tweener is added here, so init_msg must run only once per scene.
        this.message_panel_tweener = this.message_panel.AddComponent<TweenAlpha>();
        this.message_panel_tweener.enabled = false;
        this.message_panel.SetActive(false);

        this.now_waiting_for_msg_hide_by_time = false;

        this.NPC_Pic = this.NPC_Win.transform.Find("NPC_Pic").gameObject;
        this.NPC_Mon_Pic = this.NPC_Win.transform.Find("NPC_Mon_Pic").gameObject;

        this.npc_tweener = this.NPC_Win.AddComponent<TweenAlpha>();
        // The NPC window starts fully transparent.
        this.npc_tweener.value = 0f;
        this.npc_tweener.enabled = false;
        this.NPC_Win.SetActive(false);

        this.npc_shown = false;
        this.wait_msg_simple_touch = false;
        this.start_battle_when_npc_fadeout = false;
    }

    /// <summary>
    /// Fades out an auto_hide message once its time is up, and while an NPC window or touch-only
    /// message is up passes each mouse press to npc_touched.
    /// </summary>
    private void update_msg(){
        if (
            now_waiting_for_msg_hide_by_time
            && Time.time > this.time_to_hide_msg
        ){
            now_waiting_for_msg_hide_by_time = false;
            this.msg_fadeout();
        }
        // Clicks are read straight from Input here rather than through the floor touch handler.
        if (this.npc_shown
            || this.wait_msg_simple_touch
        
        ){
                // Button 0 also covers a touch on most platforms.
                if ( Input.GetMouseButtonDown(0) ){
                    this.npc_touched();
                }
        }
    }
    /// <summary>
    /// Ends a fade-in: removes itself from the tweener's callbacks and disables it, since the
    /// enabled flag is what show_msg checks.
    /// </summary>
    private void msg_fadein_callback(){
        if ( this.message_panel_tweener.enabled){
            EventDelegate.Remove(this.message_panel_tweener.onFinished, this.msg_fadein_callback);
            this.message_panel_tweener.enabled = false;
        }
    }
    /// <summary>
    /// Shows the panel and fades its alpha from 0 to 1.
    /// </summary>
    private void msg_fadein(){
        this.message_panel.SetActive(true);
        this.message_panel_tweener.from = 0f;
        this.message_panel_tweener.to = 1f;
        this.message_panel_tweener.enabled = true;
        EventDelegate.Set(this.message_panel_tweener.onFinished, this.msg_fadein_callback);

        TweenAlpha.Begin(this.message_panel, K_MSG_FADE_SPEED, 1f);
    }
    /// <summary>
    /// Ends a fade-out: the message state returns to none, a shown NPC window fades out too (which
    /// can start a pending battle), animations come back and the touch-only wait ends.
    /// </summary>
    private void msg_fadeout_callback(){
        if ( this.message_panel_tweener.enabled){
            EventDelegate.Remove(this.message_panel_tweener.onFinished, this.msg_fadeout_callback);
            this.message_panel_tweener.enabled = false;
        }
        // With none set, the next show_msg fades the panel in again.
        this.cur_msg_stat = MsgStat.none;
        // The NPC window closes together with its message.
        if ( this.npc_shown ){
            this.npc_fadeout();
            this.fadein_on_animation();
        }
        this.wait_msg_simple_touch = false;
    }
    /// <summary>
    /// Fades the panel alpha from 1 to 0; msg_fadeout_callback runs at the end.
    /// </summary>
    private void msg_fadeout(){
        this.message_panel_tweener.from = 1f;
        this.message_panel_tweener.to = 0f;
        this.message_panel_tweener.enabled = true;
        EventDelegate.Set(this.message_panel_tweener.onFinished, this.msg_fadeout_callback);

        TweenAlpha.Begin(this.message_panel, K_MSG_FADE_SPEED, 0f);
    }


    /// <summary>
    /// Ends an NPC window fade-in and marks the window as shown.
    /// </summary>
    private void npc_fadein_callback(){
        if ( this.npc_tweener.enabled){
            EventDelegate.Remove(this.npc_tweener.onFinished, this.npc_fadein_callback);
            this.npc_tweener.enabled = false;
        }
        this.npc_shown = true;
    }
    /// <summary>
    /// npc_shown is set at once, before the fade ends, so movement stops while the window appears.
    /// </summary>
    private void npc_fadein(){
        this.npc_shown = true;
        this.NPC_Win.SetActive(true);

        this.npc_tweener.from = 0f;
        this.npc_tweener.to = 1f;
        this.npc_tweener.enabled = true;
        EventDelegate.Set(this.npc_tweener.onFinished, this.npc_fadein_callback);

        TweenAlpha.Begin(this.NPC_Win, K_MSG_FADE_SPEED, 1f);
    }
    /// <summary>
    /// Ends the NPC window fade-out: the window counts as closed, and a battle queued by get_item
    /// starts now.
    /// </summary>
    private void npc_fadeout_callback(){
        if ( this.npc_tweener.enabled){
            EventDelegate.Remove(this.npc_tweener.onFinished, this.npc_fadeout_callback);
            this.npc_tweener.enabled = false;
        }
        this.npc_shown = false;
        // A monster with a message before its battle gets its battle here.
        if ( this.start_battle_when_npc_fadeout ){
            this.setup_and_start_battle(
                this.teki_number_for_battle,
                false,
                this.oix_for_battle
            );
            this.start_battle_when_npc_fadeout = false;
        }
    }
    /// <summary>
    /// Fades the NPC window from 1 to 0.
    /// </summary>
    private void npc_fadeout(){
        this.npc_tweener.from = 1f;
        this.npc_tweener.to = 0f;
        this.npc_tweener.enabled = true;
        EventDelegate.Set(this.npc_tweener.onFinished, this.npc_fadeout_callback);

        TweenAlpha.Begin(this.NPC_Win, K_MSG_FADE_SPEED, 0f);
    }


    /// <summary>
    /// Shows a message in the given mode and returns false for an empty text. A running panel fade
    /// is finished at once, and a seven-character portrait tag such as "npc_012" in the text is
    /// taken out and sets the portrait. The dialog modes open the NPC window, and the panel fades
    /// in only if no message was up.
    /// </summary>
    private bool show_msg(string msg, MsgStat mtype = MsgStat.auto_hide){
        // An empty message leaves the current display as it is.
        if (msg.Equals(string.Empty) ){
            return false;
        }
        // Jumps a running fade to its end and runs its callback, so this message starts from a
        // settled state.
        if ( this.message_panel_tweener.enabled ){
            this.message_panel_tweener.value = this.message_panel_tweener.to;
            if (this.message_panel_tweener.value == 0f){
                this.msg_fadeout_callback();
            }else{
                this.msg_fadein_callback();
            }
        }
        // Used for the 0.25 s tap delay in npc_touched.
        this.time_to_show_msg = Time.time;

        // A tag is found by its "pc_" part and starts one character earlier, e.g. "xpc_005Hello"
        // has "pc_" at 1, so "xpc_005" gives portrait 5 of type xpc and the text becomes "Hello".
        int ix_of_npc_head = msg.IndexOf("pc_");
        if ( ix_of_npc_head >= 0){
            // The tag is always taken as seven characters: a three-character prefix, "_" and three
            // digits.
            string npc_string = msg.Substring(ix_of_npc_head - 1, 7);
            this.cur_npc_number = int.Parse(npc_string.Substring(4,3));
            msg = msg.Remove(ix_of_npc_head - 1, 7);
            if ( npc_string.IndexOf("npc_") >= 0 ){
                this.cur_npc_pic_type = NPC_PIC_TYPE.npc;
            }else if ( npc_string.IndexOf("mpc_") >= 0 ){
                this.cur_npc_pic_type = NPC_PIC_TYPE.monster;
            }else if ( npc_string.IndexOf("xpc_") >= 0 ){
                this.cur_npc_pic_type = NPC_PIC_TYPE.xpc;
            }
        }
        // The text is set after any tag has been removed.
        this.message_label.text = msg;

        // The triangle shows for modes that close or go on with a tap.
        this.message_continue_triangle.SetActive(
            mtype == MsgStat.touch_next
            || mtype == MsgStat.touch_hide
            || mtype == MsgStat.only_msg_wait_touch
        );
        // Yes and No buttons show for yesno and confirm_exit.
        this.message_yes_btn.SetActive(mtype == MsgStat.yesno || mtype == MsgStat.confirm_exit);
        this.message_no_btn.SetActive(mtype == MsgStat.yesno || mtype == MsgStat.confirm_exit);
        // The cover blocks other buttons while the finish question or a touch-only message is up.
        this.m_bg_cover_for_buttons.SetActive(
            mtype == MsgStat.confirm_exit
            || mtype == MsgStat.only_msg_wait_touch
        );

        // Only only_msg_wait_touch blocks movement without an NPC window.
        this.wait_msg_simple_touch = (mtype == MsgStat.only_msg_wait_touch);
        // Only the dialog modes show a portrait; the others use the panel alone.
        switch ( mtype ){
            case MsgStat.none:
            case MsgStat.auto_hide:
            case MsgStat.confirm_exit:
            case MsgStat.only_msg_wait_touch:
                break;
            case MsgStat.touch_hide:
            case MsgStat.touch_next:
            case MsgStat.yesno:
                if (this.cur_npc_pic_type == NPC_PIC_TYPE.monster){
                    this.NPC_Mon_Pic.GetComponent<UISprite>().spriteName = "icon_monster_" + cur_npc_number.ToString("000");

                    this.NPC_Mon_Pic.SetActive(true);
                    this.NPC_Pic.SetActive(false);
                }else if (this.cur_npc_pic_type == NPC_PIC_TYPE.xpc){
                    this.NPC_Pic.GetComponent<UISprite>().spriteName = "xpc_" + cur_npc_number.ToString("D3");
                    this.NPC_Mon_Pic.SetActive(false);
                    this.NPC_Pic.SetActive(true);
                }else{
                    this.NPC_Pic.GetComponent<UISprite>().spriteName = "npc_" + cur_npc_number.ToString("D3");
                
                    this.NPC_Mon_Pic.SetActive(false);
                    this.NPC_Pic.SetActive(true);
                }
                // The NPC window fades in for every dialog message, including each step of a
                // chain.
                this.npc_fadein();

                this.fadeout_on_animation(this.anim_main);
                break;
        }

        // A message replacing another keeps the panel up instead of fading it in again.
        if ( this.cur_msg_stat == MsgStat.none ){
            this.msg_fadein();
        }
        // Stored after the check above, which needs the previous state.
        this.cur_msg_stat = mtype;
        switch (this.cur_msg_stat){
            case MsgStat.none:
                break;
            case MsgStat.auto_hide:
                // auto_hide messages close after K_MSG_AUTO_HIDE_SPEED seconds; the other modes
                // wait for the player.
                this.now_waiting_for_msg_hide_by_time = true;
                this.time_to_hide_msg = Time.time + K_MSG_AUTO_HIDE_SPEED;
                break;
            case MsgStat.only_msg_wait_touch:
            case MsgStat.touch_hide:
            case MsgStat.touch_next:
            case MsgStat.yesno:
            case MsgStat.confirm_exit:
                this.now_waiting_for_msg_hide_by_time = false;
                break;
        }


        return true;
    }
    /// <summary>
    /// Fades the current message out.
    /// </summary>
    private void hide_msg(){
        this.msg_fadeout();
    }
    /// <summary>
    /// Finds the message record to show for msg_id: the first message with that id, and in it the
    /// first record whose trigger holds, trying further messages with the same id if none does.
    /// Stores both indices and returns whether one was found.
    /// </summary>
    private bool find_msg(int msg_id){
        for(int msg_ix=0; msg_ix < ma2Global.nsd_map.msgs.Count; msg_ix++){
            if (ma2Global.nsd_map.msgs[msg_ix].msg_id == msg_id){
                for(int msg_rec_ix=0; msg_rec_ix < ma2Global.nsd_map.msgs[msg_ix].msg_rec.Count; msg_rec_ix++){
                    if (this.check_trigger(
                            ma2Global.nsd_map.msgs[msg_ix].msg_rec[msg_rec_ix].trigger,
                            ma2Global.nsd_map.msgs[msg_ix].msg_rec[msg_rec_ix].tri_tg
                    )){
                        this.cur_msg_ix = msg_ix;
                        this.cur_msg_rec_ix = msg_rec_ix;
                        return true;
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Opens a dialog for msg_id with a portrait. The record's chains choose the mode: no chain
    /// closes on tap, both chains give Yes/No, one chain goes on with a tap. The record's flag is
    /// set, and ids 98 and 99 also reset spow to the map's value.
    /// </summary>
    private bool show_npc(NPC_PIC_TYPE pic_type, int npc_number, int msg_id){
        bool r=false;
        // Portrait numbers below 1 become 1.
        if ( npc_number <= 0){
            npc_number = 1;
        }

        // Without a matching record nothing is shown.
        if ( !this.find_msg(msg_id)){
            r = false;
        }else{
            ma2Global.sound_se_window();
            cur_npc_number = npc_number;
            this.cur_npc_pic_type = pic_type;
            MsgStat msgkind;
            // chain_l and chain_r are the message ids to go on with; 0 means none.
            if( 
                ma2Global.nsd_map.msgs[this.cur_msg_ix].msg_rec[this.cur_msg_rec_ix].chain_l == 0
                && ma2Global.nsd_map.msgs[this.cur_msg_ix].msg_rec[this.cur_msg_rec_ix].chain_r == 0
            ){
                msgkind = MsgStat.touch_hide;
            }else if (
                ma2Global.nsd_map.msgs[this.cur_msg_ix].msg_rec[this.cur_msg_rec_ix].chain_l != 0
                && ma2Global.nsd_map.msgs[this.cur_msg_ix].msg_rec[this.cur_msg_rec_ix].chain_r != 0
            ){
                msgkind = MsgStat.yesno;
            }else{
                msgkind = MsgStat.touch_next;
            }
            r = this.show_msg(
                ma2Global.nsd_map.msgs[this.cur_msg_ix].msg_rec[this.cur_msg_rec_ix].msg,
                    msgkind
            );
            // Showing the record sets its flag, which may make objects appear or vanish.
            this.set_flag(
                ma2Global.nsd_map.msgs[this.cur_msg_ix].msg_rec[this.cur_msg_rec_ix].flag
            );
            // These two message ids also restore spow to the map's starting value.
            if (msg_id == 98 || msg_id == 99){
                ma2Global.pref.spow = ma2Global.nsd_map.s_pow;
            }
        }
        // If nothing could be shown, an open message is closed so the player is not left in a
        // dialog.
        if ( !r && this.cur_msg_stat != MsgStat.none){
            this.msg_fadeout();
        }
        return r;
    }

    /// <summary>
    /// Handles a tap during a message: taps within 0.25 s of the message appearing are ignored.
    /// Touch-only and touch_hide messages close; touch_next follows its chain; yesno and auto_hide
    /// ignore taps.
    /// </summary>
    private void npc_touched(){
        // Stops the tap that opened a message from closing it at once.
        if ( Time.time <= this.time_to_show_msg + 0.25f){
            return;
        }
        switch (this.cur_msg_stat){
            case MsgStat.none:
                break;
            case MsgStat.auto_hide:
                break;
            case MsgStat.only_msg_wait_touch:
                this.msg_fadeout();
                if ( this.back_sequence_started ){
                    StartCoroutine(back_to_castle());
                }
                break;
            case MsgStat.touch_hide:
                this.msg_fadeout();
                break;
            // A record with one chain follows whichever side is set, chain_l first.
            case MsgStat.touch_next:
                // If the chained message cannot be shown, show_npc closes the dialog.
                if ( ma2Global.nsd_map.msgs[this.cur_msg_ix].msg_rec[this.cur_msg_rec_ix].chain_l != 0){
                    this.show_npc(
                        this.cur_npc_pic_type,
                        this.cur_npc_number,
                        ma2Global.nsd_map.msgs[this.cur_msg_ix].msg_rec[this.cur_msg_rec_ix].chain_l
                        );
                }else if ( ma2Global.nsd_map.msgs[this.cur_msg_ix].msg_rec[this.cur_msg_rec_ix].chain_r != 0){
                    this.show_npc(
                        this.cur_npc_pic_type,
                        this.cur_npc_number,
                        ma2Global.nsd_map.msgs[this.cur_msg_ix].msg_rec[this.cur_msg_rec_ix].chain_r
                    );
                }
                break;
            // Yes/No dialogs wait for the buttons.
            case MsgStat.yesno:
                break;
        }
    }
    /// <summary>
    /// Yes button. For the finish question it closes the question and shows the result panel, whose
    /// close starts the return; in a dialog it follows chain_r.
    /// </summary>
    public void yes_btn(){
        ma2Global.sound_se_click();
        switch (this.cur_msg_stat){
            case MsgStat.confirm_exit:
                this.m_bg_cover_for_buttons.SetActive(false);
                this.msg_fadeout();
                this.m_spr_work_finished.SetActive(false);
                // Read by close_got_items to start back_to_castle.
                this.m_player_wants_back_to_castle = true;

                // The result panel lists what this dungeon visit gathered.
                this.show_got_items();
                break;
            default:
                this.show_npc(
                    this.cur_npc_pic_type,
                    this.cur_npc_number,
                    ma2Global.nsd_map.msgs[this.cur_msg_ix].msg_rec[this.cur_msg_rec_ix].chain_r
                );

                break;
        }
    }
    /// <summary>
    /// No button. For the finish question it declines and resumes play; in a dialog it follows
    /// chain_l.
    /// </summary>
    public void no_btn(){
        ma2Global.sound_se_click();
        switch (this.cur_msg_stat){
            case MsgStat.confirm_exit:
                this.m_bg_cover_for_buttons.SetActive(false);
                this.msg_fadeout();
                this.m_spr_work_finished.SetActive(false);
                this.fadeout_on_animation(this.anim_main);
                // Stops finish_dngn from starting again while the end flag stays set.
                this.m_player_wants_no_back_to_castle = true;

                // Releases the walking loop.
                this.m_now_finish_sequence = false;
                break;
            default:
                this.show_npc(
                    this.cur_npc_pic_type,
                    this.cur_npc_number,
                    ma2Global.nsd_map.msgs[this.cur_msg_ix].msg_rec[this.cur_msg_rec_ix].chain_l
                );
                break;
        }
    }

    /// <summary>
    /// Adds count of an item to the saved items, marks it found and adds it to this dungeon's
    /// tally. With a get-item mission, returns whether the item counts: target 48 takes items
    /// 1..10, 47 takes 11..20, any other target only itself. E.g. target 47 and two of item 13 add
    /// 2 to the mission counter.
    /// </summary>
    private bool get_item_and_check_flags(int itemnumber, int count){
        bool ret=false;

        // Item 0 is the coin total shown in the header.
        ma2Global.pref.items[itemnumber] += count;
        ma2Global.pref.item_found[itemnumber] = true;
        ma2Global.items_found_in_this_dngn[itemnumber] += count;

        // Without a get-item mission nothing counts and the method returns false.
        if ( ma2Global.nsd_map.special_flag_for_get_item_counter > 0 ){
            switch ( ma2Global.nsd_map.special_flag_for_get_item_target_item_number){
            // Two target numbers stand for ranges of items instead of a single item.
            case 48: // 両 1-10
                ret = ( itemnumber >= 1 && itemnumber <= 10 );
                break;
            case 47: // houseki1-5 11-20
                ret = ( itemnumber >= 11 && itemnumber <= 20 );
                break;
            default:
                ret = ( itemnumber == ma2Global.nsd_map.special_flag_for_get_item_target_item_number);
                break;
            }
            // Once the counter reaches the goal the mission flag is set; set_flag ignores later
            // calls for a flag already set.
            if ( ret){
                ma2Global.pref.special_flag_for_get_item_counter += count;
                if ( ma2Global.pref.special_flag_for_get_item_counter >= ma2Global.nsd_map.special_flag_for_get_item_counter){
                    set_flag(ma2Global.nsd_map.special_flag_for_get_item_flag);
                }
            }
            // Refreshes the progress label for every item picked up during a get-item mission.
            show_mission_text();
        }

        return ret;
    }
    /// <summary>
    /// Plays the item-get animation, shows the message for an item by its name and gives it through
    /// get_item_and_check_flags. Returns whether it counted toward a mission. Keys only raise the
    /// key counts and return false, and a monster name only shows the defeat message.
    /// </summary>
    private bool show_item_get_message(string item_name, int item_value){
        bool ret=false;
        this.set_neko_anim("itemget");
        // Coins are item 0 and item_value is the amount.
        if ( item_name.Equals(itemname_coin)){
            this.show_msg(item_value.ToString() + "両手に入れた！", MsgStat.auto_hide);
            ret = get_item_and_check_flags(0, item_value);
        }else if ( item_name.Equals(itemname_hand)){
            this.show_msg("回復を" + item_value.ToString() + "個手に入れた！", MsgStat.auto_hide);
            ret = get_item_and_check_flags((int)ma2Global.VirtualItemType.heal, item_value);
        }else if ( item_name.Equals(itemname_key_blue)){
            // Keys are not items; they go straight to the key counters used by can_gate_open.
            this.show_msg("銀の鍵を手に入れた！", MsgStat.auto_hide);
            ma2Global.pref.n_blue_key += item_value;
        }else if ( item_name.Equals(itemname_key_gold)){
            this.show_msg("金の鍵を手に入れた！", MsgStat.auto_hide);
            ma2Global.pref.n_gold_key += item_value;
        }else if ( item_name.Equals(itemname_material_1)){
            this.show_msg("エドヒノキを" + item_value.ToString() + "個手に入れた！", MsgStat.auto_hide);
            ret = get_item_and_check_flags(11, item_value);
        }else if ( item_name.Equals(itemname_material_2)){
            this.show_msg("カリカリ石を" + item_value.ToString() + "個手に入れた！", MsgStat.auto_hide);
            ret = get_item_and_check_flags(12, item_value);
        }else if ( item_name.Equals(itemname_material_3)){
            this.show_msg("マンチカ銅を" + item_value.ToString() + "個手に入れた！", MsgStat.auto_hide);
            ret = get_item_and_check_flags(13, item_value);
        }else if ( item_name.Equals(itemname_material_4)){
            this.show_msg("ベンガル鉄を" + item_value.ToString() + "個手に入れた！", MsgStat.auto_hide);
            ret = get_item_and_check_flags(14, item_value);
        }else if ( item_name.Equals(itemname_material_5)){
            this.show_msg("アビシニア鋼を" + item_value.ToString() + "個手に入れた！", MsgStat.auto_hide);
            ret = get_item_and_check_flags(15, item_value);
        }else if ( item_name.Equals(itemname_material_6)){
            this.show_msg("ヒマラヤ金を" + item_value.ToString() + "個手に入れた！", MsgStat.auto_hide);
            ret = get_item_and_check_flags(16, item_value);
        }else if ( item_name.Equals(itemname_material_7)){
            this.show_msg("ニャーハルコンを" + item_value.ToString() + "個手に入れた！", MsgStat.auto_hide);
            ret = get_item_and_check_flags(17, item_value);
        }else if ( item_name.Equals(itemname_material_8)){
            this.show_msg(ma2Text.get_item_name(18) + "を" + item_value.ToString() + "個手に入れた！", MsgStat.auto_hide);
            ret = get_item_and_check_flags(18, item_value);
        }else if ( item_name.Equals(itemname_material_9)){
            this.show_msg(ma2Text.get_item_name(19) + "を" + item_value.ToString() + "個手に入れた！", MsgStat.auto_hide);
            ret = get_item_and_check_flags(19, item_value);
        }else if ( item_name.Equals(monster_name)){
            // Monsters give nothing here; item_value is their teki number.
            this.show_msg(get_monster_name_from_monster_number(item_value) + "を倒した！", MsgStat.auto_hide);
        }
        return ret;
    }

    /// <summary>
    /// Finds the monster table index for a teki number by linear search.
    /// </summary>
    private int get_monster_ix_from_monster_number(int teki_number){
        for(int ix=0; ix<ma2Global.mc_monsters.inner.Length; ix++){
            if ( ma2Global.mc_monsters.inner[ix].teki_number == teki_number){
                return ix;
            }
        }
        // An unknown teki number falls back to the first monster.
        return 0;
    }
    /// <summary>
    /// Looks up the monster's name through the index search, so an unknown number gives the first
    /// monster's name.
    /// </summary>
    private string get_monster_name_from_monster_number(int teki_number){
        return ma2Global.mc_monsters.inner[get_monster_ix_from_monster_number(teki_number)].teki_name;
    }
    private int get_pic_number_from_monster_number(int teki_number){
        return ma2Global.mc_monsters.inner[get_monster_ix_from_monster_number(teki_number)].pic_num;
    }
    private string get_monster_sprite_name(int teki_number){
        return "icon_monster_" + get_pic_number_from_monster_number(teki_number).ToString("D3");
    }
    /// <summary>
    /// Starts a battle: finds the monster (falling back to the first entry), saves room, cell,
    /// facing, finish answer, map item index and chest into ma2Global for map_init and
    /// after_process_of_final_battle, clears the rewards, saves pref and loads the battle scene.
    /// </summary>
    private void setup_and_start_battle(int teki_number, bool this_battle_is_wm, int oix){
        this.wait_for_execute_battle = true;
        // Defaults to the first monster when teki_number is not found below.
        ma2Global.g_cur_monster_ix = 0;
        ma2Global.g_cur_monster_number = ma2Global.mc_monsters.inner[ma2Global.g_cur_monster_ix].teki_number;
        for(int ix=0; ix<ma2Global.mc_monsters.inner.Length; ix++){
            if ( ma2Global.mc_monsters.inner[ix].teki_number == teki_number){
                ma2Global.g_cur_monster_ix = ix;
                ma2Global.g_cur_monster_number = teki_number;
                break;
            }
        }
        // Only monsters met on the map are marked as seen.
        if (!this_battle_is_wm){
            ma2Global.pref.mon_shown[ma2Global.g_cur_monster_number] = true;
        }
        ma2Global.this_battle_is_wm = this_battle_is_wm;
        ma2Global.final_battle_result_is_win = false;
        // Read back by map_init when the map scene loads again.
        ma2Global.cur_dngn_ix_b4battle = this.cur_dngn_ix;
        ma2Global.dngn_x_b4battle = this.dngn_x;
        ma2Global.dngn_y_b4battle = this.dngn_y;
        ma2Global.player_loc_x_b4battle = this.neko_x;
        ma2Global.player_loc_y_b4battle = this.neko_y;
        ma2Global.player_face_b4battle = this.neko_face;
        ma2Global.m_player_wants_no_back_to_castle = this.m_player_wants_no_back_to_castle;
        ma2Global.final_monster_oix = oix;

        // Lets setup_grounds restore the same chest after the battle.
        ma2Global.random_tre_box_exist = this.random_tre_box_exist;
        ma2Global.random_tre_box_x = this.random_tre_box_x;
        ma2Global.random_tre_box_y = this.random_tre_box_y;
        ma2Global.battle_got_coin = 0;
        ma2Global.battle_got_force_count = 0;
        ma2Global.battle_got_hand_count = 0;
        // Progress is saved before the scene changes.
        ma2Global.save_pref();
        StartCoroutine(goto_battle());
    }
    /// <summary>
    /// Enables the heal button only with a heal item in stock and yaruki below its maximum; the
    /// button is touched only when the state changes.
    /// </summary>
    private void setup_recover_button(){
        bool active_f = ma2Global.pref.items[(int)ma2Global.VirtualItemType.heal] > 0
            && ma2Global.neko_rec.bp.yaruki < ma2Global.neko_rec.bp.max_yaruki;
        // Compared first so isEnabled is not reassigned every frame.
        if (m_btn_recover.GetComponent<UIButton>().isEnabled != active_f)
        {
            m_btn_recover.GetComponent<UIButton>().isEnabled = active_f;
        }
    }
    /// <summary>
    /// Heal button: plays the heal animation for the current facing and uses a heal item through
    /// ma2Utils.
    /// </summary>
    public void tap_recover_button(){
        ma2Global.sound_se_click();
        if ( neko_face == FACE_W ){
            this.set_neko_anim("W_heal");
        }else if ( neko_face == FACE_E ){
            this.set_neko_anim("E_heal");
        }else if ( neko_face == FACE_S ){
            this.set_neko_anim("S_heal");
        }else if ( neko_face == FACE_N ){
            this.set_neko_anim("N_heal");
        }
        // The heal itself happens in ma2Utils.do_recover_hand.
        ma2Utils.do_recover_hand();
    }
    /// <summary>
    /// Status button: only sets a request, so the window opens between walking steps in
    /// check_walking_on_update.
    /// </summary>
    public void status_show(){
        ma2Global.sound_se_click();
        this.m_open_status_request = true;
    }
    /// <summary>
    /// Opens the status window, which blocks touches, flicks and walking while active.
    /// </summary>
    private void status_open(){
        this.m_status_cover.SetActive(true);
        ma2Utils.setup_status_window(this.m_status_cover);
        this.fadeout_on_animation(this.anim_main);
    }
    /// <summary>
    /// Closes the status window and shows animations again.
    /// </summary>
    public void status_b_close(){
        this.m_status_cover.SetActive(false);
        this.fadein_on_animation();

    }

    /// <summary>
    /// Sets a flag once. A positive number proceeds only when that flag is not yet set. A negative
    /// number proceeds only when the flag with the opposite number is set, and is passed to
    /// pref.set_flag as is, e.g. -12 goes through only while flag 12 is on. Zero does nothing. A
    /// change requests a showhide pass.
    /// </summary>
    private void set_flag(int flag_number){
        if ( flag_number > 0){
            if (ma2Global.pref.get_flag(flag_number)){
                return;
            }
        }else{
            if (!ma2Global.pref.get_flag(-flag_number)){
                return;
            }
        }
        // 0 reaches this point when flag 0 is set and is then ignored.
        if ( flag_number == 0 ){
            return;
        }
        ma2Global.pref.set_flag(flag_number);
        this.print_debug_text("flag#" + flag_number.ToString("0") + " on");

        // Objects tied to this flag are revealed or hidden one at a time over the next frames.
        this.m_dynamic_object_appearance_request = true;
    }
    /// <summary>
    /// Marks a map item as broken in pref once; a second call does nothing. A change requests a
    /// showhide pass.
    /// </summary>
    private void break_item(int item_id){
        if (ma2Global.pref.is_item_broken(item_id) ){
            return;
        }
        ma2Global.pref.break_item(item_id);
        this.print_debug_text("item#" + item_id.ToString("0") + " broken.");

        this.m_dynamic_object_appearance_request = true;
    }
    /// <summary>
    /// An item counts as visible when its sprite slot is active or its animated object is active.
    /// </summary>
    private bool get_active_flag_of_item(GameObject[] tg, int item_ix, GameObject[] animation_objects){
        if ( tg[K_ITEM_0 + item_ix] == null ){
            return false;
        }
        if ( tg[K_ITEM_0 + item_ix].activeSelf ){
            return true;
        }
        if ( animation_objects[item_ix] == null ){
            return false;
        }
        if ( animation_objects[item_ix].activeSelf ){
            return true;
        }
        return false;
    }
    /// <summary>
    /// Re-runs setup_item_sprite for the room's items and stops at the first one whose visibility
    /// changed, playing smoke and sound when it appears. One change per call, and calls keep coming
    /// while changes are found, so objects appear one after another. Returns true while changes are
    /// still being made or smoke is playing.
    /// </summary>
    private bool check_object_triggers_and_dynamic_showhide(){
        // Waits for the current smoke to finish before the next change, so each appearance gets
        // its own smoke.
        if ( this.smoke_particle.isPlaying ){
            return true;
        }
        int ix=0;
        int changed_count = 0;
        for (ix = 0; ix < ma2Global.nsd_map.dngn[cur_dngn_ix].n_items; ix++){
            bool bef_f = false;
            bool aft_f = false;
            bef_f = get_active_flag_of_item(main_blocks, ix, this.anim_main);
            // active_now true so animated objects appear at once.
            setup_item_sprite(main_blocks, ix, this.anim_main, true);
            aft_f = get_active_flag_of_item(main_blocks, ix, this.anim_main);

            if ( aft_f != bef_f ){
                changed_count++;
                if ( aft_f ){
                    if (!ma2Global.pref.se_is_off){
                        this.m_se_player.PlayOneShot(this.m_se_treasure);
                    }
                    this.print_debug_text("item#" + ix.ToString() + " shown. smoke!");
                    show_smoke(main_blocks[K_ITEM_0 + ix]);
                }else{
                    this.print_debug_text("item#" + ix.ToString() + " hidden.");
                }
                // Only one change per call; the request flag stays set so the next frame goes on.
                break;
            }
        }
        if ( changed_count > 0){
            this.check_and_setup_arrows(main_blocks);
        }
        // The request ends once a full pass finds no change.
        this.m_dynamic_object_appearance_request = (changed_count > 0);
        return (changed_count > 0);
    }
    /// <summary>
    /// Shifts the debug lines up one, appends str and shows all five lines, newest last.
    /// </summary>
    private void print_debug_text(string str){
        string debug_msg = string.Empty;
        for (int ix = 1; ix < MapController.n_debug_texts; ix++){
            debug_texts[ix - 1] = debug_texts[ix];
            debug_msg = debug_msg + debug_texts[ix] + "\n";
        }
        debug_texts[MapController.n_debug_texts - 1] = str;
        this.m_debug_text.text = debug_msg + str;
    }

    /// <summary>
    /// Closes the result panel and, after a Yes to the finish question, marks the work as done and
    /// returns to the castle.
    /// </summary>
    public void close_got_items(){
        this.m_got_item_list_cover.SetActive(false);
        this.fadein_on_animation();
        if (this.m_player_wants_back_to_castle){
            ma2Global.back_from_dngn_and_work_fine = true;
            StartCoroutine(back_to_castle());
        }
    }
   
    
    /// <summary>
    /// Shows the result panel: coins and experience gained in this dungeon, then up to three rows
    /// for items 1..20 with a count above 0, in item order.
    /// </summary>
    public void show_got_items(){
        ma2Global.sound_se_click();
        this.fadeout_on_animation(this.anim_main);
        this.m_got_item_list_cover.SetActive(true);

        UILabel txt;
        txt = this.m_got_item_list_cover.transform.Find("tx_coin").gameObject.GetComponent<UILabel>();
        txt.text = ma2Global.items_found_in_this_dngn[0].ToString();

        txt = this.m_got_item_list_cover.transform.Find("tx_exp").gameObject.GetComponent<UILabel>();
        txt.text = ma2Global.neko_exp_in_this_dngn.ToString();

        this.m_got_item_list_cover.transform.Find("base_1").gameObject.SetActive(false);
        this.m_got_item_list_cover.transform.Find("base_2").gameObject.SetActive(false);
        this.m_got_item_list_cover.transform.Find("base_3").gameObject.SetActive(false);
        int cnt = 0;
        // Items beyond the first three found are not listed.
        for(int ix = 1; ix <= 20; ix++){
            if (ma2Global.items_found_in_this_dngn[ix] > 0){
                GameObject obj = this.m_got_item_list_cover.transform.Find("base_" + (cnt+1).ToString("0")).gameObject;
                UISprite sp = obj.transform.Find("icon").gameObject.GetComponent<UISprite>();
                // The icon number is the item number plus one, e.g. item 11 uses "icon_item_012".
                sp.spriteName = "icon_item_" + (ix + 1).ToString("000");
                UILabel lbl = obj.transform.Find("tx_name").gameObject.GetComponent<UILabel>();
                lbl.text = ma2Text.get_item_name(ix);
                UILabel cntlbl = obj.transform.Find("tx_count").gameObject.GetComponent<UILabel>();
                cntlbl.text = ma2Global.items_found_in_this_dngn[ix].ToString();
                
                obj.SetActive(true);
                cnt++;
                // Only three rows exist on the panel, named base_1 to base_3.
                if ( cnt >= 3 ){
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Debug button that sets the tema's end flag, which starts the finish sequence unless the
    /// player already declined it.
    /// </summary>
    public void finish_job_now_for_debug(){
        ma2Global.sound_se_click();
        if ( !this.m_player_wants_no_back_to_castle){
            set_flag(ma2Global.nsd_tema.tema[ma2Global.nsd_map.minor_num].end_flag);
        }
    }
    /// <summary>
    /// Debug button that adds 10 spow.
    /// </summary>
    public void spow_plus10_for_debug(){
        ma2Global.sound_se_click();
        ma2Global.pref.spow += 10;
    }
}
