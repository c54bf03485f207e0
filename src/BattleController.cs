/*
 * Runs one turn-based battle between the player's cat and a monster. Start builds the monster from
 * table data, resets the UI and the shared ma2Global state, and starts the fade-in. The fight is a
 * state machine: game_step enters a BattleStep by doing its animation, message or calculation and
 * records it in cur_step, and game_next_step picks the next step from cur_step. Steps advance when
 * the message panel finishes a fade, when Update sees an animator return to idle, from the hit
 * handlers, from coroutines and from button handlers. The battle ends by setting
 * final_battle_result_is_win and loading a scene after a fade-out, and a reward movie can reload
 * the battle for a retry.
 */
using UnityEngine;

using UnityEngine.SceneManagement;
using System.Collections;

//========================================================================
public class BattleController : MonoBehaviour {
//========================================================================
//◇変数エリア
//========================================================================
private AdfurikunMovieRewardUtility m_adfuri;
/// <summary>
/// Status last reported to MovieRewardCallback, set to NOT_INIT by init_adfurikun; only FINISH and
/// FINISH_ERROR lead to any action.
/// </summary>
private AdfurikunMovieRewardUtility.ADF_MovieStatus m_adfuri_state;
private CameraFade CameraFadeScript;
/// <summary>
/// The step most recently entered through game_step. game_next_step switches on it to choose the
/// successor, and the tap handlers compare it with neko_waiting or helper_choose to ignore input at
/// other times.
/// </summary>
private BattleStep cur_step;
/// <summary>
/// Index into ma2Global.mc_monsters.inner for the opponent, copied from g_cur_monster_ix in Start;
/// the monster's name, stats and rewards are all read through it.
/// </summary>
private int mon_ix;
/// <summary>
/// Number of monster turns taken so far. monster_turn reads it before incrementing, so the flee
/// chance n_turn × runaway / 100 is zero on the monster's first turn and grows on each turn after.
/// </summary>
private int n_turn;
/// <summary>
/// Player actions left before the monster acts. neko_attack_start sets it to 1 and
/// neko_attack_finished pre-decrements it. select_first_choice sets it to 0, so when the monster
/// moves first the decrement gives -1 and monster_turn runs at once.
/// </summary>
private int neko_attack_remain_counter;
private SpriteRenderer m_battle_area_sprite_renderer;
/// <summary>
/// Tracks the battle area tint so set_battle_field_to_white and set_battle_field_to_red write the
/// sprite colour only when it changes, not on every Update frame.
/// </summary>
private bool now_battle_field_is_white;
public GameObject m_bg_spr;
private SpriteRenderer m_bg_spr_renderer;
private GameObject m_mon_parent;
private GameObject m_monster_obj;
private Animator mon_animator;
private GameObject helper_parent;
private GameObject helper_obj;
private Animator helper_animator;
private GameObject m_neko_obj;
private Animator neko_animator;
/// <summary>
/// Full-path hashes of the idle states, computed in Start. Update and helper_attack compare
/// animator fullPathHash values against them to detect when an animation is back in idle, and that
/// is how animation-driven steps advance.
/// </summary>
private static int baselayer_idle_hash;
private static int baselayer_idle2_hash;
private static int baselayer_neko_idle2_hash;
private BattleCamera battle_camera_script;
public UILabel l_player_name;
public UILabel l_mon_name;
public UILabel l_neko_damage;
public UILabel l_mon_damage;
public GameObject b_run;
public GameObject b_heal;
public GameObject b_helper;
public GameObject heal_label_frame;
public GameObject helper_label_frame;
public GameObject heal_label;
public GameObject helper_label;
public GameObject g_touch_to_kill;
public GameObject message_panel;
public UILabel message_label;
/// <summary>
/// Alpha tween of the message panel. Start wires its onFinished to message_panel_tweener_finish, so
/// each finished fade of a non-still message moves the battle state machine forward.
/// </summary>
private TweenAlpha message_panel_tweener;
/// <summary>
/// True from the start of a fade-in until it finishes. If the tween finishes while this is true,
/// message_panel_tweener_finish starts the fade-out. If it finishes while this is false, the
/// fade-out is done and the next step runs.
/// </summary>
private bool message_panel_showing;
public GameObject message_panel_route;
public UILabel message_label_route;
public GameObject flash_obj;
private TweenAlpha flash_tweener;
public GameObject t_full_flash_white;
private TweenAlpha t_full_flash_white_tweener;
public GameObject t_full_flash_red;
private TweenAlpha t_full_flash_red_tweener;
public GameObject g_mon_damage_effect;
private TweenAlpha g_mon_damage_effect_tweener;
public GameObject g_kaisin_moji;
public GameObject g_kiseki_moji;
public GameObject g_neko_damage_effect;
private TweenAlpha g_neko_damage_effect_tweener;
public UISprite g_neko_hp;
public UISprite g_mon_hp;
public UILabel g_neko_hp_label;
public UILabel g_mon_hp_label;
public GameObject g_monster_name_obj;
public GameObject g_monster_hp_text_obj;
public GameObject g_monster_hp_bar_obj;
/// <summary>
/// While true, Update ramps the attack percentage label over 0.3 seconds from attack_start_time and
/// then fires the attack animation that ac_persentage selects.
/// </summary>
private bool attacking_time;
private double attack_start_time;
/// <summary>
/// Time.time when neko_waiting was entered; Update counts ten seconds down from it and attacks
/// automatically when the time runs out.
/// </summary>
private double waiting_for_attack_start_time;
public UILabel l_remain_sec;
public UISprite spr_spow;
public UILabel tx_spow;
public GameObject g_tekiremain_spr_obj;
public GameObject g_tekiremain_text_obj;
public UILabel g_tekiremain_text;
/// <summary>
/// Set when Update fires the cat's attack trigger and cleared once the cat leaves idle. Without
/// this gap, the idle check that follows would match the idle state still playing before the
/// transition starts and advance the step too early.
/// </summary>
private bool __waiting_for_hash_change;
/// <summary>
/// Damage of the current player or helper attack. It is worked out on entering neko_attacking or in
/// helper_attack, subtracted from the monster's yaruki in neko_hit, and shown in the
/// neko_attacking_p message.
/// </summary>
private int __damage_to_monster;
private string __damage_message_header;
private bool __damage_to_monster_is_kiseki;
private bool __damage_to_monster_is_kaisin;
/// <summary>
/// Damage of the monster's current attack, computed on entering mon_damage2neko and subtracted from
/// the cat's yaruki in monster_hit.
/// </summary>
private int __damage_to_neko;
/// <summary>
/// Set the first time monster_turn picks a special skill and reset only in Start. Once it is set,
/// monster_turn goes straight to a normal attack, so a monster uses at most one special skill per
/// battle and stops healing.
/// </summary>
private bool __teki_special_used;
public GameObject g_effect_shine;
public GameObject g_result_win;
public GameObject g_result_nakama;
public GameObject g_result_lose;
public GameObject g_result_nospow;
public GameObject g_result_levelup;
public GameObject g_result_start_kaido;
public GameObject g_result_start_boss;
public GameObject g_result_end_kaido;
public GameObject g_win_itemget;
public GameObject g_OK_button;
public GameObject g_AddRoom_button;
public GameObject g_AddRoom_cost_label;
public GameObject g_Syujsuu_base;
public GameObject g_Syojisuu_label;
public GameObject g_Akirameru_button;
public GameObject g_Retry_button;
public GameObject g_no_retry_button;
public GameObject g_helper_window;
public GameObject g_helper_h1;
public GameObject g_helper_h2;
public GameObject g_helper_h3;
public GameObject g_helper_h4;
public GameObject g_helper_h5;
public GameObject g_helper_attack_btn;
public GameObject g_helper_return_btn;
public GameObject g_helper_selected;
/// <summary>
/// Slot in ma2Global.pref.helpers of the helper whose icon was set up last; helper_attack,
/// helper_hit and the helper_attacking step all read this same slot.
/// </summary>
private int g_cur_selected_helper_ix;
private AudioSource m_se_player;
public AudioSource m_se_player_walk;
public AudioClip m_se_cat_threat;
public AudioClip m_se_katana;
public AudioClip m_se_miss;
public AudioClip m_se_jump;
public AudioClip m_se_kaisin;
public AudioClip m_se_hp_refull;
public AudioClip m_se_poison;
public AudioClip m_se_run_away;
public AudioClip m_se_win;
public AudioClip m_se_fail;
public AudioClip m_se_level_up;
public AudioClip m_se_friend;
public AudioClip m_se_ma2_down;
public AudioClip m_se_ma2_display;
public AudioClip m_se_ma2_damage;
public AudioClip m_se_boss;
public AudioClip m_se_kuchiire_clear;
/// <summary>
/// True from a camera fade-out until the matching fade-in has had time to finish; Update holds back
/// a pause request while it is set.
/// </summary>
private bool g_fadeout_now;
/// <summary>
/// Pause request set by b_pause and used up by Update, which applies it only when no fade is
/// running and the pause button is visible.
/// </summary>
private bool g_pause_was_pressed;
public GameObject m_pause_button;
public GameObject m_pause_panel;
/// <summary>
/// True while a still message (show_msg with is_still) is on the panel. Such a message stays up
/// after its fade-in instead of fading out and advancing the step.
/// </summary>
private bool g_still_msg_was_shown;
/// <summary>
/// Set by hide_msg while a still message is being faded away. message_panel_tweener_finish or the
/// next show_msg then clears the still-message flags without advancing the step.
/// </summary>
private bool g_still_msg_clear_request;

//========================================================================
//◇変数エリア static
//========================================================================
private static int ld_spow = 99999;

//========================================================================
void play_se(AudioClip which_se) {
//========================================================================
    if (!ma2Global.pref.se_is_off) {
        // PlayOneShot lets sound effects overlap on the one AudioSource. Nothing plays while the
        // sound-effect preference is off.
        m_se_player.PlayOneShot(which_se);
    }
}

//========================================================================
void hide_all_results_sprites() {
//========================================================================
    g_effect_shine     .SetActive(false);
    // Hides every result banner, shine effect and result button; Start calls it so that none of
    // them shows when a battle opens.
    g_result_win       .SetActive(false);
    g_result_levelup   .SetActive(false);
    g_result_nakama    .SetActive(false);
    g_result_lose      .SetActive(false);
    g_result_nospow     .SetActive(false);
    g_win_itemget         .SetActive(false);
    g_OK_button           .SetActive(false);
    g_AddRoom_button      .SetActive(false);
    g_AddRoom_cost_label  .SetActive(false);
    g_Syujsuu_base        .SetActive(false);
    g_Syojisuu_label      .SetActive(false);
    g_Akirameru_button    .SetActive(false);
    g_Retry_button        .SetActive(false);
    g_no_retry_button     .SetActive(false);
    g_result_start_kaido .SetActive(false);
    g_result_start_boss  .SetActive(false);
    g_result_end_kaido   .SetActive(false);
}

//========================================================================
void show_obj_tween_scale(GameObject go) {
//========================================================================
    go.SetActive(true);
    // Activates the object and restarts its scale tween from the beginning, so the pop-in plays
    // again each time the object is shown. Objects without a TweenScale just appear.
    TweenScale tw = go.GetComponent<TweenScale>();
    if (tw != null) {
        tw.enabled = true;
        tw.PlayForward();
        tw.ResetToBeginning();
    }
}

//========================================================================
void show_obj_tween_pos(GameObject go) {
//========================================================================
    go.SetActive(true);
    // Same as show_obj_tween_scale, but for a TweenPosition.
    TweenPosition tw = go.GetComponent<TweenPosition>();
    if (tw != null) {
        tw.enabled = true;
        tw.PlayForward();
        tw.ResetToBeginning();
    }
}

//========================================================================
void hide_bottom_buttons() {
//========================================================================
    b_run.SetActive(false);
    b_heal.SetActive(false);
    b_helper.SetActive(false);
    heal_label  .SetActive(false);
    helper_label.SetActive(false);
    heal_label_frame  .SetActive(false);
    helper_label_frame.SetActive(false);
}

//========================================================================
IEnumerator show_win() {
//========================================================================
    hide_bottom_buttons();
    // Timed win sequence: the monster falls, the down and win sounds play, the shine and banner
    // appear, then the cat strikes its win pose. The coroutine never advances the step itself. Its
    // final message fades in and out, and message_panel_tweener_finish then moves neko_win on to
    // neko_win_i.
    yield return new WaitForSeconds(0.2f);
    mon_animator.SetTrigger("lose");
    yield return new WaitForSeconds(0.6f);
    play_se(m_se_ma2_down);
    yield return new WaitForSeconds(0.6f);
    play_se(m_se_win);
    show_obj_tween_scale(g_effect_shine);
    show_obj_tween_scale(g_result_win);
    yield return new WaitForSeconds(0.3f);
    neko_animator.SetTrigger("win");
    show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name + "を倒した");
}

