/*
 * Rank table asset: a text field plus per-level stat entries in inner.
 */
using UnityEngine;

public class MC_Nekos : ScriptableObject {

	public string messages;
	public MC_NekosInnerClass[] inner;
}

 /// <summary>
 /// Entries are ScriptableObjects, so inner holds object references rather than inline values.
 /// </summary>
 public class MC_NekosInnerClass : ScriptableObject {

	public int level;						// 猫の階級
	public string shogo;						// 猫の称号
	public float yaruki;						// やる気
	public float attack_pow;						// 攻撃力
	public float defence_pow;					// 防御力
	public float quick;						// 素早さ
	public float luck;						// 運
	public int exp;							// 次のレベルに行くために必要な経験値
}
