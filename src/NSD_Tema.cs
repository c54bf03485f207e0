/*
 * Asset pairing major_num with tema, an array of NSD_Tema_One entries.
 */
using UnityEngine;

[System.Serializable]
public class NSD_Tema : ScriptableObject {

	public int major_num;

	/// <summary>
	/// This is a plain serializable class, so each entry is stored inline in the asset.
	/// </summary>
	[System.Serializable]
		public class NSD_Tema_One {
		public string name;
		public int gold;
		public int start_flag;
		public int end_flag;
		public int tema_sequence;
		public int tema_is_yonaoshi;
		public int flag_range_from;
		public int flag_range_to;
		public int s_pow;
	}
	
	public NSD_Tema_One[] tema;
}