//========================================================================
void show_itemget() {
//========================================================================
    GameObject icon; GameObject label;
    // Fills up to four reward slots under g_win_itemget, each found by child name. Slot 1 holds
    // coins and is always shown, slots 2 and 3 are chance drops, and slot 4 is always hidden.
    icon  = g_win_itemget.transform.FindChild("icon_item_1").gameObject;
    label = g_win_itemget.transform.FindChild("item_label_1").gameObject;

    // The coin reward is always recorded for this battle, but only kaido battles add it to the
    // saved coin total.
    ma2Global.battle_got_coin = ma2Global.mc_monsters.inner[mon_ix].coin_numbers;
    if (ma2Global.g_battle_is_kaido) {
        ma2Global.pref.items[(int)ma2Global.VirtualItemType.coin] += ma2Global.mc_monsters.inner[mon_ix].coin_numbers;
    }
    ma2Utils.set_ngui_sprite_name_nosize(icon, "icon_item_001");
    label.GetComponent<UILabel>().text = ma2Text.get_item_name((int)ma2Global.VirtualItemType.coin)
        + ma2Global.battle_got_coin.ToString("#,0") + "両";

    icon  = g_win_itemget.transform.FindChild("icon_item_2").gameObject;
    label = g_win_itemget.transform.FindChild("item_label_2").gameObject;

    // Random.value lies in [0, 1], so a force_drop_ratio of 0.25 gives about a one-in-four chance.
    // A force drop adds one to pref.spow at once in either battle mode.
    if (UnityEngine.Random.value <= ma2Global.mc_monsters.inner[mon_ix].force_drop_ratio) {
        ma2Global.battle_got_force_count = 1;
        ma2Utils.set_ngui_sprite_name_nosize(icon, "icon_item_032");
        label.GetComponent<UILabel>().text = ma2Text.get_item_name((int)ma2Global.VirtualItemType.power) + "1個";
        ma2Global.pref.spow++;
        show_hp();
        icon.SetActive(true);
        label.SetActive(true);
    } else {
        icon.SetActive(false);
        label.SetActive(false);
    }

    icon  = g_win_itemget.transform.FindChild("icon_item_3").gameObject;
    label = g_win_itemget.transform.FindChild("item_label_3").gameObject;

    // A heal-item drop always counts in battle_got_hand_count, but only kaido battles add it to
    // the saved inventory and mark the item as found.
    if (UnityEngine.Random.value <= ma2Global.mc_monsters.inner[mon_ix].hand_drop_ratio) {
        ma2Utils.set_ngui_sprite_name_nosize(icon, "icon_item_031");
        label.GetComponent<UILabel>().text = ma2Text.get_item_name((int)ma2Global.VirtualItemType.heal) + "1個";
        icon.SetActive(true);
        label.SetActive(true);
        ma2Global.battle_got_hand_count ++;
        if (ma2Global.g_battle_is_kaido) {
            ma2Global.pref.items[(int)ma2Global.VirtualItemType.heal]++;
            ma2Global.pref.item_found[(int)ma2Global.VirtualItemType.heal] = true;
            show_hp();
        }
    } else {
        icon.SetActive(false);
        label.SetActive(false);
    }

    icon  = g_win_itemget.transform.FindChild("icon_item_4").gameObject;
    label = g_win_itemget.transform.FindChild("item_label_4").gameObject;
    icon.SetActive(false);
    label.SetActive(false);

    // Places the reward panel off to the left at x = -600 and slides it to x = 0 over 0.3 seconds
    // at the same height.
    g_win_itemget.transform.localPosition = new Vector3(-600, -224, 0);
    g_win_itemget.SetActive(true);
    TweenPosition.Begin(g_win_itemget, 0.3f, new Vector3(0, -224, 0));
    show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name + "から\nアイテムを手に入れた！");
    // Overrides the 1.0 second duration that show_msg just set, so this message's fades run at 0.3
    // seconds.
    message_panel_tweener.duration = 0.3f;
}

//========================================================================
IEnumerator show_nakama() {
//========================================================================
    show_obj_tween_scale(g_effect_shine);
    show_obj_tween_scale(g_result_nakama);
    yield return new WaitForSeconds(0.3f);
    neko_animator.SetTrigger("win");
    g_win_itemget.SetActive(false);
    show_msg("なんと、" + ma2Global.mc_monsters.inner[mon_ix].teki_name + "が\n仲間になってくれた！",
        true);
    yield return new WaitForSeconds(1f);

    // add_helper reports whether a room was free. On success the monster plays its heal animation
    // and the OK button appears; otherwise the player is offered the choice of giving up or paying
    // for a new room.
    if (ma2Utils.add_helper(ma2Global.mc_monsters.inner[mon_ix].teki_number)) {
        mon_animator.Play("idle");
        mon_animator.SetTrigger("heal");
        play_se(m_se_friend);
        show_ok_button();
    } else {
        yield return new WaitForSeconds(1f);
        show_msg("が、部屋がいっぱいで\nこれ以上仲間にできません。", true);
        g_OK_button.SetActive(false);
        show_obj_tween_scale(g_Akirameru_button);
        show_obj_tween_scale(g_AddRoom_button);
        show_obj_tween_scale(g_AddRoom_cost_label);
        // The cost shown is cur_castle_floors × 100, so 3 floors cost 300 coins.
        g_AddRoom_cost_label.GetComponent<UILabel>().text = get_zoutiku_hiyou().ToString();
        show_obj_tween_scale(g_Syujsuu_base);
        show_obj_tween_scale(g_Syojisuu_label);
        g_Syojisuu_label.GetComponent<UILabel>().text
            = ma2Global.pref.items[(int)ma2Global.VirtualItemType.coin].ToString();
        // With too few coins the add-room button is disabled and its cost greyed out, for example
        // 250 coins against a cost of 300.
        if (ma2Global.pref.items[(int)ma2Global.VirtualItemType.coin] < get_zoutiku_hiyou()) {
            g_AddRoom_button.GetComponent<UIButton>().isEnabled = false;
            g_AddRoom_cost_label.GetComponent<UILabel>().color = Color.gray;
        } else {
            g_AddRoom_button.GetComponent<UIButton>().isEnabled = true;
            g_AddRoom_cost_label.GetComponent<UILabel>().color = Color.white;
        }
    }
    game_step(BattleStep.neko_win_nakama_w);
}

//========================================================================
IEnumerator show_kaido_clear() {
//========================================================================
    play_se(m_se_kuchiire_clear);
    g_result_levelup   .SetActive(false);
    show_obj_tween_scale(g_effect_shine);
    show_obj_tween_scale(g_result_end_kaido);
    yield return new WaitForSeconds(0.3f);
    neko_animator.SetTrigger("win");
    show_msg("いざ、次の宿場へ！");
    yield return new WaitForSeconds(0.3f);
    show_ok_button();
}

//========================================================================
IEnumerator show_levelup() {
//========================================================================
    play_se(m_se_level_up);
    show_obj_tween_scale(g_effect_shine);
    show_obj_tween_scale(g_result_levelup);
    yield return new WaitForSeconds(0.3f);
    neko_animator.SetTrigger("win");
    ma2Global.pref.neko_level ++;

    for (int ix = 0; ix < ma2Global.mc_nekos.inner.Length; ix ++) {
        if (ma2Global.mc_nekos.inner[ix].level == ma2Global.pref.neko_level) {
            show_msg(ma2Global.mc_nekos.inner[ix].shogo + "になった！");
            ma2Global.calc_neko_battle_param();
            ma2Global.neko_rec.bp.yaruki = ma2Global.neko_rec.yaruki;
            show_hp();
Debug.Log("yaruki reset for level up.");
            break;
        }
    }

    yield return new WaitForSeconds(0.3f);
}

//========================================================================
IEnumerator show_no_spow() {
//========================================================================
    hide_bottom_buttons();
    // Defeat sequence for running out of force, entered through is_alive when pref.spow reaches 0;
    // it ends by showing the retry buttons.
    yield return new WaitForSeconds(0.2f);
    neko_animator.SetTrigger("no_power");
    yield return new WaitForSeconds(1.2f);
    show_obj_tween_scale(g_result_nospow);
    g_neko_damage_effect.SetActive(true);
    // Plays the full-screen damage overlay's alpha tween in reverse from its start.
    g_neko_damage_effect_tweener.ResetToBeginning();
    g_neko_damage_effect_tweener.PlayReverse();
    g_neko_damage_effect_tweener.ResetToBeginning();
    g_neko_damage_effect_tweener.PlayReverse();
    show_msg("成敗フォースがなくなってしまった！");
    show_retry_button();
}

//========================================================================
IEnumerator show_lose() {
//========================================================================
    hide_bottom_buttons();
    // Defeat sequence entered through is_alive when the cat's yaruki reaches 0. Its message fade
    // leads to neko_lose_w, and the retry buttons shown at the end decide what happens next.
    yield return new WaitForSeconds(0.2f);
    neko_animator.SetTrigger("lose");
    yield return new WaitForSeconds(0.4f);
    play_se(m_se_ma2_down);
    yield return new WaitForSeconds(0.8f);
    play_se(m_se_fail);
    show_obj_tween_scale(g_result_lose);
    g_neko_damage_effect.SetActive(true);
    g_neko_damage_effect_tweener.ResetToBeginning();
    g_neko_damage_effect_tweener.PlayReverse();
    g_neko_damage_effect_tweener.ResetToBeginning();
    g_neko_damage_effect_tweener.PlayReverse();
    show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name + "に\nやられてしまった！");
    show_retry_button();
}

//========================================================================
void show_ok_button() {
//========================================================================
    show_obj_tween_scale(g_OK_button);
}

//========================================================================
void show_retry_button() {
//========================================================================
    show_obj_tween_scale(g_no_retry_button);
    // Retry needs a reward movie, because click_retry_button plays one, so it is enabled only when
    // a movie is already prepared. The give-up button is shown in every case.
    show_obj_tween_scale(g_Retry_button);
    if (m_adfuri.isPreparedMovieReward()) {
        g_Retry_button.GetComponent<UIButton>().isEnabled = true;
    } else {
        g_Retry_button.GetComponent<UIButton>().isEnabled = false;
    }
}

//========================================================================
public void click_ok_button() {
//========================================================================
    ma2Global.sound_se_click();
    // Hides OK before advancing, so the same result screen is not advanced a second time by
    // another press.
    g_OK_button.SetActive(false);
    game_next_step();
}

//========================================================================
public void click_retry_button() {
//========================================================================
    play_movie();
}

//========================================================================
public void click_akirame_button() {
//========================================================================
    ma2Global.sound_se_click();
    // Advances from the current step without adding the helper; from neko_win_nakama_w this ends
    // the battle as a win.
    game_next_step();
}

//========================================================================
int get_zoutiku_hiyou() {
//========================================================================
    return ma2Global.pref.cur_castle_floors * 100;
}

//========================================================================
public void click_add_room_button() {
//========================================================================
    ma2Global.sound_se_click();
    // Pays cur_castle_floors × 100 coins, adds a floor, then adds the monster as a helper in the
    // new room. The button is enabled only when the coins cover the cost.
    ma2Global.pref.items[(int)ma2Global.VirtualItemType.coin] -= get_zoutiku_hiyou();
    ma2Global.pref.cur_castle_floors ++;
    ma2Utils.add_helper(ma2Global.mc_monsters.inner[mon_ix].teki_number);

    mon_animator.Play("idle");
    mon_animator.SetTrigger("heal");
    play_se(m_se_friend);
    show_msg("増築した部屋に" + ma2Global.mc_monsters.inner[mon_ix].teki_name + "が\n入りました。", true);
    g_Akirameru_button.SetActive(false);
    g_AddRoom_button.SetActive(false);
    g_AddRoom_cost_label.SetActive(false);
    show_ok_button();
}

//========================================================================
void change_color_of_all_child_sprite(GameObject obj, Color c) {
//========================================================================
    foreach (Transform child in obj.transform) {
        // Tints every SpriteRenderer below obj, depth first through all descendants; a renderer on
        // obj itself is left unchanged.
        SpriteRenderer sr = child.gameObject.GetComponent<SpriteRenderer>();
        if (sr != null) {
            sr.color = c;
        }
        change_color_of_all_child_sprite(child.gameObject, c);
    }
}

//========================================================================
void flip_sprite(GameObject obj) {
//========================================================================
    Vector3 s = obj.transform.localScale;
    // Mirrors the object by rotating it 180 degrees about the Y axis and negating its Z scale.
    s.z = -s.z;
    obj.transform.localScale = s;
    obj.transform.Rotate(new Vector3(0, 1, 0), 180);
}

