/*
 * Runs the title screen: continue is enabled only while pref.playing is set, new game asks for
 * confirmation when a game is in progress, and the credit panel slides in with sound toggles whose
 * icons follow the saved settings. Starting over wipes PlayerPrefs but keeps both sound settings,
 * then opens the desc scene in start_tutorial mode.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleController : MonoBehaviour {
	public GameObject	m_credit_bg;

	public GameObject m_b_new;
	public GameObject m_b_continue;
	public GameObject m_b_credit;
	public GameObject m_b_desc;
	public GameObject m_b_new_msg;


	// Use this for initialization
	void Start () {
		// The public button fields are replaced by lookups by name, and the caution message starts
		// hidden.
		m_b_new = GameObject.Find ("b_start_new");
		m_b_continue = GameObject.Find ("b_start_continue");
		m_b_credit = GameObject.Find ("b_credit");
		m_b_desc = GameObject.Find ("b_desc");
		m_b_new_msg = GameObject.Find ("Caution");
		m_b_new_msg.SetActive (false);

		if (ma2Global.RELEASE_NOW) {
			GameObject obj;
			obj = GameObject.Find ("DbugReturnToDevelop");
			if (obj != null) {
				obj.SetActive (false);
			}
		}

		ma2Global.set_scene(ma2Global.MyScene.title);

		if (ma2Global.pref.playing) {
			GameObject.Find ("b_start_continue").GetComponent<UIButton>().isEnabled = true;
		} else {
			GameObject.Find ("b_start_continue").GetComponent<UIButton>().isEnabled = false;
		}
	}

	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Clears the move flag so the route scene does not walk the icon on arrival.
	/// </summary>
	public void start_btn() {
		ma2Global.sound_se_click();
		ma2Global.move_castle_to_next_town = false;
		SceneManager.LoadScene ("scn_route");
	}

	/// <summary>
	/// With no game in progress the reset runs at once, and b_new_ok plays its own click.
	/// </summary>
	public void new_btn() {
		if (ma2Global.pref.playing) {
			ma2Global.sound_se_click();
			show_caution_message();
		} else {
			b_new_ok();
		}
	}

	public void desc_btn() {
		ma2Global.sound_se_click();
		ma2Global.m_desc_mode = ma2Global.DescMode.tutorial;
		SceneManager.LoadScene ("scn_desc");
	}

	public void b_return_to_develop_scene() {
		ma2Global.sound_se_click();
		SceneManager.LoadScene("scn_develop");
	}

	public void credit_btn() {
		ma2Global.sound_se_click();

		setup_sound_icons();

		// The panel starts 1136 units below and slides to the origin over 0.2 s; b_close_credit
		// slides it back down without deactivating it.
		m_credit_bg.transform.localPosition = new Vector3(0, -1136,0);
		m_credit_bg.SetActive(true);
		TweenPosition.Begin(m_credit_bg, 0.2f, new Vector3(0,0,0));
	}

	/// <summary>
	/// Sets both the sprite and the button's normal sprite, so the button keeps the right icon when
	/// it returns to its normal state.
	/// </summary>
	void setup_sound_icons() {
		GameObject sound_btn = m_credit_bg.transform.FindChild("credit_bgm").gameObject;
		if (sound_btn != null) {
			if (ma2Global.pref.bgm_is_off) {
				sound_btn.GetComponent<UISprite>().spriteName = "btn_sound_off";
				sound_btn.GetComponent<UIButton>().normalSprite = "btn_sound_off";
			}else{
				sound_btn.GetComponent<UISprite>().spriteName = "btn_sound_on";
				sound_btn.GetComponent<UIButton>().normalSprite = "btn_sound_on";
			}
		}
		sound_btn = m_credit_bg.transform.FindChild("credit_se").gameObject;
		if (sound_btn != null) {
			if (ma2Global.pref.se_is_off) {
				sound_btn.GetComponent<UISprite>().spriteName = "btn_sound_off";
				sound_btn.GetComponent<UIButton>().normalSprite = "btn_sound_off";
			}else{
				sound_btn.GetComponent<UISprite>().spriteName = "btn_sound_on";
				sound_btn.GetComponent<UIButton>().normalSprite = "btn_sound_on";
			}
		}
	}

	public void b_bgm_onoff() {
		ma2Global.sound_bgm_toggle();
		setup_sound_icons();
	}

	/// <summary>
	/// The click comes after the toggle, unlike b_bgm_onoff, which plays none.
	/// </summary>
	public void b_se_onoff() {
		ma2Global.sound_se_toggle();
		setup_sound_icons();
		ma2Global.sound_se_click();
	}

	public void b_midevo_appli() {
		Application.OpenURL("http://midevo.example/apps/");
	}

	public void b_close_credit() {
		ma2Global.sound_se_click();
		TweenPosition.Begin(m_credit_bg, 0.2f, new Vector3(0, -1136,0));
	}


	/// <summary>
	/// Hides the other title buttons while the caution is shown; hide_caution_message restores
	/// them.
	/// </summary>
	void show_caution_message() {
		// --> 他のボタンを全部ボタン別途不可にする。
		m_b_new.SetActive(false);
		m_b_continue.SetActive(false);
		m_b_credit.SetActive(false);
		m_b_desc.SetActive(false);
		m_b_new_msg.SetActive(true);
	}

	void hide_caution_message() {
		// --> 先の逆
		m_b_new.SetActive(true);
		m_b_continue.SetActive(true);
		m_b_credit.SetActive(true);
		m_b_desc.SetActive(true);
		m_b_new_msg.SetActive(false);
	}

	/// <summary>
	/// Sound settings are copied out before PlayerPrefs.DeleteAll and put back after pref is
	/// reloaded, since the wipe clears them too; playing stays false until the route scene sets it.
	/// </summary>
	public void b_new_ok() {
		ma2Global.sound_se_click();

		bool se_is_off = ma2Global.pref.se_is_off;
		bool bgm_is_off = ma2Global.pref.bgm_is_off;

		PlayerPrefs.DeleteAll();
		ma2Global.load_pref();
		ma2Global.pref.playing = false;

		ma2Global.pref.se_is_off = se_is_off;
		ma2Global.pref.bgm_is_off = bgm_is_off;

		ma2Global.m_desc_mode = ma2Global.DescMode.start_tutorial;
		SceneManager.LoadScene ("scn_desc");
	}

	public void b_new_cancel() {
		ma2Global.sound_se_click();
		hide_caution_message();
	}
}
