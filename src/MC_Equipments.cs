/*
 * Equipment table asset: a text field plus per-level entries in inner.
 */
using UnityEngine;

public class MC_Equipments : ScriptableObject {

	public string messages;
	public MC_EquipmentsInnerClass[] inner;
}

 /// <summary>
 /// As ScriptableObjects, inner entries serialize as object references, not inline data.
 /// </summary>
 public class MC_EquipmentsInnerClass : ScriptableObject {

	public int level;
	public float katana_ap;
	public float yoroi_dp;
	public float boots_quick;
	public float suzu_luck;
	public int[] katana_needs;
	public int[] armor_needs;
	public int[] boots_needs;
	public int[] bell_needs;
}
