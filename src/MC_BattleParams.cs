/*
 * Unity asset of battle and map tuning numbers, read as plain public fields.
 */
using UnityEngine;

public class MC_BattleParams : ScriptableObject {

	public float sen_A;
	public float yoke_B;
	public float nige_C;

	// Attacking start
	public float normal_A;
	public float normal_ratio_max;

	public float kaisin_A;
	public float kaisin_ratio_max;

	public float kiseki_A;
	public float kiseki_ratio_max;

	public float yaruki_kaifuku;

	public float monster_kaifuku_ratio_D;
	public float monster_kaifuku_ratio_E;

	// 攻撃力
	public float monster_sp_attack_ratio;	// 特殊攻撃時の倍率

	public float monster_yoke_ratio;

	// Map start
	public int munites_per_one_gem;
	/// <summary>
	/// The initializer gives new instances 100 slots each; lengths saved in an asset replace this.
	/// </summary>
	public int[] floor_minutes = new int[100];
	public int[] floor_coins = new int[100];
	// Map end
}
