/*
 * Drives a debug screen that keeps a current map position as a major number (0 to 54) and a minor
 * number (0 to 5). It steps that position through the maps whose bit is set in
 * nsd_mapsmap.avail_bitmap and shows the map name in labels. Changing the major number also picks
 * the monster whose teki_number matches that major's kaidou_boss_number, and refreshes the neko
 * level stats, the monster labels and the instantiated monster. Button handlers write the chosen
 * position and settings into ma2Global and its pref, save where asked, and load the battle, map,
 * route or castle scene. Start fills in the position and the monster that the buttons then work
 * from.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

//
// ＤＥＶＥＬＯＰスクリプト
//
public class scn_develop_script : MonoBehaviour {

	/// <summary>
	/// Count of minor numbers per major number; it also bounds the bit index tested in
	/// avail_bitmap, so only bits 0 to 5 of each entry are read.
	/// </summary>
	private const int n_tema_shigoto = 6;

	public  UILabel			g_monster_ix;			// モンスター番号表示
	public  UILabel			g_monster_name;			// モンスター名表示
	public	UILabel			g_neko_level;			// 猫レベル表示
	public	UILabel			g_neko_param;			// 猫パラメータ表示
	public	UILabel			g_kaidou_town_name;		// 海道の宿場の名前表示
	public UIButton			g_ck_no_battle;
	/// <summary>
	/// Parent of the instantiated monster; its position and rotation are also used when the prefab
	/// is created.
	/// </summary>
	public GameObject		g_mon_root;

	/// <summary>
	/// The monster instance this script created last; load_monster destroys it before making the
	/// next one.
	/// </summary>
	private GameObject		m_monster_obj;

	public  UILabel			g_map_name;			// マップ名表示
	/// <summary>
	/// Current position; Start fills it from nsd_map or pref, and the find and syukuba methods step
	/// it.
	/// </summary>
	private int				cur_map_major_num;
	private int				cur_map_minor_num;


	/// <summary>
	/// オブジェクト全体に対してレイヤの変更と、透過の処理
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="c"></param>
	private void	change_color_of_all_child_sprite_and_layer(GameObject obj , Color c)
	{
		// Walks all descendants depth first: each child is tinted if it has a SpriteRenderer,
		// moved to layer 5, and then its own children are visited. The root itself is not changed
		// here, so load_monster sets its layer separately.
		foreach (Transform t in obj.transform) {
			SpriteRenderer sr = t.gameObject.GetComponent<SpriteRenderer>();
			if( sr != null ){
				sr.color = c;
			}
			t.gameObject.layer = 5;
			change_color_of_all_child_sprite_and_layer( t.gameObject , c );
		}
	}

	/// <summary>
	/// モンスター画像読み込み
	/// </summary>
    private void	load_monster()
	{
		// The previous instance is detached and destroyed before the new one is made, then unused
		// assets are released.
		if( m_monster_obj != null ){
			m_monster_obj.transform.parent = null;
			Destroy( m_monster_obj );
			m_monster_obj = null;
			Resources.UnloadUnusedAssets();
		}

		// The prefab path is built from pic_num padded to three digits: pic_num 7 gives
		// monster007, loaded from battle/monster007/monster007.
		string		mon_name = "monster" + ma2Global.mc_monsters.inner[ ma2Global.g_cur_monster_ix ].pic_num.ToString("D3");
		m_monster_obj = (GameObject)Object.Instantiate( Resources.Load( "battle/" + mon_name + "/" + mon_name , typeof(GameObject) ) , g_mon_root.transform.position, g_mon_root.transform.rotation );
		m_monster_obj.transform.parent = g_mon_root.transform;	
		m_monster_obj.transform.localScale = new Vector3(0.17f,0.17f,0.17f);
		m_monster_obj.layer = 5;
		// The tint is the monster record's col, applied to every descendant sprite.
		change_color_of_all_child_sprite_and_layer( m_monster_obj , ma2Global.mc_monsters.inner[ ma2Global.g_cur_monster_ix ].col );
	}

	private void	show_map_name()
	{
		// Both numbers are shown as three digits and the minor number again counted from 1: major
		// 3, minor 0 gives map_003_000, two line breaks, then syukuba_name[3] followed by 仕事1.
		g_map_name.text = "map_" + cur_map_major_num.ToString("000") + "_" + cur_map_minor_num.ToString("000") + "\n\n" + 
			       ma2Global.syukuba_name[ cur_map_major_num ] + " 仕事" + (cur_map_minor_num + 1).ToString(); 
		// The second label is blank for major 0 and for 55 and above, the same range that
		// b_goto_kaidou_fight refuses.
		if( cur_map_major_num < 1 ){
			g_kaidou_town_name.text = "";
		}
		else if( cur_map_major_num >= 55 ){
			g_kaidou_town_name.text = "";
		}
		else{
			g_kaidou_town_name.text = ma2Global.syukuba_name[ cur_map_major_num ] + "へ挑戦";
		}
	}

	private void	find_next_map()
	{
		// The start is saved so the search stops after one full lap when nothing else is
		// available, leaving the position where it began.
		int		save_major_num = cur_map_major_num;
		int		save_minor_num = cur_map_minor_num;
		do{
			// Passing minor 5 moves to minor 0 of the next major, and major wraps from 54 to 0:
			// major 54, minor 5 steps to major 0, minor 0.
			if( ++cur_map_minor_num >= n_tema_shigoto ){
				if( ++cur_map_major_num >= 55 ){
					cur_map_major_num = 0;
				}
				cur_map_minor_num = 0;
			}
			if( save_major_num == cur_map_major_num && save_minor_num == cur_map_minor_num ){		// 見当たらず
				break;
			}
			// A map is available when bit minor of avail_bitmap[major] is set; for minor 2 the
			// mask is 1 << 2 = 4.
			if ((ma2Global.nsd_mapsmap.avail_bitmap[cur_map_major_num] & (1 << cur_map_minor_num)) != 0) {	// 合格
				break;
			}
		}while( true );

		show_map_name();
	}


	private void	find_prev_map()
	{
		int		save_major_num = cur_map_major_num;
		int		save_minor_num = cur_map_minor_num;
		do{
			// Mirror of find_next_map: minor 0 steps back to minor 5 of the previous major, and
			// major 0 wraps to 54.
			if( --cur_map_minor_num < 0 ){
				if( --cur_map_major_num < 0 ){
					cur_map_major_num = 55 - 1;
				}
				cur_map_minor_num = n_tema_shigoto - 1;
			}
			if( save_major_num == cur_map_major_num && save_minor_num == cur_map_minor_num ){		// 見当たらず
				break;
			}
			if ((ma2Global.nsd_mapsmap.avail_bitmap[cur_map_major_num] & (1 << cur_map_minor_num)) != 0) {	// 合格
				break;
			}
		}while( true );

		show_map_name();
	}

	private void	Start () {
		// The check box sprite follows the saved now_debugging_only_tema flag; toggle_ck_no_battle
		// keeps it in step afterwards.
		if( ma2Global.pref.now_debugging_only_tema ){
			g_ck_no_battle.normalSprite = "ma2_dev_noBattle_ck_1";
		}else{
			g_ck_no_battle.normalSprite = "ma2_dev_noBattle_ck_0";
		}
		ma2Global.set_scene( ma2Global.MyScene.dev );
		// The monster labels are filled only when g_monster_ix is assigned, and the monster is
		// loaded only when g_neko_level is.
		if( g_monster_ix != null ){
			ma2Global.g_cur_monster_number = ma2Global.mc_monsters.inner[ ma2Global.g_cur_monster_ix ].teki_number;
			g_monster_name.text = ma2Global.mc_monsters.inner[ ma2Global.g_cur_monster_ix ].teki_name + " ap:" + ma2Global.mc_monsters.inner[ ma2Global.g_cur_monster_ix ].attack_pow;
			g_monster_ix.text = ma2Global.g_cur_monster_number.ToString();
		}

		if( g_neko_level != null ){
			g_neko_level.text = ma2Global.neko_rec.level.ToString();
			load_monster();
		}

		// A loaded nsd_map supplies the starting position.
		if( ma2Global.nsd_map != null ){
			cur_map_major_num = ma2Global.nsd_map.major_num;
			cur_map_minor_num = ma2Global.nsd_map.minor_num;
		}

		// Position 0,0 falls back to the saved pref position.
		if( cur_map_major_num == 0 && cur_map_minor_num == 0 ){
			cur_map_major_num = ma2Global.pref.major_num;
			cur_map_minor_num = ma2Global.pref.minor_num;
		}

		// This call keeps pref.neko_level as it is, resets the equipment levels and exp to match it, and recomputes the stats.
		set_monster_to_syukuba_boss_and_set_neko_level_auto();
		show_map_name();
	}
	void	Update () {
		
	}

	/// <summary>
	/// Bボタン
	/// </summary>
	public void		b_load_attack_test()
	{
	}
	/// <summary>
	/// Bボタン
	/// </summary>
	public void		b_load_BattleParams()
	{
	}
	/// <summary>
	/// Bボタン
	/// </summary>
	public void		b_load_Mosters()
	{
	}
	/// <summary>
	/// Bボタン
	/// </summary>
	public void		b_goto_route()
	{
		// Only the major number is written to pref here, clamped so negatives become 0 and values
		// of 55 and above become 55; pref's minor number is left as it is.
		ma2Global.pref.major_num = cur_map_major_num;
		if( ma2Global.pref.major_num < 0 ){
			ma2Global.pref.major_num = 0;
		}
		if( ma2Global.pref.major_num >= 55 ){
			ma2Global.pref.major_num = 55;
		}
		ma2Global.show_job_window_when_open_castle = false;
		SceneManager.LoadScene("scn_route");
	}
	/// <summary>
	/// Bボタン・海道試合シーンへ
	/// </summary>
	public void		b_goto_kaidou_fight()
	{
		// Only majors 1 to 54 start a kaidou battle; any other major returns without changing
		// anything.
		if( cur_map_major_num < 1 ){
			return;
		}
		if( cur_map_major_num >= 55 ){
			return;
		}
		// 海道試合をデバッグ中のために猫素の強さをこのシーンで算出
		set_buki_level_to_neko_level();
		ma2Global.calc_neko_battle_param();
		g_neko_level.text = ma2Global.pref.neko_level.ToString();
		show_neko_info();
		// The heal item is topped up to at least 5 so the battle starts with recovery items.
		if( ma2Global.pref.items[(int)ma2Global.VirtualItemType.heal] < 5 ){
			ma2Global.pref.items[(int)ma2Global.VirtualItemType.heal]=5;		// 回復薬５個あることに
		}

		ma2Global.pref.major_num = cur_map_major_num;
		ma2Global.pref.minor_num = cur_map_minor_num;

		ma2Global.sound_se_click();

		// The battle index is one less than the major number: major 1 gives g_kaido_battle_ix 0.
		ma2Global.g_kaido_battle_ix = cur_map_major_num - 1;			// 海道の戦闘はマップ０が在りうる

		ma2Global.move_castle_to_next_town = false;	// 勝ったら次の城へ行くかどうか
		// Stage and background indexes start at 0, and g_battle_is_kaido selects the kaidou fight;
		// b_Start_Battle clears the same flag.
		ma2Global.g_kaido_battle_stage_ix = 0;
		ma2Global.pref.latest_ground_pic = 0;	// 戦闘背景添字
		ma2Global.g_battle_is_kaido = true;		// 海道試合を行う
		SceneManager.LoadScene("scn_battle");
    }

	/// <summary>
	/// Bボタン
	/// </summary>
	public void		b_goto_castle()
	{
		ma2Global.show_job_window_when_open_castle = false;
		SceneManager.LoadScene("scn_castle");
	}

	/// <summary>
	/// Bボタン
	/// </summary>
	public void		b_Map_Test()
	{
		// Assets use the same three-digit naming as show_map_name: major 12, minor 3 loads
		// map_012_003 and tema_012, and start_new_map gets the same position before the map scene
		// loads.
		ma2Global.nsd_map = Resources.Load<NSD_Map>("map_" + cur_map_major_num.ToString("000") + "_" + cur_map_minor_num.ToString("000"));
		ma2Global.nsd_tema = Resources.Load<NSD_Tema>("tema_" + cur_map_major_num.ToString("000"));
		ma2Global.pref.start_new_map(cur_map_major_num,cur_map_minor_num);
		SceneManager.LoadScene("scn_map");
	}
	public void		b_Map_Prev()
	{
		find_prev_map();
	}
	public void		b_Map_Next()
	{
		find_next_map();
	}

	/// <summary>
	/// ”前の宿場へ移動”ボタン
	/// </summary>
	public void		b_Map_Prev_Syukuba()
	{
		// The major steps back one (0 wraps to 54) and keeps the minor; if that map is
		// unavailable, find_prev_map searches backwards from there and can land on an earlier
		// major.
		if( --cur_map_major_num < 0 ){
			cur_map_major_num = 55 - 1;
		}
		if ((ma2Global.nsd_mapsmap.avail_bitmap[cur_map_major_num] & (1 << cur_map_minor_num)) != 0) {	// 合格
			show_map_name();
		} else {
			find_prev_map();		// マイナーをサーチ
		}
		// The boss and level refresh runs after the search, so it uses the final major.
		set_monster_to_syukuba_boss_and_set_neko_level_auto();		// 次のモンスターとか猫素を強めに
	}

	/// <summary>
	/// ”次の宿場へ移動”ボタン
	/// </summary>
	public void		b_Map_Next_Syukuba()
	{
		// The major steps forward one (54 wraps to 0) and keeps the minor; if that map is
		// unavailable, find_next_map searches forwards from there.
		if( ++cur_map_major_num >= 55 ){
			cur_map_major_num = 0;
		}
		if ((ma2Global.nsd_mapsmap.avail_bitmap[cur_map_major_num] & (1 << cur_map_minor_num)) != 0) {	// 合格
			show_map_name();
		} else {
			find_next_map();		// マイナーをサーチ
		}
		set_monster_to_syukuba_boss_and_set_neko_level_auto();	// 次のモンスターとか猫素を強めに
	}

	/// <summary>
	/// 宿場替えに従ってモンスタと猫素自然レベルアップ設定をする
	/// </summary>
	private void	set_monster_to_syukuba_boss_and_set_neko_level_auto()
	{
		// FindIndex gives -1 when no monster has the boss number, and set_monster_to clamps that
		// to index 0.
		set_monster_to( System.Array.FindIndex( ma2Global.mc_monsters.inner, m => m.teki_number == ma2Global.nsd_kaido.syukuba[ cur_map_major_num ].kaidou_boss_number ) );
		set_neko_level_to( ma2Global.pref.neko_level + 1 );
	}


	/// <summary>
	/// Bボタン
	/// </summary>
	public void		b_Start_Battle()
	{
		ma2Global.g_battle_is_kaido = false;		// 海道戦闘ではない
		SceneManager.LoadScene("scn_battle");
	}
	/// <summary>
	/// Bボタン
	/// </summary>
	public void		b_return_to_develop_scene()
	{
		SceneManager.LoadScene("scn_develop");
	}


	/// <summary>
	/// モンスタ番号指定して表示
	/// </summary>
	/// <param name="new_monster_ix"></param>
	private void set_monster_to( int new_monster_ix )
	{
		// Indexes are clamped to 0 and inner.Length-1, so b_up at the last monster and b_down at
		// the first leave the index where it is.
		ma2Global.g_cur_monster_ix = new_monster_ix;
		if( ma2Global.g_cur_monster_ix < 0 ){
			ma2Global.g_cur_monster_ix = 0;		// マイナスにはならない
		}
		if( ma2Global.g_cur_monster_ix >= ma2Global.mc_monsters.inner.Length ){
			ma2Global.g_cur_monster_ix = ma2Global.mc_monsters.inner.Length-1;		// 上限を超えない
		}

		// g_cur_monster_number holds the record's teki_number, not the index, and that number is
		// what the label shows.
		ma2Global.g_cur_monster_number = ma2Global.mc_monsters.inner[ ma2Global.g_cur_monster_ix ].teki_number;
		g_monster_ix.text = ma2Global.g_cur_monster_number.ToString();
		g_monster_name.text = ma2Global.mc_monsters.inner[ ma2Global.g_cur_monster_ix ].teki_name + " ap:" + ma2Global.mc_monsters.inner[ ma2Global.g_cur_monster_ix ].attack_pow;
		load_monster();
	}
	/// <summary>
	/// ▲ｂ
	/// </summary>
	public void	b_up()
	{
		set_monster_to( ma2Global.g_cur_monster_ix+1 );
	}
	/// <summary>
	/// ▽ｂ
	/// </summary>
	public void	b_down()
	{
		set_monster_to( ma2Global.g_cur_monster_ix-1 );
	}

	/// <summary>
	/// 猫素のパラメータ表示
	/// </summary>
	private void	show_neko_info()
	{
		if( g_neko_param != null ){
			g_neko_param.text = "ap:" + ma2Global.neko_rec.ap;
		}
	}

	/// <summary>
	/// 猫素レベル変更時に猫レベルを参考に装備品も変更し、その上で猫素強さ算出本体を行う
	/// </summary>
	private void	set_buki_level_to_neko_level()
	{
		// Each of the four equipment levels copies neko_level and is capped at
		// mc_equipments.inner.Length: with 20 entries, a neko_level of 25 gives 20.
		ma2Global.pref.neko_katana_level = ma2Global.pref.neko_level;
		if( ma2Global.pref.neko_katana_level >= ma2Global.mc_equipments.inner.Length ){
			ma2Global.pref.neko_katana_level = ma2Global.mc_equipments.inner.Length;		// 武器に上限を設けないと概算で撲殺ボールがレベル無限大になるため
		}
		ma2Global.pref.neko_yoroi_level = ma2Global.pref.neko_level;
		if( ma2Global.pref.neko_yoroi_level >= ma2Global.mc_equipments.inner.Length ){
			ma2Global.pref.neko_yoroi_level = ma2Global.mc_equipments.inner.Length;		// 武器に上限を設けないと概算で撲殺ボールがレベル無限大になるため
		}
		ma2Global.pref.neko_boots_level = ma2Global.pref.neko_level;
		if( ma2Global.pref.neko_boots_level >= ma2Global.mc_equipments.inner.Length ){
			ma2Global.pref.neko_boots_level = ma2Global.mc_equipments.inner.Length;		// 武器に上限を設けないと概算で撲殺ボールがレベル無限大になるため
		}
		ma2Global.pref.neko_suzu_level = ma2Global.pref.neko_level;
		if( ma2Global.pref.neko_suzu_level >= ma2Global.mc_equipments.inner.Length ){
			ma2Global.pref.neko_suzu_level = ma2Global.mc_equipments.inner.Length;		// 武器に上限を設けないと概算で撲殺ボールがレベル無限大になるため
		}
		// 経験値
		for( int i=0;i<ma2Global.mc_nekos.inner.Length;i++ ){
			// neko_exp comes from the first mc_nekos record whose level equals neko_level; if none
			// matches, neko_exp keeps its old value.
			if( ma2Global.mc_nekos.inner[i].level == ma2Global.pref.neko_level ){
				ma2Global.pref.neko_exp = ma2Global.mc_nekos.inner[i].exp;
				break;
			}
		}

	}
	private void	set_neko_level_to( int new_neko_level )
	{
		// The argument is one above the level stored: set_neko_level_to(8) stores 7.
		ma2Global.pref.neko_level = new_neko_level - 1;
		set_buki_level_to_neko_level();
		ma2Global.calc_neko_battle_param();
		g_neko_level.text = ma2Global.pref.neko_level.ToString();
		show_neko_info();
	}
	/// <summary>
	/// ＵＰｂ
	/// </summary>
	public void b_neko_up()
	{
		// The level is worked on as a zero-based level_ix = level-1 and capped at inner.Length-1, so the
		// stored level runs from 1 up to inner.Length.
		int level_ix = ma2Global.pref.neko_level-1;
		// With 30 records, level 30 gives index 29, goes up to 30, is capped back to 29 and is
		// stored as 30.
		level_ix++;
		if( level_ix >= ma2Global.mc_nekos.inner.Length ){
			level_ix = ma2Global.mc_nekos.inner.Length-1;		// 上限を超えてしまう
		}
		ma2Global.pref.neko_level = level_ix + 1;
		set_buki_level_to_neko_level();
		ma2Global.calc_neko_battle_param();
		g_neko_level.text = ma2Global.pref.neko_level.ToString();
		show_neko_info();
	}
	/// <summary>
	/// ＤＯＷＮｂ
	/// </summary>
	public void b_neko_down()
	{
		// Lower bound mirrors b_neko_up: level 1 gives index 0, goes to -1, is raised to 0 and is
		// stored as 1.
		int level_ix = ma2Global.pref.neko_level - 1;
		level_ix--;
		if( level_ix < 0 ){
			level_ix = 0;		// マイナスにはならない
		}
		ma2Global.pref.neko_level = level_ix + 1;
		set_buki_level_to_neko_level();
		ma2Global.calc_neko_battle_param();
		g_neko_level.text = ma2Global.pref.neko_level.ToString();
		show_neko_info();
	}

	/// <summary>
	/// Ｚｂボタン
	/// </summary>
	public void		reset_save_data()
	{
		// Every PlayerPrefs key is deleted before load_pref runs, and the position is then taken
		// from the reloaded pref before the boss and labels are refreshed.
		PlayerPrefs.DeleteAll ();
		ma2Global.load_pref();
		cur_map_major_num = ma2Global.pref.major_num;
		cur_map_minor_num = ma2Global.pref.minor_num;

		set_monster_to_syukuba_boss_and_set_neko_level_auto();
		show_map_name();
	}
	/// <summary>
	/// 全助人キャラを出して配備し直し、
	/// </summary>
	public void get_all_helpers()
	{
		ma2Global.pref.cur_castle_floors = ma2Global.K_MAX_FLOORS;
		// Helper numbers run from 1 to n_monster, so mon_new must have at least n_monster + 1 entries.
		for( int i=1;i<=ma2Global.n_monster;i++ ){
			ma2Utils.add_helper( i );		// 協力者にしてしまうと
			// Each helper is added and then its mon_new entry is cleared to 0.
			ma2Global.pref.mon_new[ i ] = 0;			// もう新しく無くす
		}
		ma2Utils.sigen_full_for_debug();
		// The party is rebuilt from helpers 1..K_MAX_HELPERS, replacing whatever was deployed.
		for( int i=0;i<ma2Global.K_MAX_HELPERS;i++ ){
			ma2Global.pref.helpers[ i ] = i+1;			// いつもの五人衆に
		}
		// n_helpers matches the K_MAX_HELPERS slots just filled.
		ma2Global.pref.n_helpers = ma2Global.K_MAX_HELPERS;
	}

	/// <summary>
	/// なんでも展開
	/// </summary>
	public void	save_data_full_open()
	{
		// All 55 syukuba_can_go entries, every mon_shown entry and the kaido_ok and playing flags
		// are set, then pref is saved.
		for( int i=0;i<55;i++ ){
			ma2Global.pref.syukuba_can_go[i] = true;
		}
		for( int i=0;i<ma2Global.pref.mon_shown.Length;i++ ){
			ma2Global.pref.mon_shown[i] = true;
		}
		ma2Global.pref.kaido_ok = true;
		ma2Global.pref.playing = true;
		ma2Global.save_pref();
	}

	///
	/// 現在のセット位置にデータを合わせる
	///
	public void	save_data_to_cur_setting()
	{
		// 宿場到達フラグ
		for( int i=0;i<=cur_map_major_num;i++ ){
			// Majors up to and including the current one become reachable and the rest
			// unreachable: at major 3, entries 0 to 3 are true and 4 to 54 are false.
			ma2Global.pref.syukuba_can_go[i] = true;
		}
		for( int i=cur_map_major_num+1;i<55;i++ ){
			ma2Global.pref.syukuba_can_go[i] = false;
		}

		// テーマ終了フラグ
		for( int i=0;i<cur_map_major_num;i++ ){
			for( int j=0;j<n_tema_shigoto;j++ ){
				ma2Global.pref.tema_end[i,j] = true;			// その前は行き尽くしている
			}
		}
		// tema_end becomes true for every map before the current position and false for the
		// current map and all after it: at major 2, minor 4, rows 0 and 1 are all true, row 2 has
		// 0 to 3 true and 4 to 5 false, and rows 3 to 54 are false.
		for( int j=0;j<cur_map_minor_num;j++ ){
			ma2Global.pref.tema_end[ cur_map_major_num,j ] = true;	// このマップより前は全て終わっていることに
		}
		for( int j=cur_map_minor_num;j<n_tema_shigoto;j++ ){
			ma2Global.pref.tema_end[ cur_map_major_num,j ] = false;	// このマップより後ろは全て終わっていないことに
		}
		for( int i=cur_map_major_num+1;i<55;i++ ){
			for( int j=0;j<n_tema_shigoto;j++ ){
				ma2Global.pref.tema_end[i,j] = false;			// その先は全て行き尽くしていない
			}
		}

		ma2Global.save_pref();
	}

	/// <summary>
	///
	/// サーバー上のマップファイルをオンメモリで受け取って、新規マップに切り替える
	/// 
	/// </summary>
	/// 
	IEnumerator	download_map_file_from_ftp()
	{
		WWW www = new WWW("https://files.example/NyanSamu/test_map.csv");
		// Yields one frame at a time until the request finishes, then either reports the error or
		// converts the downloaded text into a new map.
		while( !www.isDone ){
			yield return null;
		}
		if (!string.IsNullOrEmpty(www.error)) {	// 取ってこられなかった
			print(www.error);
			// On failure only the dialog is shown; its callback just logs, and no state changes.
			DialogManager.Instance.SetLabel("Yes", "No", "Close");
			DialogManager.Instance.ShowSubmitDialog("download error",www.error , (result)=>
				{
					Debug.Log("submited!");
				}
			);
		} else {													// 成功
			DialogManager.Instance.SetLabel("Yes", "No", "Close");
			DialogManager.Instance.ShowSubmitDialog("download success", (result)=>
				{
					Debug.Log("submited!");
				}
			);
			// A fresh NSD_Map gets empty dngn and msgs lists, and each tema asset 0 to 54 is
			// loaded for convert_one_map_file. The converted map's own major and minor numbers
			// then become the pref position and select nsd_tema.
			NSD_Map			map = ScriptableObject.CreateInstance<NSD_Map>();
			map.dngn = new List<NSD_Map.NSD_DNGN>();
			map.msgs = new List<NSD_Map.NSD_msg>();
			NSD_Tema[] tema_array = new NSD_Tema[55];
			for( int i=0;i<55;i++ ){
				tema_array[i] = Resources.Load<NSD_Tema>("tema_" + i.ToString("000"));
			}
			ma2Utils.convert_one_map_file( www.text , map , null , tema_array );
			ma2Global.pref.minor_num = map.minor_num;
			ma2Global.pref.major_num = map.major_num;
			ma2Global.nsd_map = map;
			ma2Global.nsd_tema = tema_array[ map.major_num];
			ma2Global.pref.start_new_map(map.major_num , map.minor_num);
			SceneManager.LoadScene("scn_map");
		}
		// Dispose runs after either branch.
		www.Dispose();
	}

	public void		map_test_via_ftp()
	{
		// Runs the download as a coroutine on this component, so it spreads over several frames.
		StartCoroutine( download_map_file_from_ftp() );
	}

	public void		toggle_ck_no_battle()
	{
		// The flag is flipped and saved at once, then the check box sprite is set to match.
		ma2Global.pref.now_debugging_only_tema = !ma2Global.pref.now_debugging_only_tema;
		ma2Global.save_pref();
		if( ma2Global.pref.now_debugging_only_tema ){
			g_ck_no_battle.normalSprite = "ma2_dev_noBattle_ck_1";
		}else{
			g_ck_no_battle.normalSprite = "ma2_dev_noBattle_ck_0";
		}
	}
}
