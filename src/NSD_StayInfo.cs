/*
 * Asset holding just one int array, boss_id, editable in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class NSD_StayInfo : ScriptableObject {

	public int[] boss_id;
}