//========================================================================
void Start () {
//========================================================================
    if (ma2Global.RELEASE_NOW) {
        // Release builds hide the debug buttons for finishing a kaido and returning to the develop
        // scene.
        GameObject go = GameObject.Find("debug_kaidou_end");
        if (go != null) {
            go.SetActive(false);
        }
        go = GameObject.Find("DbugReturnToDevelop");
        if (go != null) {
            go.SetActive(false);
        }
    }

    init_adfurikun();
    // ld_spow is static and keeps its value across scene reloads. Resetting it to the sentinel
    // makes update_texts write the force label on the first frame.
    ld_spow = 99999;
    // Pause is offered only during kaido battles, and select_first_choice hides it again once the
    // fight starts.
    if (ma2Global.g_battle_is_kaido) {
        m_pause_button.SetActive(true);
    } else {
        m_pause_button.SetActive(false);
    }
    g_pause_was_pressed = false;
    __teki_special_used = false;
    m_se_player = gameObject.GetComponent<AudioSource> ();
    m_se_player_walk.Stop();

    m_bg_spr_renderer = m_bg_spr.GetComponent<SpriteRenderer>();
    // The background is chosen by a two-digit number, so latest_ground_pic 7 loads
    // "BattleBG/bg_dng_07".
    m_bg_spr_renderer.sprite = Resources.Load<Sprite> (
        "BattleBG/bg_dng_" + ma2Global.pref.latest_ground_pic.ToString("00"));
    m_bg_spr.transform.localScale = new Vector3(0.1755f, 0.1755f, 0.1755f);

    ma2Global.set_scene(ma2Global.MyScene.battle);

    if (ma2Global.g_battle_is_kaido) {
        g_tekiremain_spr_obj .SetActive(true);
        g_tekiremain_text_obj.SetActive(true);
        // The first stage of a kaido refills yaruki and sets the force count to the kaido's
        // starting value; later stages carry both over from the previous fight.
        if (ma2Global.g_kaido_battle_stage_ix == 0) {
            ma2Global.neko_rec.bp.yaruki = ma2Global.neko_rec.bp.max_yaruki;
            ma2Global.pref.spow = ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_force;
        }

        int target_teki_number;
        // The last stage fights the kaido's boss. Otherwise one of the first kaidou_n_teki entries
        // of kaidou_teki is drawn. Random.Range on ints excludes its maximum, and the clamp keeps
        // the index at 9 or less, so with kaidou_n_teki 12 a draw of 10 or 11 becomes 9.
        if (ma2Global.g_kaido_battle_stage_ix >= ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_n_stages - 1) {
            // final battle in kaidou
            target_teki_number = ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_boss_number;
        } else {
            int r;
            r = UnityEngine.Random.Range(0, ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_n_teki);
            if (r >= 10) {
                r = 9;
            }
            target_teki_number = ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_teki[r];
        }
        // Falls back to the first monster row when no row has the target teki_number.
        ma2Global.g_cur_monster_ix = 0;
        ma2Global.g_cur_monster_number = ma2Global.mc_monsters.inner[ma2Global.g_cur_monster_ix].teki_number;
        for (int ix = 0; ix < ma2Global.mc_monsters.inner.Length; ix ++) {
            if (ma2Global.mc_monsters.inner[ix].teki_number == target_teki_number) {
                ma2Global.g_cur_monster_ix = ix;
                ma2Global.g_cur_monster_number = target_teki_number;
                break;
            }
        }
    } else {
        // Outside kaido, coming from the route scene leaves the counter and the stats unchanged.
        // Coming from the map only hides the counter. Coming from any other scene also refills
        // yaruki and sets the force count to 9.
        switch (ma2Global.prev_scene) {
        case ma2Global.MyScene.route:
            break;
        case ma2Global.MyScene.map:
            g_tekiremain_spr_obj .SetActive(false);
            g_tekiremain_text_obj.SetActive(false);
            break;
        default:
            g_tekiremain_spr_obj .SetActive(false);
            g_tekiremain_text_obj.SetActive(false);
            ma2Global.neko_rec.bp.yaruki = ma2Global.neko_rec.bp.max_yaruki;
            ma2Global.pref.spow = 9;
            break;
        }
    }
    g_tekiremain_text.text = string.Empty;

    m_battle_area_sprite_renderer = GameObject.Find ("btl_area_001").GetComponent<SpriteRenderer>();
    now_battle_field_is_white = true;

    // These waiting flags live in ma2Global and keep their values across scenes, so a new battle
    // clears them before Update starts polling animations.
    ma2Global.show_attack_circle = false;
    ma2Global.attack_circle_was_moving = false;
    ma2Global.waiting_for_neko_attack_anim = false;
    __waiting_for_hash_change = false;
    ma2Global.waiting_for_monster_idle = false;
    ma2Global.waiting_for_monster_hit = false;
    ma2Global.waiting_for_neko_idle = false;

    ma2Global.calc_neko_battle_param ();

    mon_ix = ma2Global.g_cur_monster_ix;
    // Copies the monster's table stats into teki_bp and keeps saved_* copies. Whenever the monster
    // takes damage, neko_hit restores ap, dp, quick and luck from these copies, which ends any
    // lowering by a helper.
    ma2Global.teki_bp.yaruki           = ma2Global.mc_monsters.inner[mon_ix].yaruki;
    ma2Global.teki_bp.max_yaruki       = ma2Global.mc_monsters.inner[mon_ix].yaruki;
    ma2Global.teki_bp.ap               = ma2Global.mc_monsters.inner[mon_ix].attack_pow;
    ma2Global.teki_bp.dp               = ma2Global.mc_monsters.inner[mon_ix].defence_pow;
    ma2Global.teki_bp.quick            = ma2Global.mc_monsters.inner[mon_ix].quick;
    ma2Global.teki_bp.luck             = ma2Global.mc_monsters.inner[mon_ix].luck;
    ma2Global.teki_bp.runaway          = ma2Global.mc_monsters.inner[mon_ix].runaway;
    ma2Global.teki_bp.ichikabachika    = false;
    ma2Global.teki_bp.restore_ap_at_next_turn = false;
    ma2Global.teki_bp.restore_dp_at_next_turn = false;
    ma2Global.teki_bp.freeze_now       = false;
    ma2Global.teki_bp.saved_ap         = ma2Global.teki_bp.ap;
    ma2Global.teki_bp.saved_dp         = ma2Global.teki_bp.dp;
    ma2Global.teki_bp.saved_quick      = ma2Global.teki_bp.quick;
    ma2Global.teki_bp.saved_luck       = ma2Global.teki_bp.luck;

    // Sets up attack circles 0 and 1 from the monster's c1 and c2 mode, size and speeds.
    ma2Global.setup_attack_circle(
        0,
        ma2Global.mc_monsters.inner[mon_ix].c1_mode,
        ma2Global.mc_monsters.inner[mon_ix].c1_size,
        ma2Global.mc_monsters.inner[mon_ix].c1_speed_h,
        ma2Global.mc_monsters.inner[mon_ix].c1_speed_v,
        0);
    ma2Global.setup_attack_circle(1,
        ma2Global.mc_monsters.inner[mon_ix].c2_mode,
        ma2Global.mc_monsters.inner[mon_ix].c2_size,
        ma2Global.mc_monsters.inner[mon_ix].c2_speed_h,
        ma2Global.mc_monsters.inner[mon_ix].c2_speed_v,
        0);

    // The prefab path uses a three-digit picture number, so pic_num 5 gives
    // "battle/monster005/monster005".
    string monster_name = "monster" + ma2Global.mc_monsters.inner[mon_ix].pic_num.ToString ("D3");
    GameObject prefab = Resources.Load<GameObject> (
        "battle/" + monster_name + "/" + monster_name);
    m_monster_obj = UnityEngine.Object.Instantiate(prefab) as GameObject;
    m_mon_parent = GameObject.Find("mon_parent");
    m_monster_obj.transform.parent = m_mon_parent.transform;
    m_monster_obj.transform.position = new Vector3(0.2806284f, 0.1058476f, 0);
    mon_animator = m_monster_obj.GetComponent<Animator> ();

    // Tints all child sprites of the new monster with the row's col value, then mirrors it.
    change_color_of_all_child_sprite(m_monster_obj, ma2Global.mc_monsters.inner[mon_ix].col);

    flip_sprite(m_monster_obj);

    helper_parent = GameObject.Find ("helper_parent");

    // Development builds show the kaido-finish debug button only in kaido battles.
    if (!ma2Global.RELEASE_NOW) {
        GameObject go = GameObject.Find("debug_kaidou_end");
        if (go != null) {
            if (ma2Global.g_battle_is_kaido) {
                go.SetActive(true);
            } else {
                go.SetActive(false);
            }
        }
    }
    l_player_name.text = ma2Global.neko_rec.name;
    l_mon_name.text     = ma2Global.mc_monsters.inner[mon_ix].teki_name;
    l_neko_damage.text = string.Empty;
    l_mon_damage.text     = string.Empty;

    // The cat is a scene object found by name and mirrored in the same way as the monster.
    m_neko_obj = GameObject.Find ("neko");
    neko_animator = m_neko_obj.GetComponent<Animator>();
    flip_sprite(m_neko_obj);

    m_neko_obj.transform.position = new Vector3(0.2806284f, 0.1058476f, 0);
    m_monster_obj.transform.position = new Vector3(-0.34f, 0.087f, 0.0f);
    helper_parent.transform.position = new Vector3(0.2561886f, 0.2046377f, 0);

    battle_camera_script = GameObject.Find ("BattleCamera").GetComponent<BattleCamera>();
    CameraFadeScript = GameObject.Find("BattleCamera").GetComponent<CameraFade>();

    g_touch_to_kill.SetActive (false);
    // The action buttons start disabled; entering neko_waiting enables them through
    // enable_disable_player_touch.
    b_run.GetComponent<UIButton>().isEnabled = false;
    b_heal.GetComponent<UIButton>().isEnabled = false;
    b_helper.GetComponent<UIButton>().isEnabled = false;

    if (flash_obj != null) {
        flash_obj.SetActive (false);
        flash_tweener = flash_obj.GetComponent<TweenAlpha>();
    }


    baselayer_idle_hash      = Animator.StringToHash ("Base Layer.idle");
    baselayer_idle2_hash     = Animator.StringToHash ("Base Layer.idle2");
    baselayer_neko_idle2_hash = Animator.StringToHash ("Base Layer.neko_idle2");

    t_full_flash_white.SetActive (false);
    t_full_flash_white_tweener = t_full_flash_white.GetComponent<TweenAlpha>();
    t_full_flash_red.SetActive (false);
    t_full_flash_red_tweener = t_full_flash_red.GetComponent<TweenAlpha>();

    g_mon_damage_effect.SetActive (false);
    g_mon_damage_effect_tweener = g_mon_damage_effect.GetComponent<TweenAlpha>();

    g_kaisin_moji.SetActive (false);
    g_kiseki_moji.SetActive (false);

    message_panel_tweener = message_panel.GetComponent<TweenAlpha>();
    message_panel_showing = false;
    // With ignoreTimeScale off, the panel fades halt while Time.timeScale is 0, so a pause also
    // freezes every step that waits for a message.
    message_panel_tweener.ignoreTimeScale = false;
    // EventDelegate.Set replaces any earlier onFinished handlers, leaving
    // message_panel_tweener_finish as the single handler that drives the flow.
    EventDelegate.Set(message_panel_tweener.onFinished, this.message_panel_tweener_finish);

    hide_all_results_sprites();

    g_neko_damage_effect.SetActive (false);
    g_neko_damage_effect_tweener = g_neko_damage_effect.GetComponent<TweenAlpha>();

    g_helper_window.SetActive (false);

    show_hp ();

    message_panel_route.SetActive(false);
    n_turn = 0;
    message_panel.SetActive(false);

    // Kaido battles hide the monster and its name and HP display until wait_for_fade_in_1 reveals
    // them. The walk-through starts with extra banners on the first and on the final stage.
    if (ma2Global.g_battle_is_kaido) {
        m_mon_parent             .SetActive(false);
        g_monster_name_obj       .SetActive(false);
        g_monster_hp_text_obj    .SetActive(false);
        g_monster_hp_bar_obj     .SetActive(false);
        message_panel_route.SetActive(true);
        if (ma2Global.g_kaido_battle_stage_ix == 0) {
            setup_remain_teki_number_text();
            message_label_route.text = "いざ、バケ物退治に\nしゅつじーん！";
            neko_animator.SetTrigger("walk_through");
            if (!ma2Global.pref.se_is_off) {
                m_se_player_walk.Play();
            }
            show_obj_tween_scale(g_result_start_kaido);
        } else if (ma2Global.g_kaido_battle_stage_ix == ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_n_stages - 1) {
            setup_remain_teki_number_text();
            play_se(m_se_boss);
            message_label_route.text = "いよいよ、\nラストバトルにゃー！";
            neko_animator.SetTrigger("walk_through");
            if (!ma2Global.pref.se_is_off) {
                m_se_player_walk.Play();
            }
            show_obj_tween_scale(g_result_start_boss);
        } else {
            setup_remain_teki_number_text();
            neko_animator.SetTrigger("walk_through");
            if (!ma2Global.pref.se_is_off) {
                m_se_player_walk.Play();
            }
        }
    }

    // Setup ends here; the fight itself begins when the fade-in coroutine reaches
    // select_first_choice.
    StartCoroutine(wait_for_fade_in_1());
}

//========================================================================
void setup_remain_teki_number_text() {
//========================================================================
    message_label_route.text = ma2Global.syukuba_name[ma2Global.g_kaido_battle_ix + 1] + "への道\n残りバケ物の数："
        + (ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_n_stages - ma2Global.g_kaido_battle_stage_ix).ToString()
        + "匹";
    // The route text above shows n_stages - stage_ix monsters left, and this counter shows
    // stage_ix + 1 of n_stages in two digits. With stage_ix 2 of 5 stages, the text says 3 left
    // and the counter reads "03/05".
    g_tekiremain_text.text = (ma2Global.g_kaido_battle_stage_ix + 1).ToString("00")
                                         + "/" + ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_n_stages.ToString("00");
}

//========================================================================
IEnumerator wait_for_fade_in_1() {
//========================================================================
    yield return new WaitForSeconds(0.2f);

    // Kaido battles play the full intro: fade in, walk for 1.5 s, fade out, swap in the counter
    // and the monster name, fade in again, reveal the monster and walk the cat in. Other battles
    // go straight to the first move 0.2 s after Start.
    if (ma2Global.g_battle_is_kaido) {
        // kaido_walking has no successor in game_next_step, so any call to game_next_step during
        // the intro does nothing.
        game_step(BattleStep.kaido_walking);
        CameraFadeScript.FadeIn(1, 0);
        yield return new WaitForSeconds(1.2f);
        // Clearing g_fadeout_now between the fades lets a pause request through again.
        g_fadeout_now = false;

        yield return new WaitForSeconds(1.5f);

        CameraFadeScript.FadeOut(1, 1);
        g_fadeout_now = true;
        yield return new WaitForSeconds(0.8f);

        g_result_start_kaido.SetActive(false);
        g_result_start_boss .SetActive(false);

        message_label_route.text =
                  "バケ物の数："
            + (ma2Global.g_kaido_battle_stage_ix + 1).ToString()
            + "/"
            + ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_n_stages.ToString()
            + "匹\n"
            + ma2Global.mc_monsters.inner[ma2Global.g_cur_monster_ix].teki_name;
        CameraFadeScript.FadeIn(1, 0);
        yield return new WaitForSeconds(1.2f);
        g_fadeout_now = false;

        m_mon_parent             .SetActive(true);
        mon_animator.SetTrigger("frame_in");
        g_monster_name_obj       .SetActive(true);
        g_monster_hp_text_obj    .SetActive(true);
        g_monster_hp_bar_obj     .SetActive(true);

        neko_animator.SetTrigger("walk_in");
        yield return new WaitForSeconds(1.3f);
        neko_animator.SetTrigger("idle");
        m_se_player_walk.Stop();
        yield return new WaitForSeconds(0.2f);
        message_panel_route.SetActive(false);
    }
    select_first_choice();
}

//========================================================================
void select_first_choice() {
//========================================================================
    m_pause_button.SetActive(false);
    g_pause_was_pressed = false;

    // The debugging-only flag skips the fight and goes straight to the reward screen.
    if (ma2Global.pref.now_debugging_only_tema) {
        game_step(BattleStep.neko_win_i);
    } else {
        // ターン決定
        double neko_first_prob = ((ma2Global.neko_rec.bp.quick * 2) - ma2Global.mc_monsters.inner[mon_ix].quick)
                            / (ma2Global.neko_rec.bp.quick + ma2Global.mc_monsters.inner[mon_ix].quick);
        // The chance of moving first is (2 × cat quick - monster quick) / (cat quick + monster
        // quick), clamped to 0.3–0.7. For example, cat 30 and monster 10 give 50 / 40, which the
        // clamp holds at 0.7.
        if (neko_first_prob < 0.3) {
            neko_first_prob = 0.3;
        } else if (neko_first_prob > 0.7) {
            neko_first_prob = 0.7;
        }
        neko_attack_remain_counter = 0;
        if (UnityEngine.Random.value < neko_first_prob) {
            neko_attack_start();
        } else {
            neko_attack_finished();
        }
    }
}

