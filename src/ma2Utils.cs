/*
 * Shared helpers over ma2Global state: monster table lookups, placing helpers in rooms, filling
 * the status window, debug item stocks and level-up costs. It also holds a map CSV reader, in
 * which convert_one_map_file feeds each line to read_map_line. read_map_line uses columns, to_i
 * and to_text to fill the NSD_Map.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

// いろいろなシーンで使う共通処理
public static class ma2Utils {

	const int K_FULL_STOCK = 9999;

	/// <summary>
	/// Linear search. An unknown number falls back to index 0, so it shows the first entry's
	/// picture.
	/// </summary>
	static int get_monster_ix_from_monster_number (int teki_number) {
		for (int ix = 0; ix < ma2Global.mc_monsters.inner.Length; ix++) {
			if (ma2Global.mc_monsters.inner[ix].teki_number == teki_number) {
				return ix;
			}
		}
		return 0;
	}

	public static int get_pic_number_from_monster_number (int teki_number) {
		return ma2Global.mc_monsters.inner[get_monster_ix_from_monster_number (teki_number)].pic_num;
	}

	public static string get_monster_sprite_name (int teki_number) {
		// "D3" pads to three digits: picture 7 gives "icon_monster_007".
		return "icon_monster_" + get_pic_number_from_monster_number (teki_number).ToString ("D3");
	}

	// 空いている最初の部屋に入れる。部屋がいっぱいなら false
	public static bool add_helper (int monster_number) {
		PlayerData p = ma2Global.pref;
		for (int i = 0; i < p.cur_castle_floors * ma2Global.N_ROOMS_IN_FLOOR; i++) {
			if (p.living_monster_num[i] == 0) {
				p.living_monster_num[i] = monster_number;
				p.mon_count[monster_number]++;
				p.mon_new[monster_number] = 1;
				p.mon_shown[monster_number] = true;
				p.mon_status_may_be_changed = true;
				return true;
			}
		}
		return false;
	}

	public static void set_ngui_sprite_name_nosize (GameObject obj, string name) {
		obj.GetComponent<UISprite> ().spriteName = name;
	}

	public static void set_ngui_sprite_name_and_size (GameObject obj, string name) {
		MapController.set_item_name_and_size (obj, name);
	}

	// 回復アイテムを一つ使ってやる気を満タンにする
	public static void do_recover_hand () {
		int heal = (int)ma2Global.VirtualItemType.heal;
		// The item is spent only when yaruki is below its maximum, so using it at full does
		// nothing.
		if (ma2Global.pref.items[heal] > 0 && ma2Global.neko_rec.bp.yaruki < ma2Global.neko_rec.bp.max_yaruki) {
			ma2Global.pref.items[heal]--;
			ma2Global.neko_rec.bp.yaruki = ma2Global.neko_rec.bp.max_yaruki;
		}
	}

	public static void setup_status_window (GameObject cover) {
		PlayerData p = ma2Global.pref;
		ma2Global.calc_neko_battle_param ();
		ma2Global.BParam bp = ma2Global.neko_rec.bp;
		string shogo = "";
		string next_exp = "";
		// The title comes from the row for the current level, and next_exp from the next level's
		// exp. At the top level there is no next row, so only the current exp shows. "#,0" turns
		// 12345 into "12,345".
		foreach (MC_NekosInnerClass n in ma2Global.mc_nekos.inner) {
			if (n.level == p.neko_level) {
				shogo = n.shogo;
			} else if (n.level == p.neko_level + 1) {
				next_exp = " / " + n.exp.ToString ("#,0");
			}
		}
		set_label (cover, "st_name", ma2Global.neko_rec.name);
		set_label (cover, "st_level", p.neko_level.ToString ());
		set_label (cover, "st_shogo", shogo);
		set_label (cover, "st_exp", p.neko_exp.ToString ("#,0") + next_exp);
		set_label (cover, "st_yaruki", bp.yaruki.ToString ("0") + " / " + bp.max_yaruki.ToString ("0"));
		set_label (cover, "st_ap", bp.ap.ToString ("0"));
		set_label (cover, "st_dp", bp.dp.ToString ("0"));
		set_label (cover, "st_quick", bp.quick.ToString ("0"));
		set_label (cover, "st_luck", bp.luck.ToString ("0"));
		set_label (cover, "st_katana", p.neko_katana_level.ToString ());
		set_label (cover, "st_yoroi", p.neko_yoroi_level.ToString ());
		set_label (cover, "st_boots", p.neko_boots_level.ToString ());
		set_label (cover, "st_suzu", p.neko_suzu_level.ToString ());
	}

	static void set_label (GameObject cover, string name, string text) {
		// name is a path under cover; a missing child throws.
		cover.transform.Find (name).GetComponent<UILabel> ().text = text;
	}

	// 小判・魂・素材・回復を満タンに
	public static void sigen_full_for_debug () {
		// Items 0 to 19 and the heal item are set to 9999 and marked found.
		for (int i = 0; i < 20; i++) {
			fill_item (i);
		}
		fill_item ((int)ma2Global.VirtualItemType.heal);
	}

	static void fill_item (int i) {
		ma2Global.pref.items[i] = K_FULL_STOCK;
		ma2Global.pref.item_found[i] = true;
	}

	// needs_item はレベル毎に n_monster 体 × IX_ITEM 個
	public static int calc_MonsterLevel_ix (int monster_number, int item_ix, int level) {
		// The table is ordered by level, then monster, then item. Level 2, monster 3 and item i
		// give ((1 × n_monster) + 2) × IX_ITEM + i.
		return ((level - 1) * ma2Global.n_monster + monster_number - 1) * ma2Global.IX_ITEM + item_ix;
	}

	/// <summary>
	/// Adds the items needed for the next level to the stock of items 0 to IX_ITEM − 1. Indexes
	/// past the table, such as those past the last level, are skipped.
	/// </summary>
	public static void make_upgradeable_monster (int monster_number) {
		for (int i = 0; i < ma2Global.IX_ITEM; i++) {
			int ix = calc_MonsterLevel_ix (monster_number, i, ma2Global.pref.mon_level[monster_number] + 1);
			if (ix < ma2Global.mc_monsterlevel.needs_item.Length) {
				ma2Global.pref.items[i] += ma2Global.mc_monsterlevel.needs_item[ix];
			}
		}
	}

	// マップCSV（書式は README）を map に読み込む
	public static void convert_one_map_file (string text, NSD_Map map, NSD_MapsMap mapsmap, NSD_Tema[] tema_array) {
		map.dngn = new List<NSD_Map.NSD_DNGN> ();
		map.msgs = new List<NSD_Map.NSD_msg> ();
		map.wm = new int[0];
		map.tre_ratio_materials = new float[0];
		string[] lines = text.Split ('\n');
		for (int ln = 0; ln < lines.Length; ln++) {
			string line = lines[ln].Trim ();
			if (line.Length == 0 || line[0] == '#') {
				continue;
			}
			try {
				read_map_line (line, map);
			} catch (Exception e) {
				throw new FormatException ("map csv line " + (ln + 1) + ": " + line + " : " + e.Message);
			}
		}
		map.n_dngns = map.dngn.Count;
		map.n_wm = map.wm.Length;

		// tema_array is indexed by major_num.
		NSD_Tema tema = tema_array != null ? tema_array[map.major_num] : null;
		if (tema != null && tema.tema != null && map.minor_num < tema.tema.Length) {
			map.s_pow = tema.tema[map.minor_num].s_pow;
		}
		if (mapsmap != null && (mapsmap.avail_bitmap[map.major_num] & (1 << map.minor_num)) == 0) {
			mapsmap.avail_bitmap[map.major_num] |= 1 << map.minor_num;
			mapsmap.n_maps_avail++;
		}
	}

	static void read_map_line (string line, NSD_Map map) {
		string[] c;
		switch (line.Split (',')[0].Trim ()) {
		case "map":
			c = columns (line, 17);
			map.major_num = to_i (c[1]);
			map.minor_num = to_i (c[2]);
			// major must index syukuba_name and minor must be 0 to 5.
			if (map.major_num < 0 || map.major_num >= ma2Global.syukuba_name.Length || map.minor_num < 0 || map.minor_num >= 6) {
				throw new FormatException ("major 0..54, minor 0..5");
			}
			map.start_dngn_id = to_i (c[3]);
			map.goal_dngn_id = to_i (c[4]);
			map.tre_coin = to_i (c[5]);
			map.tre_max = to_i (c[6]);
			map.wm_ratio = to_i (c[7]);
			map.s_pow = to_i (c[8]);
			map.ground_pic = to_i (c[9]);
			map.special_flag_for_win_battle_teki_number = to_i (c[10]);
			map.special_flag_for_win_battle_counter = to_i (c[11]);
			map.special_flag_for_win_battle_flag = to_i (c[12]);
			map.special_flag_for_get_item_target_item_number = to_i (c[13]);
			map.special_flag_for_get_item_counter = to_i (c[14]);
			map.special_flag_for_get_item_flag = to_i (c[15]);
			map.dont_use_special_flag_mission_text = to_text (c[16]);
			break;
		case "tre":
			c = line.Split (',');
			// Every column after the kind is a float, in any number; "tre" alone gives an empty
			// array.
			map.tre_ratio_materials = new float[c.Length - 1];
			for (int i = 1; i < c.Length; i++) {
				map.tre_ratio_materials[i - 1] = float.Parse (c[i].Trim (), CultureInfo.InvariantCulture);
			}
			break;
		case "wm":
			c = line.Split (',');
			map.wm = new int[c.Length - 1];
			for (int i = 1; i < c.Length; i++) {
				map.wm[i - 1] = to_i (c[i]);
			}
			break;
		case "dngn":
			c = columns (line, 9);
			NSD_Map.NSD_DNGN d = new NSD_Map.NSD_DNGN ();
			d.x = to_i (c[1]);
			d.y = to_i (c[2]);
			if (d.x < 0 || d.x >= 10 || d.y < 0 || d.y >= 10) {
				throw new FormatException ("x, y 0..9");
			}
			d.dngn_id = to_i (c[3]);
			d.dngn_type = to_i (c[4]);
			d.noEnter_N = to_i (c[5]) != 0;
			d.noEnter_E = to_i (c[6]) != 0;
			d.noEnter_W = to_i (c[7]) != 0;
			d.noEnter_S = to_i (c[8]) != 0;
			d.items = new List<NSD_Map.NSD_Item> ();
			map.dngn.Add (d);
			break;
		case "item":
			c = columns (line, 13);
			// Items belong to the dngn line read most recently.
			if (map.dngn.Count == 0) {
				throw new FormatException ("item before any dngn");
			}
			NSD_Map.NSD_Item it = new NSD_Map.NSD_Item ();
			it.x = to_i (c[1]);
			it.y = to_i (c[2]);
			it.item_id = to_i (c[3]);
			it.trigger = to_i (c[4]);
			it.tri_tg = to_i (c[5]);
			it.item1_breakable = to_i (c[6]) != 0;
			it.item1_carpet = to_i (c[7]) != 0;
			it.item1_name = c[8].Trim ();
			it.item1_val1 = to_i (c[9]);
			it.item1_val2 = to_i (c[10]);
			it.item1_val3 = to_i (c[11]);
			it.item1_val4 = to_i (c[12]);
			d = map.dngn[map.dngn.Count - 1];
			d.items.Add (it);
			d.n_items = d.items.Count;
			break;
		case "msg":
			c = columns (line, 2);
			NSD_Map.NSD_msg m = new NSD_Map.NSD_msg ();
			m.msg_id = to_i (c[1]);
			m.msg_rec = new List<NSD_Map.Msg_rec> ();
			map.msgs.Add (m);
			break;
		case "rec":
			c = columns (line, 7);
			if (map.msgs.Count == 0) {
				throw new FormatException ("rec before any msg");
			}
			NSD_Map.Msg_rec r = new NSD_Map.Msg_rec ();
			r.trigger = to_i (c[1]);
			r.tri_tg = to_i (c[2]);
			r.flag = to_i (c[3]);
			r.chain_l = to_i (c[4]);
			r.chain_r = to_i (c[5]);
			r.msg = to_text (c[6]);
			// Records belong to the msg line read most recently.
			map.msgs[map.msgs.Count - 1].msg_rec.Add (r);
			break;
		default:
			throw new FormatException ("unknown record kind");
		}
	}

	// 最後の列は残り全部（カンマを含んでよい）
	static string[] columns (string line, int n) {
		// The split stops at n parts, so "rec,1,2,3,4,5,hello, world" with n = 7 keeps "hello,
		// world" whole. Fewer parts throw.
		string[] c = line.Split (new char[] { ',' }, n);
		if (c.Length != n) {
			throw new FormatException (n + " columns expected");
		}
		return c;
	}

	static int to_i (string s) {
		return int.Parse (s.Trim (), CultureInfo.InvariantCulture);
	}

	static string to_text (string s) {
		// A literal backslash followed by n becomes a newline.
		return s.Trim ().Replace ("\\n", "\n");
	}
}
