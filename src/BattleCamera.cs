/*
 * Moves the attack circles kept in ma2Global.ac while they are shown and moving, and copies their
 * position and size onto the two circle objects every frame. restart_circle resets them to their
 * original size and speed at ±150 and starts them. stop_circle freezes them and stores how much
 * they overlap in ma2Global.ac_persentage. set_persentage_label shows that share, scaled.
 */
using UnityEngine;
using System;

// 攻撃円を動かして、止めたときの重なり具合を ma2Global.ac_persentage に出す
public class BattleCamera : MonoBehaviour {
	const float K_AREA = 300;      // バトルエリアは ±300
	const float K_START_X = 150;   // 円の出発点（中心の左右）

	public UILabel m_persentage_label;
	public GameObject m_circle_0;
	public GameObject m_circle_1;

	void Update () {
		for (int i = 0; i < ma2Global.K_MAX_CIRCLES; i++) {
			if (ma2Global.show_attack_circle && ma2Global.attack_circle_was_moving) {
				// Passed by ref so the move writes into the ma2Global.ac element itself.
				move_circle (ref ma2Global.ac[i]);
			}
			GameObject obj = i == 0 ? m_circle_0 : m_circle_1;
			obj.SetActive (ma2Global.show_attack_circle);
			obj.transform.localPosition = ma2Global.ac[i].center_pos;
			obj.transform.localScale = new Vector3 (ma2Global.ac[i].size, ma2Global.ac[i].size, 1);
		}
	}

	void move_circle (ref ma2Global.AttackCircle c) {
		if (c.move == ma2Global.CircleMove.none) {
			return;
		}
		// rand は平均一秒に一回向きを変える
		if (c.move == ma2Global.CircleMove.rand && UnityEngine.Random.value < Time.deltaTime) {
			// Keeps the speed's magnitude and picks a new random direction.
			double speed = Math.Sqrt (c.speed_h * c.speed_h + c.speed_v * c.speed_v);
			double angle = UnityEngine.Random.value * 2 * Math.PI;
			c.speed_h = (float)(speed * Math.Cos (angle));
			c.speed_v = (float)(speed * Math.Sin (angle));
		}
		// Size is used as the radius, so the centre stays within ±(300 − size) and the whole
		// circle stays in the area; size 100 gives ±200, and a size of 300 or more pins the centre
		// at 0.
		float lim = Math.Max (0, K_AREA - c.size);
		bounce (ref c.center_pos.x, ref c.speed_h, lim);
		bounce (ref c.center_pos.y, ref c.speed_v, lim);
	}

	/// <summary>
	/// Moves, then on passing a limit clamps to it and reverses. With lim 200, pos 195, speed 600
	/// and dt 0.016, pos becomes 204.6, is clamped to 200, and speed becomes −600.
	/// </summary>
	static void bounce (ref float pos, ref float speed, float lim) {
		pos += speed * Time.deltaTime;
		if (pos > lim || pos < -lim) {
			pos = Math.Clamp (pos, -lim, lim);
			speed = -speed;
		}
	}

	public void restart_circle () {
		for (int i = 0; i < ma2Global.K_MAX_CIRCLES; i++) {
			ma2Global.ac[i].size = ma2Global.ac[i].size_org;
			ma2Global.ac[i].speed_h = ma2Global.ac[i].speed_org_h;
			ma2Global.ac[i].speed_v = ma2Global.ac[i].speed_org_v;
			ma2Global.ac[i].center_pos = new Vector3 (i == 0 ? -K_START_X : K_START_X, 0, 0);
		}
		ma2Global.attack_circle_was_moving = true;
	}

	public void stop_circle () {
		ma2Global.attack_circle_was_moving = false;
		ma2Global.ac_persentage = overlap (ma2Global.ac[0], ma2Global.ac[1]);
	}

	// 重なった面積 ÷ 小さい方の円の面積
	static double overlap (ma2Global.AttackCircle a, ma2Global.AttackCircle b) {
		double dx = a.center_pos.x - b.center_pos.x;
		double dy = a.center_pos.y - b.center_pos.y;
		double d = Math.Sqrt (dx * dx + dy * dy);
		double r1 = a.size, r2 = b.size;
		double small = Math.Min (r1, r2);
		if (small <= 0 || d >= r1 + r2) {
			return 0;
		}
		if (d <= Math.Abs (r1 - r2)) {
			return 1;
		}
		double area = r1 * r1 * Math.Acos ((d * d + r1 * r1 - r2 * r2) / (2 * d * r1))
			+ r2 * r2 * Math.Acos ((d * d + r2 * r2 - r1 * r1) / (2 * d * r2))
			- 0.5 * Math.Sqrt ((-d + r1 + r2) * (d + r1 - r2) * (d - r1 + r2) * (d + r1 + r2));
		return Math.Min (1, area / (Math.PI * small * small));
	}

	public void set_persentage_label (float p) {
		// With p = 1 and an overlap of 0.456, this shows "46%".
		m_persentage_label.text = (p * ma2Global.ac_persentage * 100).ToString ("0") + "%";
	}
}