//========================================================================
void neko_attack_start() {
//========================================================================
    l_neko_damage.text = string.Empty;
    l_mon_damage.text     = string.Empty;
    neko_attack_remain_counter = 1;
    game_step(BattleStep.neko_waiting_p);
}

//========================================================================
void neko_attack_finished() {
//========================================================================
    l_neko_damage.text = string.Empty;
    l_mon_damage.text     = string.Empty;

    // Once the allowed actions are used up, a frozen monster loses its turn: it thaws and the turn
    // goes straight back to the player. Otherwise monster_turn runs.
    if (-- neko_attack_remain_counter <= 0) {
        if (ma2Global.teki_bp.freeze_now) {
            mon_animator.SetTrigger("defrost");
            ma2Global.teki_bp.freeze_now = false;
            neko_attack_start();
        } else {
            monster_turn();
        }
    } else {
        game_step(BattleStep.neko_waiting);
    }
}

//========================================================================
void show_hp() {
//========================================================================
    g_neko_hp.fillAmount = (float)(ma2Global.neko_rec.bp.yaruki / (double)ma2Global.neko_rec.bp.max_yaruki);
    g_neko_hp_label.text = ((int)ma2Global.neko_rec.bp.yaruki).ToString("D3");
    g_mon_hp.fillAmount = (float)(ma2Global.teki_bp.yaruki / (double)ma2Global.teki_bp.max_yaruki);
    g_mon_hp_label.text = ((int)ma2Global.teki_bp.yaruki).ToString("D3");
    helper_label.GetComponent<UILabel>().text = ma2Global.pref.n_helpers.ToString() + "/" + ma2Global.K_MAX_HELPERS;
    heal_label.GetComponent<UILabel>().text = ma2Global.pref.items[(int)ma2Global.VirtualItemType.heal].ToString();
}

//========================================================================
void monster_turn() {
//========================================================================
    if (!is_alive()) {
        return;
    }

    // On a kaido's last stage the monster never flees. Elsewhere the flee chance is n_turn ×
    // runaway / 100, for example 0.15 when n_turn is 3 and runaway is 5, and a fled monster counts
    // as a win.
    if (ma2Global.g_battle_is_kaido
        &&  ma2Global.g_kaido_battle_stage_ix == ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_n_stages - 1) {
    } else if (UnityEngine.Random.value < n_turn * ma2Global.teki_bp.runaway / 100.0) {
        game_step (BattleStep.mon_running);
        return;
    }
    n_turn ++;

    // A pending power or gamble attack, a frozen cat or an already-used special all lead straight
    // to a normal attack.
    if (ma2Global.teki_bp.restore_ap_at_next_turn
        || ma2Global.teki_bp.ichikabachika
        || ma2Global.neko_rec.bp.freeze_now
        || __teki_special_used) {
        game_step(BattleStep.mon_attacking);
        return;
    }

    // Healing is considered only if a heal would add at least 1 (max × E, rounded) and yaruki is
    // below max. The chance grows with the missing yaruki: max 100, yaruki 40 and D 0.8 give 60 /
    // 80 = 0.75.
    if (ma2Global.teki_bp.max_yaruki * ma2Global.mc_battle_params.monster_kaifuku_ratio_E + 0.5 >= 1
        && ma2Global.teki_bp.yaruki < ma2Global.teki_bp.max_yaruki
        && UnityEngine.Random.value
        < (ma2Global.teki_bp.max_yaruki - ma2Global.teki_bp.yaruki)
        / (ma2Global.teki_bp.max_yaruki * ma2Global.mc_battle_params.monster_kaifuku_ratio_D)
    ) {
        game_step (BattleStep.mon_healing);
        return;
    }

    // A special is tried with 30% chance. c counts the monster's enabled skills and r is uniform
    // in [0, c). The checks then walk c down from c - 1, so the first enabled skill in this order
    // matches r = c - 1 and the last matches 0, each with chance 1/c. With only attack power and
    // kanashibari enabled, r = 1 picks attack power and r = 0 picks kanashibari.
    if (UnityEngine.Random.value < 0.3) {
        // 敵専用スキル選択
        int c = 0;
        if (ma2Global.mc_monsters.inner[mon_ix].sa_change_attack_pow > 0) {
            c ++;
        }
        if (ma2Global.mc_monsters.inner[mon_ix].sa_attack_n_bai > 0) {
            c ++;
        }
        if (ma2Global.mc_monsters.inner[mon_ix].sa_kanashibari > 0) {
            c ++;
        }
        if (ma2Global.mc_monsters.inner[mon_ix].sa_down_neko_ap > 0) {
            c ++;
        }
        if (ma2Global.mc_monsters.inner[mon_ix].sa_down_neko_dp > 0) {
            c ++;
        }

        if (c > 0) {
            int r = UnityEngine.Random.Range(0, c);
            c--;
            if (ma2Global.mc_monsters.inner[mon_ix].sa_change_attack_pow > 0) {
                if (r == c) {
                    __teki_special_used = true;
                    game_step (BattleStep.mon_sa_change_attack_pow);
                    return;
                }
                c--;
            }
            if (ma2Global.mc_monsters.inner[mon_ix].sa_attack_n_bai > 0) {
                if (r == c) {
                    __teki_special_used = true;
                    game_step (BattleStep.mon_sa_ichika_bachika);
                    return;
                }
                c--;
            }
            if (ma2Global.mc_monsters.inner[mon_ix].sa_kanashibari > 0) {
                if (r == c) {
                    __teki_special_used = true;
                    game_step (BattleStep.mon_sa_kanashibari);
                    return;
                }
                c--;
            }
            if (ma2Global.mc_monsters.inner[mon_ix].sa_down_neko_ap > 0) {
                if (r == c) {
                    __teki_special_used = true;
                    game_step (BattleStep.mon_sa_down_neko_ap);
                    return;
                }
                c--;
            }
            if (ma2Global.mc_monsters.inner[mon_ix].sa_down_neko_dp > 0) {
                if (r == c) {
                    __teki_special_used = true;
                    game_step (BattleStep.mon_sa_down_neko_dp);
                    return;
                }
                c--;
            }
        }
    }

    // Every case not taken above ends in a normal attack.
    game_step (BattleStep.mon_attacking);
}

//========================================================================
void show_msg(string msg, bool is_still = false) {
//========================================================================
    if(g_still_msg_clear_request)
    {
        g_still_msg_was_shown      = false;
        message_panel_showing      = false;
        g_still_msg_clear_request  = false;
    }

    // If a still message is already on the panel, only its text is replaced and no new fade
    // starts; this is how the helper window swaps skill descriptions.
    if (is_still && g_still_msg_was_shown) {
        message_label.text = msg;
    } else {
        // Otherwise the panel fades in over 1 second from the start. A non-still message then
        // fades out and advances the step, so each such call paces one transition.
        g_still_msg_was_shown = is_still;
        message_panel_showing = true;
        message_label.text = msg;
        message_panel.SetActive (true);
        message_panel_tweener.duration = 1.0f;
        message_panel_tweener.PlayForward();
        message_panel_tweener.ResetToBeginning();
    }
}

//========================================================================
void hide_msg() {
//========================================================================
    if (g_still_msg_was_shown)
    {
        // Only still messages are cleared here. A visible one is reversed in 0.001 s with a clear
        // request set, so the finish callback resets the flags instead of advancing the step. If
        // the panel is already inactive, the flag is simply dropped.
        if(message_panel.activeSelf)
        {
            g_still_msg_clear_request = true;
            message_panel_tweener.duration = 0.001f;
            message_panel_tweener.PlayReverse();
            return;
        }
        g_still_msg_was_shown = false;
    }
}

//========================================================================
public void message_panel_tweener_finish() {
//========================================================================
    if (g_still_msg_clear_request) {
        g_still_msg_was_shown     = false;
        message_panel_showing     = false;
        g_still_msg_clear_request = false;
        return;
    }
    if (g_still_msg_was_shown) {
        return;
    }
    if (message_panel_showing) {
        message_panel_showing = false;
        message_panel_tweener.PlayReverse();
    } else {
        game_next_step();
    }
}

//========================================================================
void enable_disable_player_touch(bool is_enable) {
//========================================================================
    b_run .GetComponent<UIButton>().isEnabled = is_enable;
    b_heal.GetComponent<UIButton>().isEnabled = is_enable && ma2Global.neko_rec.bp.yaruki < ma2Global.neko_rec.bp.max_yaruki  && ma2Global.pref.items[(int)ma2Global.VirtualItemType.heal] > 0;
    b_helper.GetComponent<UIButton>().isEnabled = is_enable && ma2Global.pref.n_helpers > 0;
    g_touch_to_kill.SetActive (is_enable);
}

//========================================================================
bool is_alive() {
//========================================================================
    if (ma2Global.teki_bp.yaruki <= 0) {
        game_step(BattleStep.neko_win);
        l_neko_damage.text = string.Empty;
        l_mon_damage.text     = string.Empty;
        return false;
    }
    if (ma2Global.neko_rec.bp.yaruki <= 0) {
        game_step(BattleStep.neko_lose);
        l_neko_damage.text = string.Empty;
        l_mon_damage.text     = string.Empty;
        return false;
    }
    if (ma2Global.pref.spow <= 0) {
        game_step(BattleStep.no_spow);
        l_neko_damage.text = string.Empty;
        l_mon_damage.text     = string.Empty;
        return false;
    }

    return true;
}

//========================================================================
IEnumerator fade_out_in() {
//========================================================================
    CameraFadeScript.FadeOut(1, 1);
    g_fadeout_now = true;
    yield return new WaitForSeconds (0.8f);
    m_mon_parent            .SetActive(true);
    g_monster_name_obj      .SetActive(true);
    g_monster_hp_text_obj   .SetActive(true);
    g_monster_hp_bar_obj    .SetActive(true);
    message_label_route.text =
        "バケ物の数："
        + (ma2Global.g_kaido_battle_stage_ix + 1).ToString()
        + "/"
        + ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_n_stages.ToString()
        + "匹\n"
        + ma2Global.mc_monsters.inner[ma2Global.g_cur_monster_ix].teki_name;
    CameraFadeScript.FadeIn(1, 0);
    yield return new WaitForSeconds (1.2f);
    g_fadeout_now = false;
    game_next_step();
}

