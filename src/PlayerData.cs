/*
 * Save data, turned into JSON by PrefsSerialize. Story flags are kept as a bit array. check_data
 * grows the arrays of an older save to the current sizes. start_new_map resets the per-map state
 * before a map is played.
 */
using System;
using System.Collections.Generic;

// セーブデータ（PrefsSerialize で JSON にする）
[Serializable]
public class PlayerData {
	public const int K_MAX_FLAGS = 27500;
	const int N_SYUKUBA = 55;
	const int N_TEMA = 6;
	const int N_DNGN_GRID = 10;

	public int    major_num;
	public int    minor_num;
	public bool   playing;
	public bool   se_is_off;
	public bool   bgm_is_off;
	public bool   kaido_ok;
	public bool   dngn_now;
	public bool   now_debugging_only_tema;
	public bool   mon_status_may_be_changed;

	public string neko_name = "にゃんこ";
	public int    neko_level = 1;
	public int    neko_exp;
	public int    neko_katana_level = 1;
	public int    neko_yoroi_level = 1;
	public int    neko_boots_level = 1;
	public int    neko_suzu_level = 1;
	public int    spow;
	public int    cur_castle_floors = 1;
	public int    n_blue_key;
	public int    n_gold_key;
	public int    latest_ground_pic;

	public int    [] items      = new int[50];
	public bool   [] item_found = new bool[50];
	public bool   [] syukuba_can_go = new bool[N_SYUKUBA];
	public bool   [] syukuba_gone   = new bool[N_SYUKUBA];
	public bool   [,] tema_end      = new bool[N_SYUKUBA, N_TEMA];
	public bool   [] tema_finish    = new bool[N_SYUKUBA];
	public int    [,] tre_get_counter = new int[N_SYUKUBA, N_TEMA];

	// モンスター番号で引く（[0] は使わない）
	public bool   [] mon_shown = new bool[ma2Global.n_monster + 1];
	public int    [] mon_new   = new int[ma2Global.n_monster + 1];
	public int    [] mon_count = new int[ma2Global.n_monster + 1];
	public int    [] mon_level = new int[ma2Global.n_monster + 1];
	public int    [] living_monster_num = new int[ma2Global.K_MAX_ROOMS]; // 部屋 → モンスター番号、0 は空き
	public int    [] helpers   = new int[ma2Global.K_MAX_HELPERS];
	public int    n_helpers;

	public int    special_flag_for_win_battle_counter;
	public int    special_flag_for_get_item_counter;

	/// <summary>
	/// 27500 / 32 + 1 = 860 ints, enough for bits 0 to 27519. Flag n is bit n &amp; 31 of word n
	/// &gt;&gt; 5, so flag 33 is bit 1 of word 1.
	/// </summary>
	public int    [] flags = new int[K_MAX_FLAGS / 32 + 1]; // ストーリーフラグ（ビット）

	// 今のマップの状態
	public List<int> broken_items = new List<int>();
	public bool   [,] dngn_shown  = new bool[N_DNGN_GRID, N_DNGN_GRID];
	public bool   [,] takarabako_placed = new bool[N_DNGN_GRID, N_DNGN_GRID];

	/// <summary>
	/// Post town 0 starts reachable and visited.
	/// </summary>
	public PlayerData () {
		syukuba_can_go[0] = true;
		syukuba_gone[0] = true;
	}

	public bool get_flag (int n) {
		// Flags outside 1 to K_MAX_FLAGS read as false.
		return n > 0 && n <= K_MAX_FLAGS && (flags[n >> 5] & (1 << (n & 31))) != 0;
	}

	// n > 0 で立てる、n < 0 で -n を下ろす
	public void set_flag (int n) {
		int f = Math.Abs (n);
		if (f == 0 || f > K_MAX_FLAGS) {
			return;
		}
		if (n > 0) {
			flags[f >> 5] |= 1 << (f & 31);
		} else {
			flags[f >> 5] &= ~(1 << (f & 31));
		}
	}

	public bool is_item_broken (int id) {
		// −1 never counts as broken, and break_item neither stores it nor stores the same id
		// twice.
		return id != -1 && broken_items.Contains (id);
	}

	public void break_item (int id) {
		if (!is_item_broken (id) && id != -1) {
			broken_items.Add (id);
		}
	}

	/// <summary>
	/// x and y must be 0 to 9, or the array access throws.
	/// </summary>
	public void enter_dngn (int x, int y) {
		dngn_shown[x, y] = true;
	}

	public bool is_dngn_shown (int x, int y) {
		return dngn_shown[x, y];
	}

	public void place_takarabako (int x, int y) {
		takarabako_placed[x, y] = true;
	}

	public bool can_takarabako_place (int x, int y) {
		return !takarabako_placed[x, y];
	}

	// マップを最初から始める
	public void start_new_map (int major, int minor) {
		broken_items.Clear ();
		dngn_shown = new bool[N_DNGN_GRID, N_DNGN_GRID];
		takarabako_placed = new bool[N_DNGN_GRID, N_DNGN_GRID];
		special_flag_for_win_battle_counter = 0;
		special_flag_for_get_item_counter = 0;
		NSD_Tema tema = ma2Global.nsd_tema;
		if (tema != null && tema.tema != null && minor >= 0 && minor < tema.tema.Length) {
			for (int n = tema.tema[minor].flag_range_from; n <= tema.tema[minor].flag_range_to; n++) {
				set_flag (-n);
			}
		}
	}

	// 古いセーブの配列を今の大きさにする
	public void check_data () {
		fit (ref items, 50);
		fit (ref item_found, 50);
		fit (ref syukuba_can_go, N_SYUKUBA);
		fit (ref syukuba_gone, N_SYUKUBA);
		fit (ref tema_end, N_SYUKUBA, N_TEMA);
		fit (ref tema_finish, N_SYUKUBA);
		fit (ref tre_get_counter, N_SYUKUBA, N_TEMA);
		fit (ref mon_shown, ma2Global.n_monster + 1);
		fit (ref mon_new, ma2Global.n_monster + 1);
		fit (ref mon_count, ma2Global.n_monster + 1);
		fit (ref mon_level, ma2Global.n_monster + 1);
		fit (ref living_monster_num, ma2Global.K_MAX_ROOMS);
		fit (ref helpers, ma2Global.K_MAX_HELPERS);
		fit (ref flags, K_MAX_FLAGS / 32 + 1);
		fit (ref dngn_shown, N_DNGN_GRID, N_DNGN_GRID);
		fit (ref takarabako_placed, N_DNGN_GRID, N_DNGN_GRID);
		if (broken_items == null) {
			broken_items = new List<int>();
		}
	}

	/// <summary>
	/// Array.Resize keeps existing elements, and on null it makes a new array of length n.
	/// </summary>
	static void fit<T> (ref T[] a, int n) {
		if (a == null || a.Length < n) {
			Array.Resize (ref a, n);
		}
	}

	/// <summary>
	/// Rebuilt at exactly n × m whenever either dimension is short, copying the overlapping block;
	/// a 50 × 6 array fitted to 55 × 6 keeps rows 0 to 49, and rows 50 to 54 are false.
	/// </summary>
	static void fit<T> (ref T[,] a, int n, int m) {
		if (a != null && a.GetLength (0) >= n && a.GetLength (1) >= m) {
			return;
		}
		T[,] b = new T[n, m];
		for (int i = 0; a != null && i < Math.Min (n, a.GetLength (0)); i++) {
			for (int j = 0; j < Math.Min (m, a.GetLength (1)); j++) {
				b[i, j] = a[i, j];
			}
		}
		a = b;
	}
}
