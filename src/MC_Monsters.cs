using UnityEngine;

public class MC_Monsters : ScriptableObject {

	public string messages;
	public MC_MonstersInnerClass[] inner;
}

 /// <summary>
 /// Each row is its own ScriptableObject. c1_* and c2_* are two parallel sets of size, mode and two
 /// speeds.
 /// </summary>
 public class MC_MonstersInnerClass : ScriptableObject {

	public int teki_number;					// 敵キャラ番号
	public string teki_name;					// 名前
	public int pic_num;						// picture number
	public float nakama;						// 仲間よび
	public float yaruki;						// やる気
	public float attack_pow;						// 攻撃力
	public float defence_pow;						// 防御力
	public float quick;						// 素早さ
	public float luck;						// 運

	public int c1_size;						// ジャンプ力（大きさ）
	public ma2Global.CircleMove c1_mode;			// 移動形
	public int c1_speed_h;
	public int c1_speed_v;

	public int c2_size;						// ジャンプ力（大きさ）
	public ma2Global.CircleMove c2_mode;			// 移動形
	public int c2_speed_h;
	public int c2_speed_v;

	public float sa_yaruki_kaifuku;				// やる気回復	変数最大値を入力
	public float sa_change_attack_pow;				// 攻撃力u変化	倍率で入力
	public float sa_attack_n_bai;				// 単独攻撃		倍数
	public float sa_kanashibari;					// 金縛り		出現率
	public float sa_down_neko_ap;				// 猫力 攻UP	攻撃力差分
	public float sa_down_neko_dp;				// 猫力 守UP	防御力差分

	public int exp;							// 倒したときの経験値
	/// <summary>
	/// An int, unlike the float ratios nearby, so fractional values cannot be stored.
	/// </summary>
	public int runaway;						// 逃げられる場合の比率

	public float force_drop_ratio;				// 各種ドロップ率
	public float hand_drop_ratio;
	public int coin_numbers;					// コイン枚数

	/// <summary>
	/// Color defaults to all zeros, fully transparent, until it is set in the asset.
	/// </summary>
	public Color col;

	public int wait_counter;					// ウエイトするメータ数

	public int max_mon_level;					// 修行最大レベル
	public ma2Global.MonsterType mon_type;		// 敵キャラタイプ

	public int rare;							// レアモンス
	public string info_text;
}