//========================================================================
void game_step(BattleStep new_step) {
//========================================================================
    switch (new_step) {
    case BattleStep.kaido_walking:
        break;
    // The announcement reflects a pending gamble or power attack on the cat; the message's
    // fade-out leads to neko_waiting.
    case BattleStep.neko_waiting_p:
        if (!is_alive()) {
            return;
        }
        if (ma2Global.neko_rec.bp.ichikabachika) {
            show_msg(ma2Global.neko_rec.name + "の\n「一か八か」攻撃！");
        } else if (ma2Global.neko_rec.bp.restore_ap_at_next_turn) {
            show_msg(ma2Global.neko_rec.name + "の\nパワー攻撃！");
        } else {
            show_msg(ma2Global.neko_rec.name + "の攻撃");
        }
        break;
    // Player input phase: the attack circle restarts, the buttons are enabled and the ten-second
    // auto-attack timer starts.
    case BattleStep.neko_waiting:
        if (!is_alive()) {
            return;
        }
        ma2Global.show_attack_circle = true;
        battle_camera_script.restart_circle();
        enable_disable_player_touch(true);
        waiting_for_attack_start_time = Time.time;
        break;
    // The escape roll happens in game_next_step once this message has faded.
    case BattleStep.neko_running_p:
        show_msg(ma2Global.neko_rec.name + "は\n逃げ出した！");
        break;
    // Waits for the length of the state the cat's animator is playing when the trigger is set,
    // then advances, and the battle ends as a loss.
    case BattleStep.neko_running:
        neko_animator.SetTrigger("flee");
        play_se(m_se_run_away);
        StartCoroutine(wait_then_next_step(neko_animator.GetCurrentAnimatorStateInfo(0).length));
        break;
    case BattleStep.neko_runfail_p:
        show_msg("しかし、失敗した！");
        break;
    // ac_persentage picks the damage tier. At or below 0 it is a miss. Below normal_ratio_max it
    // is a normal hit that adds only half the percentage. Below kaisin_ratio_max it is a critical
    // hit, and above that a miracle hit, each tier with its own base constant.
    case BattleStep.neko_attacking:
        enable_disable_player_touch(false);
        if (flash_tweener != null) {
            flash_obj.SetActive (true);
            flash_tweener.ResetToBeginning();
            flash_tweener.PlayForward();
        }
        attacking_time = true;
        attack_start_time = Time.time;
        battle_camera_script.set_persentage_label(0);
        double raw_damage = 0;
        __damage_to_monster_is_kiseki = false;
        __damage_to_monster_is_kaisin = false;
        double neko_ap = ma2Global.neko_rec.bp.ap;
        // ap is floored at 1, so a lowered or zeroed attack power still produces raw damage.
        if (neko_ap < 1) {
            neko_ap = 1;
        }
        if (ma2Global.ac_persentage <= 0) {
            raw_damage = 0;
            __damage_message_header = string.Empty;
        } else if (ma2Global.ac_persentage < ma2Global.mc_battle_params.normal_ratio_max) {
            raw_damage = (ma2Global.mc_battle_params.normal_A + ma2Global.ac_persentage * 0.5) * neko_ap;
            __damage_message_header = string.Empty;
        } else if (ma2Global.ac_persentage < ma2Global.mc_battle_params.kaisin_ratio_max) {
            raw_damage = (ma2Global.mc_battle_params.kaisin_A + ma2Global.ac_persentage) * neko_ap;
            __damage_to_monster_is_kaisin = true;
            __damage_message_header = "会心の一撃！\n";
        } else {
            raw_damage = (ma2Global.mc_battle_params.kiseki_A + ma2Global.ac_persentage) * neko_ap;
            __damage_to_monster_is_kiseki = true;
            __damage_message_header = "奇跡の一撃！\n";
        }
        // The monster's defence is subtracted and the result rounded to nearest. For example,
        // normal_A 1 with ac_persentage 0.4 and ap 20 gives raw_damage=(1+0.2)*20=24; against dp 10 that is
        // (int)(14.5)=14.
        __damage_to_monster = (int)(raw_damage - ma2Global.teki_bp.dp + 0.5);
        // Any landed hit does at least 1 damage. A miss plays the miss sound and its negative
        // result is clamped to 0 below, for example 0 - dp 10 + 0.5 gives -9, which becomes 0.
        if (ma2Global.ac_persentage > 0) {
            if (__damage_to_monster < 1) {
                __damage_to_monster = 1;
            }
        } else {
            play_se(m_se_miss);
        }
        if (__damage_to_monster < 0) {
            __damage_to_monster = 0;
        }
        // Cleared here and set by Update after the 0.3 second ramp. Update then waits for the
        // cat's attack animation to return to idle before advancing to neko_attacking_p.
        ma2Global.waiting_for_neko_attack_anim = false;
        break;
    // Each attack spends one force point, hit or miss; at 0 the next is_alive check ends the
    // battle.
    case BattleStep.neko_attacking_p:
        ma2Global.pref.spow--;
        ma2Global.waiting_for_neko_attack_anim = false;
        if (__damage_to_monster > 0) {
            show_msg(__damage_message_header
                + ma2Global.mc_monsters.inner[mon_ix].teki_name + "に\n"
                + __damage_to_monster + "のダメージを与えた！");
            show_hp();
        } else if (ma2Global.neko_rec.bp.ichikabachika) {
            show_msg("「一か八か」攻撃が失敗！\n"
                        + ma2Global.mc_monsters.inner[mon_ix].teki_name + "に攻撃が当たらない！");
        } else if (ma2Global.ac_persentage <= 0) {
            show_msg("攻撃失敗！");
        } else {
            show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name + "に\n攻撃が当たらない！");
        }
        l_neko_damage.text = string.Empty;
        l_mon_damage.text     = string.Empty;
        break;
    case BattleStep.neko_healing:
        neko_animator.SetTrigger("heal");
        play_se(m_se_hp_refull);
        StartCoroutine(wait_then_next_step(neko_animator.GetCurrentAnimatorStateInfo(0).length));
        break;
    // The message reports the amount restored before the refill, so max 60 and yaruki 45 report
    // 15; one heal item is used up.
    case BattleStep.neko_healing_p:
        show_msg(ma2Global.neko_rec.name + "のやる気が\n"
                    + (ma2Global.neko_rec.bp.max_yaruki - ma2Global.neko_rec.bp.yaruki).ToString() + "回復した！");
        ma2Global.neko_rec.bp.yaruki = ma2Global.neko_rec.bp.max_yaruki;
        ma2Global.pref.items[(int)ma2Global.VirtualItemType.heal]--;
        show_hp();
        break;
    // The flee message's fade leads to game_next_step, which records the battle as a win.
    case BattleStep.mon_running:
        show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name + "が逃げ出した！");
        play_se(m_se_run_away);
        break;
    // Update advances once the monster's animator returns to its idle state.
    case BattleStep.mon_healing:
        mon_animator.SetTrigger("heal");
        play_se(m_se_hp_refull);
        ma2Global.waiting_for_monster_idle = true;
        break;
    case BattleStep.mon_healing_p:
        // The heal is max_yaruki · ratio_E rounded to nearest; the amount shown is the difference
        // actually added, as a whole number, after capping at max_yaruki.
        int heal_amount = (int)(ma2Global.teki_bp.max_yaruki * ma2Global.mc_battle_params.monster_kaifuku_ratio_E + 0.5);
        double before = ma2Global.teki_bp.yaruki;
        ma2Global.teki_bp.yaruki += heal_amount;
        if (ma2Global.teki_bp.yaruki > ma2Global.teki_bp.max_yaruki) {
            ma2Global.teki_bp.yaruki = ma2Global.teki_bp.max_yaruki;
        }
        // For example, max 80 with ratio E 0.25 heals 20. At yaruki 70 the sum 90 is capped to 80,
        // so the message reports 10.
        heal_amount = (int)(ma2Global.teki_bp.yaruki - before);
        show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name
                    + "のやる気が\n"
                    + heal_amount + "回復した！");
        show_hp();
        break;
    case BattleStep.mon_sa_change_attack_pow:
        mon_animator.SetTrigger("offense_up");
        ma2Global.waiting_for_monster_idle = true;
        break;
    case BattleStep.mon_sa_change_attack_pow_p:
        // The original ap is saved only when no restore is pending, so stacked boosts still
        // restore the value from before the first boost after the monster's next attack.
        if (!ma2Global.teki_bp.restore_ap_at_next_turn) {
            ma2Global.teki_bp.restore_ap_at_next_turn = true;
            ma2Global.teki_bp.saved_ap_for_next_turn = ma2Global.teki_bp.ap;
        }
        // ap is multiplied by the factor and the message shows the factor as a percentage, so ap
        // 20 with factor 1.5 becomes 30, shown as 150%.
        ma2Global.teki_bp.ap = ma2Global.teki_bp.ap * ma2Global.mc_monsters.inner[mon_ix].sa_change_attack_pow;
        show_msg(
            ma2Global.mc_monsters.inner[mon_ix].teki_name
            + "の攻撃力が\n"
            + ((int)(ma2Global.mc_monsters.inner[mon_ix].sa_change_attack_pow * 100)).ToString()
            + "%にアップした！");
        break;
    case BattleStep.mon_sa_ichika_bachika:
        mon_animator.SetTrigger("take_a_risk");
        ma2Global.waiting_for_monster_idle = true;
        break;
    case BattleStep.mon_sa_ichika_bachika_p:
        show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name
            + "は、\n「一か八か」攻撃をしかけようとしている！");
        // Gamble: ap is saved for restoring, then with even odds either set to 0 or multiplied by
        // sa_attack_n_bai. An ap of 0 makes the next attack show the gamble-failure message.
        ma2Global.teki_bp.ichikabachika = true;
        if (!ma2Global.teki_bp.restore_ap_at_next_turn) {
            ma2Global.teki_bp.restore_ap_at_next_turn = true;
            ma2Global.teki_bp.saved_ap_for_next_turn = ma2Global.teki_bp.ap;
        }
        if (UnityEngine.Random.value < 0.5) {
            ma2Global.teki_bp.ap = 0;
        } else {
            ma2Global.teki_bp.ap = ma2Global.teki_bp.ap * ma2Global.mc_monsters.inner[mon_ix].sa_attack_n_bai;
        }
        break;
    case BattleStep.mon_sa_kanashibari:
        mon_animator.SetTrigger("special_attack");
        play_se(m_se_poison);
        ma2Global.waiting_for_monster_idle = true;
        // The chance of freezing the cat equals sa_kanashibari, so 0.4 gives about 40%. When the
        // freeze succeeds, the monster takes another turn right after this step.
        if (UnityEngine.Random.value < ma2Global.mc_monsters.inner[mon_ix].sa_kanashibari) {
            neko_animator.SetTrigger("paralyze");
            ma2Global.neko_rec.bp.freeze_now = true;
        } else {
            ma2Global.neko_rec.bp.freeze_now = false;
        }
        break;
    case BattleStep.mon_sa_kanashibari_p:
        if (ma2Global.neko_rec.bp.freeze_now) {
            show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name + "は\n金縛りをかけた！");
        } else {
            show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name + "は、金縛りを\nかけようとして失敗した！");
        }
        break;
    case BattleStep.mon_sa_down_neko_ap:
        mon_animator.SetTrigger("special_attack");
        play_se(m_se_poison);
        ma2Global.waiting_for_monster_idle = true;
        neko_animator.SetTrigger("offense_down");
        break;
    case BattleStep.mon_sa_down_neko_ap_p:
        // ap loses the given fraction, so ap 20 with 0.25 drops to 15 and the message says 25%;
        // fractions above 1 are clamped to 0. The cut lasts until the cat's next attack ends or
        // the cat takes damage, both of which restore saved_ap.
        ma2Global.neko_rec.bp.ap -= ma2Global.neko_rec.bp.ap * ma2Global.mc_monsters.inner[mon_ix].sa_down_neko_ap;
        if (ma2Global.neko_rec.bp.ap < 0) {
            ma2Global.neko_rec.bp.ap = 0;
        }
        show_msg(ma2Global.neko_rec.name
            + "の攻撃力が\n"
            + ((int)(ma2Global.mc_monsters.inner[mon_ix].sa_down_neko_ap * 100)).ToString()
            + "%低下した！");
        break;
    case BattleStep.mon_sa_down_neko_dp:
        mon_animator.SetTrigger("special_attack");
        play_se(m_se_poison);
        ma2Global.waiting_for_monster_idle = true;
        neko_animator.SetTrigger("defense_down");
        break;
    case BattleStep.mon_sa_down_neko_dp_p:
        // dp loses the given fraction in the same way and is clamped at 0; monster_hit restores
        // saved_dp when the cat takes damage.
        ma2Global.neko_rec.bp.dp -= ma2Global.neko_rec.bp.dp * ma2Global.mc_monsters.inner[mon_ix].sa_down_neko_dp;
        if (ma2Global.neko_rec.bp.dp < 0) {
            ma2Global.neko_rec.bp.dp = 0;
        }
        show_msg(ma2Global.neko_rec.name
            + "の防御力が\n"
            + ((int)(ma2Global.mc_monsters.inner[mon_ix].sa_down_neko_dp * 100)).ToString()
            + "%低下した！");
        break;
    // The announcement names a pending gamble or power attack; the message's fade enters
    // mon_damage2neko.
    case BattleStep.mon_attacking:
        if (!is_alive()) {
            return;
        }
        if (ma2Global.teki_bp.ichikabachika) {
            show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name + "の\n「一か八か」攻撃！");
        } else if (ma2Global.teki_bp.restore_ap_at_next_turn) {
            show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name + "の\nパワー攻撃！");
        } else {
            show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name + "の攻撃");
        }
        break;
    case BattleStep.mon_damage2neko:
        mon_animator.SetTrigger("attack");
        // monster_hit clears this flag and advances the step when the monster's attack lands.
        ma2Global.waiting_for_monster_hit = true;
        // Damage is ap - dp + 0.5, truncated, with a floor of a tenth of ap, truncated. For ap 25
        // against dp 30, (int)(-4.5) is -4, which is below (int)2.5 = 2, so the cat takes 2.
        __damage_to_neko = (int)(ma2Global.teki_bp.ap - ma2Global.neko_rec.bp.dp + 0.5);
        if (__damage_to_neko < (int)(ma2Global.teki_bp.ap / 10f)) {
            __damage_to_neko = (int)(ma2Global.teki_bp.ap / 10f);
        }
        break;
    case BattleStep.mon_damage2neko_p:
        // A gamble that left ap at 0 shows its own failure message; any other zero-damage attack
        // reports that the cat was unharmed.
        if (__damage_to_neko > 0) {
            show_msg(ma2Global.neko_rec.name + "は\n"
                        + __damage_to_neko + "のダメージをくらった！");
            show_hp();
        } else if (ma2Global.teki_bp.ichikabachika) {
            show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name + "の\n「一か八か」攻撃が失敗！");
        } else {
            show_msg(ma2Global.neko_rec.name + "は\n平気だ！");
        }
        l_neko_damage.text = string.Empty;
        l_mon_damage.text     = string.Empty;
        break;
    // End steps start their result coroutines; the matching _w steps only hold until
    // game_next_step is called.
    case BattleStep.neko_win:
        StartCoroutine(show_win());
        break;
    case BattleStep.neko_win_i:
        show_itemget();
        break;
    case BattleStep.neko_win_w:
        show_ok_button();
        break;

    case BattleStep.neko_win_levelup:
        StartCoroutine(show_levelup());
        break;

    case BattleStep.neko_win_levelup_w:
        show_ok_button();
        break;

    case BattleStep.kaido_clear:
        StartCoroutine(show_kaido_clear());
        break;

    case BattleStep.kaido_clear_w:
        break;

    case BattleStep.neko_win_nakama:
        StartCoroutine(show_nakama());
        break;

    case BattleStep.neko_win_nakama_w:
        break;
    case BattleStep.neko_lose:
        StartCoroutine(show_lose());
        break;
    case BattleStep.neko_lose_w:
        break;

    case BattleStep.no_spow:
        StartCoroutine(show_no_spow());
        break;
    case BattleStep.no_spow_w:
        break;

    // Entering helper_choose does nothing itself; tap_on_help_btn opens the window before entering
    // it.
    case BattleStep.helper_choose:
        break;
    case BattleStep.helper_attacking:
        StartCoroutine(helper_attack());
        break;

    default:
        break;
    }
    cur_step = new_step;
}

