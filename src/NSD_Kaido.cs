/*
 * Asset holding syukuba, an array of NSD_Kaido_One entries.
 */
using UnityEngine;

[System.Serializable]
public class NSD_Kaido : ScriptableObject {

	/// <summary>
	/// This is a plain serializable class, so each entry is stored inside the asset itself.
	/// </summary>
	[System.Serializable]
		public class NSD_Kaido_One {
		public int kaidou_n_stages;
		public int kaidou_force;
		public string kaidou_comment;
		public int kaidou_bg_number;
		public int kaidou_fee;

		public int kaidou_n_teki;
		public int[] kaidou_teki;
		public int kaidou_boss_number;
	}
	
	public NSD_Kaido_One[] syukuba;
}
