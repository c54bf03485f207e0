/*
 * Shows the text pages chosen by m_desc_mode one at a time, moving one page per next_btn. After
 * the last page it loads the scene that mode leads to: scn_route for the final town and the
 * tutorial start, and scn_title otherwise.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// 説明シーン：m_desc_mode のテキストを一枚ずつ見せる
public class DescController : MonoBehaviour {
	public UILabel desc_label;

	string[] m_texts;
	int m_page;

	void Start () {
		ma2Global.set_scene (ma2Global.MyScene.desc);

		switch (ma2Global.m_desc_mode) {
		case ma2Global.DescMode.final_town:
			m_texts = ma2Global.nsd_tutorialinfo.final_text;
			break;
		case ma2Global.DescMode.game_clear:
			m_texts = ma2Global.nsd_tutorialinfo.clear_text;
			break;
		default:
			m_texts = ma2Global.nsd_tutorialinfo.tutorial_text;
			break;
		}
		m_page = 0;
		show_page ();
	}

	void show_page () {
		// With null texts, the first call goes straight to the next scene.
		if (m_texts != null && m_page < m_texts.Length) {
			desc_label.text = m_texts[m_page];
			return;
		}
		// 最後のページの次
		switch (ma2Global.m_desc_mode) {
		case ma2Global.DescMode.final_town:
			ma2Global.move_castle_to_next_town = true;
			SceneManager.LoadScene ("scn_route");
			break;
		case ma2Global.DescMode.start_tutorial:
			SceneManager.LoadScene ("scn_route");
			break;
		default:
			SceneManager.LoadScene ("scn_title");
			break;
		}
	}

	public void next_btn () {
		ma2Global.sound_se_click ();
		m_page++;
		show_page ();
	}
}