//========================================================================
void game_next_step() {
//========================================================================
    switch (cur_step) {
    case BattleStep.kaido_walking:
        break;
    case BattleStep.neko_waiting_p:
        game_step(BattleStep.neko_waiting);
        break;
    case BattleStep.neko_waiting:
        break;
    case BattleStep.neko_running_p:
        // Escape chance is cat luck / (nige_C × monster luck), so luck 10 against 10 with nige_C 2
        // gives 0.5. A failed escape still uses up the player's action.
        double nige_prob = ma2Global.neko_rec.bp.luck / (ma2Global.mc_battle_params.nige_C * ma2Global.teki_bp.luck);
        if (UnityEngine.Random.value < nige_prob) {
            game_step(BattleStep.neko_running);
        } else {
            game_step(BattleStep.neko_runfail_p);
        }
        break;
    case BattleStep.neko_running:
        ma2Global.final_battle_result_is_win = false;
        return_to_caller_or_show_kaido_clear();
        break;
    case BattleStep.neko_runfail_p:
        neko_attack_finished();
        break;
    case BattleStep.neko_attacking:
        game_step(BattleStep.neko_attacking_p);
        break;
    // After an attack: hide the circle and hit effects, undo any boost or gamble on the cat's ap,
    // then reset ap to saved_ap, which also ends any lowering by the monster.
    case BattleStep.neko_attacking_p:
        ma2Global.show_attack_circle = false;
        g_mon_damage_effect.SetActive(false);
        g_kaisin_moji.SetActive(false);
        g_kiseki_moji.SetActive(false);
        if (ma2Global.neko_rec.bp.restore_ap_at_next_turn) {
            ma2Global.neko_rec.bp.ap = ma2Global.neko_rec.bp.saved_ap_for_next_turn;
            ma2Global.neko_rec.bp.restore_ap_at_next_turn = false;
        }
        ma2Global.neko_rec.bp.ichikabachika = false;
        ma2Global.neko_rec.bp.ap = ma2Global.neko_rec.bp.saved_ap;
        neko_attack_finished();
        break;
    case BattleStep.neko_healing:
        game_step(BattleStep.neko_healing_p);
        break;
    case BattleStep.neko_healing_p:
        neko_attack_finished();
        break;
    case BattleStep.mon_running:
        ma2Global.final_battle_result_is_win = true;
        return_to_caller_or_show_kaido_clear();
        break;
    case BattleStep.mon_healing:
        game_step(BattleStep.mon_healing_p);
        break;
    // After the monster heals or uses a special skill, the turn passes back to the player.
    case BattleStep.mon_healing_p:
        neko_attack_start();
        break;
    case BattleStep.mon_sa_change_attack_pow:
        game_step (BattleStep.mon_sa_change_attack_pow_p);
        break;
    case BattleStep.mon_sa_change_attack_pow_p:
        neko_attack_start();
        break;
    case BattleStep.mon_sa_ichika_bachika:
        game_step (BattleStep.mon_sa_ichika_bachika_p);
        break;
    case BattleStep.mon_sa_ichika_bachika_p:
        neko_attack_start();
        break;
    case BattleStep.mon_sa_kanashibari:
        game_step (BattleStep.mon_sa_kanashibari_p);
        break;
    case BattleStep.mon_sa_kanashibari_p:
        if (ma2Global.neko_rec.bp.freeze_now) {
            monster_turn(); // 主人公を石化させた敵のターンは、ふつうに攻撃しない
        } else {
            neko_attack_start();
        }
        break;
    case BattleStep.mon_sa_down_neko_ap:
        game_step (BattleStep.mon_sa_down_neko_ap_p);
        break;
    case BattleStep.mon_sa_down_neko_ap_p:
        neko_attack_start();
        break;
    case BattleStep.mon_sa_down_neko_dp:
        game_step (BattleStep.mon_sa_down_neko_dp_p);
        break;
    case BattleStep.mon_sa_down_neko_dp_p:
        neko_attack_start();
        break;
    case BattleStep.mon_attacking:
        game_step (BattleStep.mon_damage2neko);
        break;
    case BattleStep.mon_damage2neko:
        game_step (BattleStep.mon_damage2neko_p);
        break;
    // After the monster's attack, its boosted or gambled ap is restored, the gamble flag and the
    // cat's freeze are cleared, and the player's turn starts.
    case BattleStep.mon_damage2neko_p:
        g_neko_damage_effect.SetActive(false);
        if (ma2Global.teki_bp.restore_ap_at_next_turn) {
            ma2Global.teki_bp.ap = ma2Global.teki_bp.saved_ap_for_next_turn;
            ma2Global.teki_bp.restore_ap_at_next_turn = false;
        }
        ma2Global.teki_bp.ichikabachika = false;
        ma2Global.neko_rec.bp.freeze_now = false;
        neko_attack_start();
        break;
    case BattleStep.neko_win:
        game_step(BattleStep.neko_win_i);
        break;
    case BattleStep.neko_win_i:
        game_step(BattleStep.neko_win_w);
        break;
    // Experience is added to both the saved total and this dungeon's tally. Only the first table
    // row at the next level is checked, so a battle raises at most one level. For example, level 3
    // with 210 exp against a level 4 threshold of 200 levels up.
    case BattleStep.neko_win_w:
        g_result_win.SetActive(false);
        ma2Global.pref.neko_exp += ma2Global.mc_monsters.inner[mon_ix].exp;
        ma2Global.neko_exp_in_this_dngn += ma2Global.mc_monsters.inner[mon_ix].exp;
        for (int ix = 0; ix < ma2Global.mc_nekos.inner.Length; ix ++) {
            if (ma2Global.mc_nekos.inner[ix].level == ma2Global.pref.neko_level + 1) {
                if (ma2Global.pref.neko_exp >= ma2Global.mc_nekos.inner[ix].exp) {
                    game_step(BattleStep.neko_win_levelup);
                    return;
                }
                break;
            }
        }
        check_random_nakama();
        break;
    case BattleStep.neko_win_levelup:
        game_step(BattleStep.neko_win_levelup_w);
        break;
    case BattleStep.neko_win_levelup_w:
        g_result_levelup.SetActive(false);
        check_random_nakama();
        break;
    case BattleStep.kaido_clear:
        game_step(BattleStep.kaido_clear_w);
        break;
    case BattleStep.kaido_clear_w:
        return_to_caller();
        break;
    case BattleStep.neko_win_nakama:
        game_step(BattleStep.neko_win_nakama_w);
        break;
    case BattleStep.neko_win_nakama_w:
        g_result_nakama.SetActive(false);
        ma2Global.final_battle_result_is_win = true;
        return_to_caller_or_show_kaido_clear();
        break;
    case BattleStep.neko_lose:
        game_step(BattleStep.neko_lose_w);
        break;
    case BattleStep.neko_lose_w:
        ma2Global.final_battle_result_is_win = false;
        return_to_caller_or_show_kaido_clear();
        break;

    case BattleStep.no_spow:
        game_step(BattleStep.no_spow_w);
        break;
    case BattleStep.no_spow_w:
        ma2Global.final_battle_result_is_win = false;
        return_to_caller_or_show_kaido_clear();
        break;
    case BattleStep.helper_choose:
        break;
    // Using a helper removes it: its slot becomes 0 (empty), the helper count drops, and the use
    // counts as the player's action.
    case BattleStep.helper_attacking:
        ma2Global.pref.n_helpers--;
        ma2Global.pref.helpers[g_cur_selected_helper_ix] = 0;
        hide_msg();
        neko_attack_finished();
        show_hp();
        break;
    default:
        break;
    }
}

//========================================================================
void check_random_nakama() {
//========================================================================
    if (!ma2Global.g_battle_is_kaido
        && ma2Global.pref.mon_count[ma2Global.mc_monsters.inner[mon_ix].teki_number] <= 0
        && ((UnityEngine.Random.value < ma2Global.mc_monsters.inner[mon_ix].nakama / 100.0) || (ma2Global.DEBUG_NOW == 1))) {
        // Recruiting happens only outside kaido, only for a monster whose mon_count is 0 or less,
        // and with chance nakama / 100, so 5 means 5%. DEBUG_NOW equal to 1 forces it.
        game_step(BattleStep.neko_win_nakama);
    } else {
        ma2Global.final_battle_result_is_win = true;
        return_to_caller_or_show_kaido_clear();
    }
}

//========================================================================
void return_to_caller_or_show_kaido_clear() {
//========================================================================
    if (ma2Global.g_battle_is_kaido
    && ma2Global.final_battle_result_is_win
    && ma2Global.pref.spow > 0
    && ma2Global.g_kaido_battle_stage_ix + 1 >= ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_n_stages) {
            // The kaido clear screen appears only for a win with force left on the last stage, for
            // example stage_ix 4 of 5 stages.
            game_step(BattleStep.kaido_clear);
    } else {
        // Every other outcome fades out and leaves through do_return_to_caller.
        return_to_caller();
    }
}

//========================================================================
void update_texts()
{
//========================================================================
    if (ld_spow != ma2Global.pref.spow) {
        // The force badge sprite changes only when the count crosses 10, for example from 10 down
        // to 9, while the label is rewritten on any change.
        if (ma2Global.pref.spow < 10) {
            if (ld_spow >= 10) {
                spr_spow.spriteName = "base_taikyu_2";
            }
        } else {
            if (ld_spow < 10) {
                spr_spow.spriteName = "base_taikyu_1";
            }
        }
        tx_spow.text =  ma2Global.pref.spow.ToString("#,0");
    }
    ld_spow = ma2Global.pref.spow;
}

//========================================================================
void Update() {
//========================================================================
    if (g_pause_was_pressed && !g_fadeout_now && m_pause_button.activeSelf) {
        // Pause is applied only when requested, with no fade running and the pause button visible.
        // timeScale 0 halts WaitForSeconds and the scaled tweens, and tap_on_attack_area ignores
        // taps.
        g_pause_was_pressed = false;
        Time.timeScale = 0;
        iTween.Pause();
        m_pause_panel.SetActive(true);
    }

    update_texts();

    if (attacking_time) {
        double attack_time = Time.time - attack_start_time;
        // The percentage label ramps over 0.3 s, so 0.15 s shows 0.5. Then the attack animation is
        // picked using the same thresholds as the damage tiers.
        double p = attack_time / 0.3;
        if (p > 1) {
            p = 1;
        }
        battle_camera_script.set_persentage_label((float)p);

        if (p >= 1) {
            attacking_time = false;
            if (ma2Global.ac_persentage <= 0) {
                neko_animator.SetTrigger("no_attack");
            } else if (ma2Global.ac_persentage < ma2Global.mc_battle_params.normal_ratio_max) {
                neko_animator.SetTrigger("attack");
            } else if (ma2Global.ac_persentage < ma2Global.mc_battle_params.kaisin_ratio_max) {
                neko_animator.SetTrigger("attack_critical");
            } else {
                neko_animator.SetTrigger("attack_critical2");
            }
            ma2Global.waiting_for_neko_attack_anim = true;
            __waiting_for_hash_change = true;
        }
    } else if (__waiting_for_hash_change) {
        //Layer Nameを指定して、レイヤーのインデックスを取得
        int LayNum = neko_animator.GetLayerIndex("Base Layer");
        //取得したレイヤーから、再生中のステートのハッシュを取得
        int stateHash = neko_animator.GetCurrentAnimatorStateInfo(LayNum).fullPathHash;
        // From this change on, the next branch can wait for a real return to idle.
        if (stateHash != baselayer_idle_hash) {
            __waiting_for_hash_change = false;
            // ma2Global.waiting_for_neko_attack_animを待つため、ここでは「waiting_for_neko_attack_anim = false」としない
        }
    } else if (ma2Global.waiting_for_neko_attack_anim
            || ma2Global.waiting_for_neko_idle) {
        // The else-if chain handles one kind of wait per frame, in priority order. The attack flag
        // is not cleared here; it is cleared when game_next_step enters neko_attacking_p.
        if (neko_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == baselayer_idle_hash) {
            ma2Global.waiting_for_neko_idle = false;
            game_next_step();
        }
    } else if (ma2Global.waiting_for_monster_idle) {
        // Monster heals and special skills advance once the monster's animator is back in idle.
        if (mon_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == baselayer_idle_hash) {
            ma2Global.waiting_for_monster_idle = false;
            game_next_step();
        }
    } else if (cur_step == BattleStep.neko_waiting && !ma2Global.waiting_for_neko_attack_anim) {
        double wait_time = Time.time - waiting_for_attack_start_time;
        // After ten seconds the attack runs automatically, as if the area had been tapped.
        if (wait_time >= 10) { // 10秒経ったら自動攻撃
            tap_on_attack_area();
        } else {
            // The countdown shows whole seconds, so 3.4 s elapsed shows "7" (6.6 rounded). With
            // under 2.5 s left, the battle area turns red.
            wait_time = 10 - wait_time;
            l_remain_sec.text = wait_time.ToString("0");

            if (wait_time < 2.5) {
                set_battle_field_to_red();
            }
        }
    }
}

//========================================================================
void set_battle_field_to_white() {
//========================================================================
    if (now_battle_field_is_white) {
        // Returns the battle area to white after the red warning; it writes the colour only on a
        // change.
        return;
    }
    now_battle_field_is_white = true;
    m_battle_area_sprite_renderer.color = new Color (1, 1, 1, 1);
}

//========================================================================
void set_battle_field_to_red() {
//========================================================================
    if (!now_battle_field_is_white) {
        // Tints the battle area red as the ten-second warning; the flag keeps this to one colour
        // write.
        return;
    }
    now_battle_field_is_white = false;
    m_battle_area_sprite_renderer.color = new Color (1, 0.7f, 0.7f, 1);
}

//========================================================================
public void tap_on_attack_area() {
//========================================================================
    if (Time.timeScale == 0) {
        return;
    }
    set_battle_field_to_white();
    if (cur_step != BattleStep.neko_waiting) {
        return;
    }

    if (!ma2Global.waiting_for_neko_attack_anim) {
        l_remain_sec.text = string.Empty;
        battle_camera_script.stop_circle();
        game_step(BattleStep.neko_attacking);
    }
}

//========================================================================
IEnumerator wait_then_next_step(float secs) {
//========================================================================
    yield return new WaitForSeconds(secs);
    game_next_step();
}

//========================================================================
public void tap_on_run_btn() {
//========================================================================
    ma2Global.sound_se_click();
    // Run is accepted only in neko_waiting; input is disabled before the escape is announced.
    if (cur_step != BattleStep.neko_waiting) {
        return;
    }
    ma2Global.show_attack_circle = false;
    enable_disable_player_touch(false);
    game_step(BattleStep.neko_running_p);
}

//========================================================================
public void tap_on_heal_btn() {
//========================================================================
    ma2Global.sound_se_click();
    // Heal is accepted only in neko_waiting; the button itself is enabled only when yaruki is
    // below max and a heal item is left.
    if (cur_step != BattleStep.neko_waiting) {
        return;
    }
    ma2Global.show_attack_circle = false;
    enable_disable_player_touch(false);
    game_step(BattleStep.neko_healing);
}

