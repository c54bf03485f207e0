/*
 * Asset describing one map: major_num and minor_num, start_dngn_id and goal_dngn_id, treasure and
 * special-flag settings, a dngn list whose entries each carry their own item list, and msgs
 * records grouped by msg_id. The nested classes are plain serializable classes, so Unity stores
 * all of them inline in this asset.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class NSD_Map : ScriptableObject {

	public int major_num;
	public int minor_num;
	public int start_dngn_id;
	public int goal_dngn_id;

	// 宝
	public int tre_coin;
	public float[] tre_ratio_materials;
	public int tre_max;					// 最大宝数

	public int n_wm;
	public int[] wm;

	public int wm_ratio;

	public int s_pow;

	public int ground_pic;

	public int special_flag_for_win_battle_teki_number;
	public int special_flag_for_win_battle_counter;
	public int special_flag_for_win_battle_flag;

	public int special_flag_for_get_item_target_item_number;
	public int special_flag_for_get_item_counter;
	public int special_flag_for_get_item_flag;

	public string dont_use_special_flag_mission_text;

	public int n_dngns;
	/// <summary>
	/// One entry at x, y; each noEnter flag marks one blocked side. n_items is a field of its own,
	/// separate from items.Count.
	/// </summary>
	[System.SerializableAttribute]
	public class NSD_DNGN {
		public int x;
		public int y;
		public int dngn_id;
		public int dngn_type;

		// 結界
		public bool noEnter_N;
		public bool noEnter_E;
		public bool noEnter_W;
		public bool noEnter_S;

		public int n_items;
		public List<NSD_Item> items;
	}

	[System.SerializableAttribute]
	public class NSD_Item {
		public int x;
		public int y;
		public int item_id;
		public int trigger;
		public int tri_tg;
		public bool item1_breakable;
		public bool item1_carpet;
		public string item1_name;
		public int item1_val1;
		public int item1_val2;
		public int item1_val3;
		public int item1_val4;
	}

	public List<NSD_DNGN> dngn;

	/// <summary>
	/// A message group: one msg_id with its list of Msg_rec entries.
	/// </summary>
	[System.SerializableAttribute]
	public class NSD_msg {
		public int msg_id;
		public List<Msg_rec> msg_rec;
	}

	[System.SerializableAttribute]
	public class Msg_rec {
		public int trigger;
		public int tri_tg;
		public string msg;
		public int flag;
		public int chain_l;
		public int chain_r;
	}

	public List<NSD_msg> msgs;
}
