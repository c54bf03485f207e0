/*
 * Asset pairing a count, n_maps_avail, with the int array avail_bitmap.
 */
using UnityEngine;

[System.Serializable]
public class NSD_MapsMap : ScriptableObject {

	public int n_maps_avail;
	public int[] avail_bitmap;
}