//========================================================================
BattleStep get_helpers_skill(int helper_ix) {
//========================================================================
    int helper_mon_ix = ma2Global.pref.helpers[helper_ix] - 1;
    if (ma2Global.mc_monsters.inner[helper_mon_ix].sa_yaruki_kaifuku > 0) {
        return BattleStep.mon_healing;
    }
    if (ma2Global.mc_monsters.inner[helper_mon_ix].sa_change_attack_pow > 0) {
        return BattleStep.mon_sa_change_attack_pow;
    }
    if (ma2Global.mc_monsters.inner[helper_mon_ix].sa_attack_n_bai > 0) {
        return BattleStep.mon_sa_ichika_bachika;
    }
    if (ma2Global.mc_monsters.inner[helper_mon_ix].sa_kanashibari > 0) {
        return BattleStep.mon_sa_kanashibari;
    }
    if (ma2Global.mc_monsters.inner[helper_mon_ix].sa_down_neko_ap > 0) {
        return BattleStep.mon_sa_down_neko_ap;
    }
    if (ma2Global.mc_monsters.inner[helper_mon_ix].sa_down_neko_dp > 0) {
        return BattleStep.mon_sa_down_neko_dp;
    }
    return BattleStep.mon_attacking;
}

//========================================================================
string get_helpers_skill_text(int helper_ix) {
//========================================================================
    int helper_mon_ix = ma2Global.pref.helpers[helper_ix] - 1;
    // The description follows the same skill choice and shows ratios as whole percentages, so 0.3
    // appears as 30.
    switch (get_helpers_skill(helper_ix)) {
    case BattleStep.mon_healing:
        return ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
            + "\nプレイヤーのやる気を"
            + ((int)(ma2Global.mc_monsters.inner[helper_mon_ix].sa_yaruki_kaifuku * 100)).ToString()
            + "%回復";
    case BattleStep.mon_sa_change_attack_pow:
        return ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
            + "\nプレイヤーの攻撃力を"
            + ((int)(ma2Global.mc_monsters.inner[helper_mon_ix].sa_change_attack_pow * 100)).ToString()
            + "%にする";
    case BattleStep.mon_sa_ichika_bachika:
        return ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
            + "\nプレイヤーの攻撃力を一か八か"
            + ((int)(ma2Global.mc_monsters.inner[helper_mon_ix].sa_attack_n_bai * 100)).ToString()
            + "%に";
    case BattleStep.mon_sa_kanashibari:
        return ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
            + "\n敵に金縛りをかける";
    case BattleStep.mon_sa_down_neko_ap:
        return ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
            + "\n敵の攻撃力を"
            + ((int)(ma2Global.mc_monsters.inner[helper_mon_ix].sa_down_neko_ap * 100)).ToString()
            + "%下げる";
    case BattleStep.mon_sa_down_neko_dp:
        return ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
            + "\n敵の防御力を"
            + ((int)(ma2Global.mc_monsters.inner[helper_mon_ix].sa_down_neko_dp * 100)).ToString()
            + "%下げる";
    case BattleStep.mon_attacking:
        return ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
            + "\nふつうに攻撃する";
    }
    return string.Empty;
}

//========================================================================
void setup_helper_icon(int helper_ix, GameObject helper_icon) {
//========================================================================
    if (ma2Global.pref.helpers[helper_ix] > 0) {
        g_cur_selected_helper_ix = helper_ix;
        helper_icon.SetActive(true);
        UISprite uis = helper_icon.GetComponent<UISprite>();
        string sp = ma2Utils.get_monster_sprite_name(ma2Global.pref.helpers[g_cur_selected_helper_ix]);
        helper_icon.GetComponent<UIButton>().normalSprite = sp;
        uis.spriteName = sp;
        UIRect icon_rect = helper_icon.GetComponent<UISprite>().GetComponent<UIRect>();
        UIRect selected_rect = g_helper_selected.GetComponent<UISprite>().GetComponent<UIRect>();
        selected_rect.transform.localPosition = icon_rect.transform.localPosition;
        show_msg(get_helpers_skill_text(helper_ix), true);
    } else {
        helper_icon.SetActive(false);
    }
}

//========================================================================
public void tap_on_help_btn() {
//========================================================================
    ma2Global.sound_se_click();
    if (cur_step != BattleStep.neko_waiting) {
        return;
    }
    ma2Global.show_attack_circle = false;
    enable_disable_player_touch(false);
    g_helper_window.SetActive (true);
    game_step(BattleStep.helper_choose);
    // Slots are set up from 4 down to 0, so the lowest filled slot ends up selected and its
    // description is the one left showing.
    setup_helper_icon(4, g_helper_h5);
    setup_helper_icon(3, g_helper_h4);
    setup_helper_icon(2, g_helper_h3);
    setup_helper_icon(1, g_helper_h2);
    setup_helper_icon(0, g_helper_h1);
}

//========================================================================
public void tap_on_helper_attack_button() {
//========================================================================
    ma2Global.sound_se_click();
    // Confirming is accepted only in helper_choose; the helper_attacking step starts the
    // helper_attack coroutine.
    if (cur_step != BattleStep.helper_choose) {
        return;
    }

    g_helper_window.SetActive (false);
    game_step(BattleStep.helper_attacking);
}

//========================================================================
public void tap_on_helper_return_button() {
//========================================================================
    ma2Global.sound_se_click();
    if (cur_step != BattleStep.helper_choose) {
        return;
    }

    g_helper_window.SetActive (false);
    // Hides the still description and goes back to neko_waiting, which restarts the circle and the
    // auto-attack timer.
    hide_msg();
    game_step(BattleStep.neko_waiting);
}

//========================================================================
public void tap_on_helper_1_button() {
//========================================================================
    ma2Global.sound_se_click();
    // Each slot button reselects its slot and updates the description in place.
    setup_helper_icon(0, g_helper_h1);
}

//========================================================================
public void tap_on_helper_2_button() {
//========================================================================
    ma2Global.sound_se_click();
    setup_helper_icon(1, g_helper_h2);
}

//========================================================================
public void tap_on_helper_3_button() {
//========================================================================
    ma2Global.sound_se_click();
    setup_helper_icon(2, g_helper_h3);
}

//========================================================================
public void tap_on_helper_4_button() {
//========================================================================
    ma2Global.sound_se_click();
    setup_helper_icon(3, g_helper_h4);
}

//========================================================================
public void tap_on_helper_5_button() {
//========================================================================
    ma2Global.sound_se_click();
    setup_helper_icon(4, g_helper_h5);
}

//========================================================================
IEnumerator helper_attack() {
//========================================================================
    hide_msg();
    // The helper prefab sits next to the monster prefab, so pic_num 12 loads
    // "battle/monster012/helper012".
    int helper_mon_ix = ma2Global.pref.helpers[g_cur_selected_helper_ix] - 1;
    string monster_name = "monster" + ma2Global.mc_monsters.inner[helper_mon_ix].pic_num.ToString ("D3");
    string helper_name = "helper" + ma2Global.mc_monsters.inner[helper_mon_ix].pic_num.ToString ("D3");
    GameObject helper_prefab = Resources.Load<GameObject> (
        "battle/" + monster_name + "/" + helper_name);
    helper_obj = UnityEngine.Object.Instantiate(helper_prefab) as GameObject;

    helper_obj.transform.parent = helper_parent.transform;
    helper_obj.transform.position = new Vector3(-0.2561886f, 0.2046377f, 0);
    helper_animator = helper_obj.GetComponent<Animator> ();
    change_color_of_all_child_sprite(helper_obj, ma2Global.mc_monsters.inner[helper_mon_ix].col);
    flip_sprite(helper_parent);
    helper_obj.transform.position = new Vector3(0.2561886f, 0.2046377f, 0);
    neko_animator.SetTrigger("step_back");
    // Waits frame by frame for the cat to finish stepping back into its idle2 state, then for the
    // helper's entry animation to reach idle.
    while(neko_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != baselayer_neko_idle2_hash) {
        yield return null;
    }
    helper_animator.SetTrigger("frame_in");

    while(helper_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != baselayer_idle_hash) {
        yield return null;
    }

    switch (get_helpers_skill(g_cur_selected_helper_ix)) {
    case BattleStep.mon_healing:
        helper_animator.SetTrigger("special_attack");
        neko_animator.SetTrigger("heal");
        play_se(m_se_hp_refull);
        while(helper_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != baselayer_idle_hash) {
            yield return null;
        }
        show_msg(ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
            + "が\nプレイヤーのやる気を"
            + ((int)(ma2Global.mc_monsters.inner[helper_mon_ix].sa_yaruki_kaifuku * 100)).ToString()
            + "%回復！", true);
        // Adds a fraction of the current yaruki, not of max, so 40 with 0.5 becomes 60, capped at
        // max.
        ma2Global.neko_rec.bp.yaruki += ma2Global.neko_rec.bp.yaruki * ma2Global.mc_monsters.inner[helper_mon_ix].sa_yaruki_kaifuku;
        if (ma2Global.neko_rec.bp.yaruki < 0) {
            ma2Global.neko_rec.bp.yaruki = 0;
        }
        if (ma2Global.neko_rec.bp.yaruki > ma2Global.neko_rec.bp.max_yaruki) {
            ma2Global.neko_rec.bp.yaruki = ma2Global.neko_rec.bp.max_yaruki;
        }
        show_hp();
        break;
    case BattleStep.mon_sa_change_attack_pow:
        helper_animator.SetTrigger("special_attack");
        neko_animator.SetTrigger("offense_up");
        while(helper_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != baselayer_idle_hash) {
            yield return null;
        }
        show_msg(ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
            + "が\nプレイヤーの攻撃力を"
            + ((int)(ma2Global.mc_monsters.inner[helper_mon_ix].sa_change_attack_pow * 100)).ToString()
            + "%向上！", true);
        // Saves the cat's ap for restoring after its next attack, then adds the factor's share, so
        // ap 20 with 0.5 becomes 30.
        if (!ma2Global.neko_rec.bp.restore_ap_at_next_turn) {
            ma2Global.neko_rec.bp.restore_ap_at_next_turn = true;
            ma2Global.neko_rec.bp.saved_ap_for_next_turn = ma2Global.neko_rec.bp.ap;
        }
        ma2Global.neko_rec.bp.ap += ma2Global.neko_rec.bp.ap * ma2Global.mc_monsters.inner[helper_mon_ix].sa_change_attack_pow;
        if (ma2Global.neko_rec.bp.ap < 0) {
            ma2Global.neko_rec.bp.ap = 0;
        }
        break;
    case BattleStep.mon_sa_ichika_bachika:
        helper_animator.SetTrigger("special_attack");
        neko_animator.SetTrigger("take_a_risk");
        while(helper_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != baselayer_idle_hash) {
            yield return null;
        }
        show_msg(ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
            + "が\nプレイヤーに「一か八か」をかけた！", true);
        // The cat's gamble mirrors the monster's: ap is saved, then set to 0 or multiplied with
        // even odds, and the flag changes the next attack announcement.
        ma2Global.neko_rec.bp.ichikabachika = true;
        if (!ma2Global.neko_rec.bp.restore_ap_at_next_turn) {
            ma2Global.neko_rec.bp.restore_ap_at_next_turn = true;
            ma2Global.neko_rec.bp.saved_ap_for_next_turn = ma2Global.neko_rec.bp.ap;
        }
        if (UnityEngine.Random.value < 0.5) {
            ma2Global.neko_rec.bp.ap = 0;
        } else {
            ma2Global.neko_rec.bp.ap = ma2Global.neko_rec.bp.ap * ma2Global.mc_monsters.inner[helper_mon_ix].sa_attack_n_bai;
        }
        break;
    case BattleStep.mon_sa_kanashibari:
        helper_animator.SetTrigger("special_attack");
        play_se(m_se_poison);
        // A frozen monster skips its next turn in neko_attack_finished, and the cat's next hit
        // thaws it in neko_hit.
        if (UnityEngine.Random.value < ma2Global.mc_monsters.inner[helper_mon_ix].sa_kanashibari) {
            mon_animator.SetTrigger("paralyze");
            ma2Global.teki_bp.freeze_now = true;
        } else {
            ma2Global.teki_bp.freeze_now = false;
        }
        while(helper_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != baselayer_idle_hash) {
            yield return null;
        }
        if (ma2Global.teki_bp.freeze_now) {
            show_msg(ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
                + "が\n敵に金縛りをかけた！", true);
        } else {
            show_msg(ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
                + "が\n金縛りに失敗！", true);
        }
        break;
    case BattleStep.mon_sa_down_neko_ap:
        helper_animator.SetTrigger("special_attack");
        play_se(m_se_poison);
        mon_animator.SetTrigger("offense_down");
        while(helper_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != baselayer_idle_hash) {
            yield return null;
        }
        // The monster's ap loses the fraction until it next takes damage, when neko_hit restores
        // saved_ap.
        ma2Global.teki_bp.ap -= ma2Global.teki_bp.ap * ma2Global.mc_monsters.inner[helper_mon_ix].sa_down_neko_ap;
        if (ma2Global.teki_bp.ap < 0) {
            ma2Global.teki_bp.ap = 0;
        }
        show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name
            + "の攻撃力が\n"
            + ((int)(ma2Global.mc_monsters.inner[helper_mon_ix].sa_down_neko_ap * 100)).ToString()
            + "%低下した！", true);
        break;
    case BattleStep.mon_sa_down_neko_dp:
        helper_animator.SetTrigger("special_attack");
        play_se(m_se_poison);
        mon_animator.SetTrigger("defense_down");
        while(helper_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != baselayer_idle_hash) {
            yield return null;
        }
        // The monster's dp loses the fraction in the same way, which raises the damage of every
        // hit until the monster is hit and neko_hit restores saved_dp.
        ma2Global.teki_bp.dp -= ma2Global.teki_bp.dp * ma2Global.mc_monsters.inner[helper_mon_ix].sa_down_neko_dp;
        if (ma2Global.teki_bp.dp < 0) {
            ma2Global.teki_bp.dp = 0;
        }
        show_msg(ma2Global.mc_monsters.inner[mon_ix].teki_name
            + "の防御力が\n"
            + ((int)(ma2Global.mc_monsters.inner[helper_mon_ix].sa_down_neko_dp * 100)).ToString()
            + "%低下した！", true);
        break;
    case BattleStep.mon_attacking:
    default:
        show_msg(ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
            + "が\n攻撃した！", true);
        helper_animator.SetTrigger("attack");
        // Helper damage is the helper's own table attack power minus the monster's dp, rounded, at
        // least 1, so 30 against dp 12 gives 18. helper_hit applies it and reports it.
        __damage_to_monster = (int)(ma2Global.mc_monsters.inner[helper_mon_ix].attack_pow - ma2Global.teki_bp.dp + 0.5);
        if (__damage_to_monster < 1) {
            __damage_to_monster = 1;
        }
        while(helper_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != baselayer_idle_hash) {
            yield return null;
        }
        break;
    }

    // The helper leaves and the cat steps forward. waiting_for_neko_idle lets Update call
    // game_next_step from helper_attacking once the cat is idle, and the helper object is
    // destroyed half a second later.
    helper_animator.SetTrigger("frame_out");
    while(helper_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != baselayer_idle2_hash) {
        yield return null;
    }
    neko_animator.SetTrigger("step_forward");
    ma2Global.waiting_for_neko_idle = true;
    UnityEngine.Object.Destroy(this.helper_obj, 0.5f);
}

// 状態別動作
//========================================================================
public void neko_SE_threat() {
//========================================================================
    play_se (m_se_cat_threat);
    // Besides the sound effect, this stops the looping walk sound.
    m_se_player_walk.Stop();
}

//========================================================================
public void neko_SE_jump() {
//========================================================================
    play_se (m_se_jump);
}

//========================================================================
public void neko_SE_katana() {
//========================================================================
    play_se (m_se_katana);
}

//========================================================================
public void neko_SE_kaisin() {
//========================================================================
    play_se (m_se_kaisin);
}

//========================================================================
public void neko_hit() {
//========================================================================
    if (ma2Global.teki_bp.freeze_now) {
        // A hit thaws a frozen monster. Damage is subtracted and clamped at 0, all four monster
        // stats are restored from their saved copies, and the flash and damage number appear. The
        // step is advanced by Update, not here.
        mon_animator.SetTrigger("defrost");
        ma2Global.teki_bp.freeze_now = false;
    }
    if (__damage_to_monster > 0) {
        mon_animator.SetTrigger("damage");
        g_mon_damage_effect.SetActive(true);
        g_mon_damage_effect_tweener.ResetToBeginning();
        g_mon_damage_effect_tweener.PlayForward();
        ma2Global.teki_bp.yaruki -= __damage_to_monster;
        if (ma2Global.teki_bp.yaruki < 0) {
            ma2Global.teki_bp.yaruki = 0;
        }
        ma2Global.teki_bp.ap    = ma2Global.teki_bp.saved_ap;
        ma2Global.teki_bp.dp    = ma2Global.teki_bp.saved_dp;
        ma2Global.teki_bp.quick = ma2Global.teki_bp.saved_quick;
        ma2Global.teki_bp.luck  = ma2Global.teki_bp.saved_luck;
        show_hp();

        l_neko_damage.text = string.Empty;
        l_mon_damage.text     = "-" + __damage_to_monster;
        play_se(m_se_ma2_display);
        t_full_flash_white.SetActive(true);
        t_full_flash_white_tweener.ResetToBeginning();
        t_full_flash_white_tweener.PlayForward();

        if (__damage_to_monster_is_kaisin) {
            g_kaisin_moji.SetActive(true);
        }
        if (__damage_to_monster_is_kiseki) {
            g_kiseki_moji.SetActive(true);
        }
    } else {
        l_neko_damage.text = string.Empty;
        l_mon_damage.text     = string.Empty;
    }
}

//========================================================================
public void monster_hit() {
//========================================================================
    if (ma2Global.neko_rec.bp.freeze_now) {
        // A frozen cat thaws when it is struck.
        neko_animator.SetTrigger("defrost");
        ma2Global.neko_rec.bp.freeze_now = false;
    }
    // The step advances into mon_damage2neko_p before the damage below is subtracted, so that
    // step's show_hp runs first, and the show_hp call below brings the bar up to date.
    if (ma2Global.waiting_for_monster_hit) {
        ma2Global.waiting_for_monster_hit = false;
        game_next_step();
    }
    if (__damage_to_neko > 0) {
        neko_animator.SetTrigger("damage");
        g_neko_damage_effect.SetActive(true);
        g_neko_damage_effect_tweener.ResetToBeginning();
        g_neko_damage_effect_tweener.PlayForward();
        ma2Global.neko_rec.bp.yaruki -= __damage_to_neko;
        if (ma2Global.neko_rec.bp.yaruki < 0) {
            ma2Global.neko_rec.bp.yaruki = 0;
        }
        // Taking damage restores the cat's ap, dp, quick and luck from their saved copies, which
        // ends any lowering by the monster.
        ma2Global.neko_rec.bp.ap    = ma2Global.neko_rec.bp.saved_ap;
        ma2Global.neko_rec.bp.dp    = ma2Global.neko_rec.bp.saved_dp;
        ma2Global.neko_rec.bp.quick = ma2Global.neko_rec.bp.saved_quick;
        ma2Global.neko_rec.bp.luck  = ma2Global.neko_rec.bp.saved_luck;
        show_hp();

        l_neko_damage.text = "-" + __damage_to_neko;
        l_mon_damage.text     = string.Empty;

        play_se(m_se_ma2_damage);
        t_full_flash_red.SetActive(true);
        t_full_flash_red_tweener.ResetToBeginning();
        t_full_flash_red_tweener.PlayForward();
    } else {
        l_neko_damage.text = string.Empty;
        l_mon_damage.text     = string.Empty;
    }
}

//========================================================================
public void helper_hit() {
//========================================================================
    neko_hit();
    // Applies the helper's damage through neko_hit and reports it as a still message, which does
    // not advance the step.
    int helper_mon_ix = ma2Global.pref.helpers[g_cur_selected_helper_ix] - 1;
    show_msg(ma2Global.mc_monsters.inner[helper_mon_ix].teki_name
            + "が\n"
            + __damage_to_monster
            + "のダメージを与えた！", true);
}

//========================================================================
public void debug_kaidou_finish() {
//========================================================================
    ma2Global.neko_rec.bp.yaruki = ma2Global.neko_rec.bp.max_yaruki;
    if (ma2Global.pref.spow < 1) {
        ma2Global.pref.spow = 1;
    }
    ma2Global.teki_bp.yaruki = 0;
    ma2Global.g_kaido_battle_stage_ix = ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_n_stages - 1;
    show_hp();
}

//========================================================================
public void b_return_to_develop_scene() {
//========================================================================
    ma2Global.sound_se_click();
    // Same refill without moving the stage, so the next is_alive check ends the battle as a win.
    ma2Global.neko_rec.bp.yaruki = ma2Global.neko_rec.bp.max_yaruki;
    if (ma2Global.pref.spow < 1) {
        ma2Global.pref.spow = 1;
    }
    ma2Global.teki_bp.yaruki = 0;
    show_hp();
}

//========================================================================
void return_to_caller() {
//========================================================================
    StartCoroutine(do_return_to_caller());
}

//========================================================================
IEnumerator do_return_to_caller() {
//========================================================================
    CameraFadeScript.FadeOut();
    // Fades out for one second before choosing the next scene.
    g_fadeout_now = true;
    yield return new WaitForSeconds(1f);

    if (ma2Global.g_battle_is_kaido) {
        // A kaido win with force left moves to the next stage, and if stages remain the battle
        // scene is reloaded for the next fight.
        if (ma2Global.final_battle_result_is_win && ma2Global.pref.spow > 0) {
            ma2Global.g_kaido_battle_stage_ix ++;
            if (ma2Global.g_kaido_battle_stage_ix >= ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_n_stages) {
                // When the kaido is finished, index 53 loads the description scene in final_town
                // mode. Indexes below 54 move the castle on and set the syukuba_can_go entry at
                // major_num, then the previous scene is loaded.
                if (ma2Global.g_kaido_battle_ix == 53) {
                    ma2Global.m_desc_mode = ma2Global.DescMode.final_town;
                    SceneManager.LoadScene("scn_desc");
                } else {
                    if (ma2Global.g_kaido_battle_ix < 54) {
                        ma2Global.move_castle_to_next_town = true;
                        ma2Global.pref.syukuba_can_go[ma2Global.pref.major_num] = true;
                    }
                    switch (ma2Global.prev_scene) {
                    case ma2Global.MyScene.route:
                        SceneManager.LoadScene("scn_route");
                        break;
                    case ma2Global.MyScene.dev:
                        SceneManager.LoadScene("scn_develop");
                        break;
                    default:
                        SceneManager.LoadScene("scn_map");
                        break;
                    }
                }
            } else {
                SceneManager.LoadScene ("scn_battle");
            }
        } else {
            // A kaido loss or escape returns to the scene the battle came from, with the map as
            // the default.
            switch (ma2Global.prev_scene) {
            case ma2Global.MyScene.route:
                SceneManager.LoadScene("scn_route");
                break;
            case ma2Global.MyScene.dev:
                SceneManager.LoadScene("scn_develop");
                break;
            default:
                SceneManager.LoadScene("scn_map");
                break;
            }
        }
    } else {
        // Outside kaido, when the battle came from the route scene, no scene is loaded here.
        switch (ma2Global.prev_scene) {
        case ma2Global.MyScene.route:
            break;
        case ma2Global.MyScene.dev:
            SceneManager.LoadScene("scn_develop");
            break;
        default:
            SceneManager.LoadScene("scn_map");
            break;
        }
    }
}

//========================================================================
public void b_pause() {
//========================================================================
    g_pause_was_pressed = true;
}

//========================================================================
public void b_pause_continue_battle() {
//========================================================================
    Time.timeScale = 1;
    // Restores normal time and tweens and closes the panel so the battle carries on.
    iTween.Resume();
    m_pause_panel.SetActive(false);
}

//========================================================================
public void b_pause_stop_battle() {
//========================================================================
    Time.timeScale = 1;
    // Time is restored before returning, because do_return_to_caller waits with WaitForSeconds,
    // which does not finish while timeScale is 0.
    iTween.Resume();
    ma2Global.final_battle_result_is_win = false;
    return_to_caller();
}

//========================================================================
void init_adfurikun() {
//========================================================================
    m_adfuri = null;
    // Finds the reward utility by object name; if it is absent, m_adfuri stays null. Otherwise
    // this GameObject is registered as the movie reward source object.
    GameObject adfuri_obj = GameObject.Find("AdfurikunMovieRewardUtility");
    if (adfuri_obj != null) {
        m_adfuri = adfuri_obj.GetComponent<AdfurikunMovieRewardUtility>();
        m_adfuri.setMovieRewardSrcObject(gameObject);
    }
    m_adfuri_state = AdfurikunMovieRewardUtility.ADF_MovieStatus.NOT_INIT;
}

//========================================================================
void play_movie() {
//========================================================================
    ma2Global.sound_bgm_pause();
    m_adfuri.playMovieReward();
}

//========================================================================
void movie_play_finish() {
//========================================================================
    ma2Global.sound_bgm_resume();
Debug.Log("yaruki reset for movie.");
    ma2Global.neko_rec.bp.yaruki = ma2Global.neko_rec.bp.max_yaruki;
    if (ma2Global.g_battle_is_kaido) {
        ma2Global.pref.spow = ma2Global.nsd_kaido.syukuba[ma2Global.g_kaido_battle_ix].kaidou_force;
    } else {
        ma2Global.pref.spow = ma2Global.nsd_map.s_pow;
    }
    SceneManager.LoadScene ("scn_battle");
}

//========================================================================
void MovieRewardCallback(ArrayList vars) {
//========================================================================
    m_adfuri_state = (AdfurikunMovieRewardUtility.ADF_MovieStatus)(int)vars[0];

    // Both a finished movie and a movie error grant the retry; every other status is ignored.
    switch (m_adfuri_state) {
    case AdfurikunMovieRewardUtility.ADF_MovieStatus.NOT_INIT:
        break;
    case AdfurikunMovieRewardUtility.ADF_MovieStatus.PREPARING:
        break;
    case AdfurikunMovieRewardUtility.ADF_MovieStatus.PREPARED:
        break;
    case AdfurikunMovieRewardUtility.ADF_MovieStatus.FINISH:
        movie_play_finish();
        break;
    case AdfurikunMovieRewardUtility.ADF_MovieStatus.FINISH_ERROR:
        movie_play_finish();
        break;
    case AdfurikunMovieRewardUtility.ADF_MovieStatus.CLOSED:
        break;
    default:
        break;
    }
}

//========================================================================
public enum BattleStep {
//========================================================================
    kaido_walking,
    kaido_clear,
    kaido_clear_w,
    neko_waiting_p,
    neko_waiting,
    neko_running_p,
    neko_running,
    neko_runfail_p,
    neko_attacking,
    neko_attacking_p,
    neko_healing,
    neko_healing_p,
    mon_running,
    mon_healing,
    mon_healing_p,
    mon_sa_change_attack_pow,
    mon_sa_change_attack_pow_p,
    mon_sa_ichika_bachika,
    mon_sa_ichika_bachika_p,
    mon_sa_kanashibari,
    mon_sa_kanashibari_p,
    mon_sa_down_neko_ap,
    mon_sa_down_neko_ap_p,
    mon_sa_down_neko_dp,
    mon_sa_down_neko_dp_p,
    mon_attacking,
    mon_damage2neko,
    mon_damage2neko_p,
    neko_win,
    neko_win_i,
    neko_win_w,
    neko_win_levelup,
    neko_win_levelup_w,
    neko_win_nakama,
    neko_win_nakama_w,
    neko_lose,
    neko_lose_w,
    no_spow,
    no_spow_w,
    helper_choose,
    helper_attacking,
}
}
