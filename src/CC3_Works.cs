/*
 * Runs the castle job panel, which shows two of six jobs at a time in the slots btn_1 and btn_2.
 * show_job_window opens the panel and starts show_new_jobs, which picks a pair by tema_sequence
 * (1-2, then 3-4, then 5-6) and starts over once all six are finished. The player taps a slot,
 * sees the confirm cover and, through works_go, loads the map scene. On the way back, the panel
 * plays a success or failure sequence. While m_return_from_dngn_sequence is set, taps and closing
 * are ignored. Progress lives in ma2Global.pref (major_num, minor_num, tema_end, tema_finish),
 * which the success path saves.
 */
using UnityEngine;
using System.Collections;

public class CC3_Works : MonoBehaviour {

	public GameObject m_works_cover;

	/// <summary>
	/// Number of jobs for each major. Indices at or above it hide a slot, and get_ix_of_sequence
	/// scans only this many.
	/// </summary>
	const int n_tema_shigoto = 6;
	/// <summary>
	/// Tema indices shown in btn_1 and btn_2, in that order. The array is allocated in Start.
	/// </summary>
	int[] show_index;
	/// <summary>
	/// Set while the post-dungeon message runs. While it is set, works_show, works_close and both
	/// tap handlers return early.
	/// </summary>
	bool m_return_from_dngn_sequence;
	public CastleController m_castle_controller;

	public GameObject m_btn_1_work;
	public GameObject m_btn_2_kaji;
	public GameObject m_btn_3_mon;
	public GameObject m_btn_4_status;
	public GameObject m_btn_5_itemlist;
	public GameObject m_btn_2_kaji_upgrade;

	/// <summary>
	/// Job index chosen in confirm and read by works_go.
	/// </summary>
	int tema_ix;


	// Use this for initialization
	void Start () {
		show_index = new int[2];
		m_return_from_dngn_sequence = false;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	//--------------------
	void show_one_work(string button_name, int ix){
		GameObject go = m_works_cover.transform.FindChild (button_name).gameObject;

		// An index with no job behind it hides the slot.
		if (ix >= n_tema_shigoto) {
			// パネルがまだ無いんです…
			go.SetActive (false);
			return;
		}
		go.SetActive (true);
		// Starting from zero scale makes the slot pop in over 0.3 seconds.
		go.transform.localScale = new Vector3 (0, 0, 0);
		TweenScale.Begin (go, 0.3f, new Vector3 (1, 1, 1));

		GameObject ck = go.transform.FindChild ("ck_1").gameObject;
		// A finished job shows its check mark, and its button is disabled so it can't be picked
		// again.
		ck.SetActive( ma2Global.pref.tema_end[ ma2Global.pref.major_num, ix]);

		go.GetComponent<UIButton> ().isEnabled = !ma2Global.pref.tema_end[ ma2Global.pref.major_num, ix];
			
		GameObject name = go.transform.FindChild ("name_1").gameObject;
		UILabel label_name = name.GetComponent<UILabel> ();
		// The label is 1-based, so ix 2 shows as "3 " followed by the job name.
		label_name.text = (ix + 1).ToString () + " " +
			ma2Global.nsd_tema.tema [ix].name;

		GameObject coin = go.transform.FindChild ("coin_1").gameObject;
		UILabel label_coin = coin.GetComponent<UILabel> ();
		// "#,0" groups thousands, so 12000 becomes "12,000両".
		label_coin.text = ma2Global.nsd_tema.tema [ix].gold.ToString ("#,0") + "両";
	}

	int get_ix_of_sequence(int seq){
		// Returns the first index whose tema_sequence equals seq. If none matches, it falls back
		// to index 0.
		for (int i = 0; i < n_tema_shigoto; i++) {
			if (ma2Global.nsd_tema.tema [i].tema_sequence == seq) {
				return i;
			}
		}
		return 0;
	}

	//--------------------
	IEnumerator show_new_jobs(){

		// Captured before the pair is picked, so the reset branch below can be detected
		// afterwards.
		bool old_flag = ma2Global.pref.tema_finish [ma2Global.pref.major_num];

		// 画面を閉じてから
		m_works_cover.transform.FindChild ("btn_1").gameObject.SetActive (false);
		m_works_cover.transform.FindChild ("btn_2").gameObject.SetActive (false);
		yield return new WaitForSeconds (0.1f);

		// ２つ取って来る。
		if (
			!ma2Global.pref.tema_end [ma2Global.pref.major_num, get_ix_of_sequence (1)] ||
			!ma2Global.pref.tema_end [ma2Global.pref.major_num, get_ix_of_sequence (2)]) {
			// 海賊城
			show_index[0] = get_ix_of_sequence (1);
			// The first pair with any unfinished job is shown. If sequence 1 is done and 2 is not,
			// both still show, with 1 checked and disabled.
			show_index[1] = get_ix_of_sequence (2);
		}
		else if(
			!ma2Global.pref.tema_end [ma2Global.pref.major_num, get_ix_of_sequence (3)] ||
			!ma2Global.pref.tema_end [ma2Global.pref.major_num, get_ix_of_sequence (4)]){
			// ダンゴ砦
			show_index[0] = get_ix_of_sequence (3);
			show_index[1] = get_ix_of_sequence (4);
		}
		else if(
			!ma2Global.pref.tema_end [ma2Global.pref.major_num, get_ix_of_sequence (5)] ||
			!ma2Global.pref.tema_end [ma2Global.pref.major_num, get_ix_of_sequence (6)]){
			// 雪月花城
			show_index[0] = get_ix_of_sequence (5);
			show_index[1] = get_ix_of_sequence (6);
		}
		else{
			// 海賊城
			ma2Global.pref.tema_finish [ma2Global.pref.major_num] = true;
			// All six are finished. tema_finish is set and tema_end is cleared by index 0-5 for
			// this major, so the cycle restarts at sequences 1 and 2.
			ma2Global.pref.tema_end [ma2Global.pref.major_num, 0] = false;
			ma2Global.pref.tema_end [ma2Global.pref.major_num, 1] = false;
			ma2Global.pref.tema_end [ma2Global.pref.major_num, 2] = false;
			ma2Global.pref.tema_end [ma2Global.pref.major_num, 3] = false;
			ma2Global.pref.tema_end [ma2Global.pref.major_num, 4] = false;
			ma2Global.pref.tema_end [ma2Global.pref.major_num, 5] = false;

			show_index [0] = get_ix_of_sequence (1);
			show_index [1] = get_ix_of_sequence (2);
		}
		// The second slot appears 0.1 seconds after the first.
		show_one_work ("btn_1", show_index[0]);
		yield return new WaitForSeconds (0.1f);
		show_one_work ("btn_2", show_index[1]);

		// 新たに任務が出たときの演出
		if (old_flag != ma2Global.pref.tema_finish [ma2Global.pref.major_num]) {
			yield return new WaitForSeconds (1f);
			//メッセージ表示
			show_msg(ma2Text.get_work_msg_3());
		} 
	}

	//--------------------
	public void show_job_window(bool return_from_dngn){
		// The click sound plays only when the player opens the panel, not when it reopens after
		// the dungeon.
		if (!return_from_dngn) {
			m_castle_controller.se_click ();
		}
		// If the panel is already open, the call acts as a toggle and closes it.
		if (m_works_cover.activeSelf) {
			works_close ();
			return;
		}

		m_return_from_dngn_sequence = return_from_dngn;

		m_works_cover.SetActive (true);

		GameObject go = m_works_cover.transform.FindChild ("Msg_panel").gameObject;
		go.SetActive (false);

		// show_new_jobs runs alongside the success coroutine. The success coroutine waits 2
		// seconds, so both slots are filled before its check mark is placed.
		StartCoroutine (show_new_jobs ());

		if (return_from_dngn) {
			if (ma2Global.final_job_is_success) {
				StartCoroutine (success_job_sequence ());
			} else {
				fail_job_sequence ();
			}
		} else {
			new_job_sequence ();
		}

		// The main castle buttons stay disabled until works_close turns them back on.
		setup_button_enable_status (false);
	}

	//--------------------
	public void works_show(){
		// Ignored while the post-dungeon sequence is running.
		if (m_return_from_dngn_sequence) {
			return;
		}
		show_job_window (false);
	}

	//--------------------
	void confirm(int tg){
		m_castle_controller.se_click ();
		GameObject go_bg = m_works_cover.transform.FindChild ("work_confirm_cover").gameObject;
		go_bg.SetActive (true);

		// Kept so that works_go starts this job if confirmed.
		tema_ix = tg;

		GameObject title = go_bg.transform.FindChild ("tx_title").gameObject;
		GameObject tx_coin = go_bg.transform.FindChild ("tx_coin").gameObject;
		GameObject tx_spow = go_bg.transform.FindChild ("tx_spow").gameObject;
		
		UILabel label_title = title.GetComponent<UILabel> ();
		UILabel label_coin = tx_coin.GetComponent<UILabel> ();
		UILabel label_spow = tx_spow.GetComponent<UILabel>();

		label_title.text = (tema_ix+1).ToString()+" "+ ma2Global.nsd_tema.tema [tema_ix].name;
		label_coin.text = ma2Global.nsd_tema.tema [tema_ix].gold.ToString ("#,0")+"両";
		label_spow.text = ma2Global.nsd_tema.tema [tema_ix].s_pow.ToString ("#,0");
	}

	//--------------------
	void show_msg(string msg){
		GameObject go = m_works_cover.transform.FindChild ("Msg_panel").gameObject;

		GameObject go_msg = go.transform.FindChild ("msg").gameObject;
		UILabel label_msg = go_msg.GetComponent<UILabel> ();
		label_msg.text = msg;
		go.SetActive (true);
		UISprite uisp = go.GetComponent<UISprite> ();
		// The message panel starts transparent and fades in over 0.1 seconds.
		uisp.alpha = 0;
		TweenAlpha.Begin (go, 0.1f, 1f);
	}

	//--------------------
	IEnumerator success_job_sequence(){
		m_castle_controller.se_window_open ();

		// Cleared first, so the reward is not paid again the next time the window opens from the
		// dungeon.
		ma2Global.final_job_is_success = false;

		show_msg ("先の世直し仕事はグッジョブでしたぞ\n" +
			"報酬" + ma2Global.nsd_tema.tema [ma2Global.pref.minor_num].gold.ToString ("#,0") +
			"両を\nお受け取りくだされ。");
		yield return new WaitForSeconds (2f);

		// 対応した「btn_1」「btn_2」のcheck_markを付ける。
		int btnix = ( ma2Global.nsd_tema.tema [ ma2Global.pref.minor_num].tema_sequence - 1) % 2;
		GameObject btn = m_works_cover.transform.FindChild ("btn_" + (btnix+1).ToString()).gameObject;
		GameObject ck = btn.transform.FindChild ("ck_1").gameObject;
		ck.SetActive (true);

		ck.transform.localScale = new Vector3 (0, 0, 0);
		// The check mark overshoots to double size, then settles back to 1 after 0.1 seconds.
		TweenScale.Begin (ck, 0.1f, new Vector3 (2, 2, 2));
		yield return new WaitForSeconds (0.1f);
		TweenScale.Begin (ck, 0.1f, new Vector3 (1, 1, 1));

		m_castle_controller.se_clear_job ();

		// データの記録
		ma2Global.pref.items [0] += ma2Global.nsd_tema.tema[ma2Global.pref.minor_num].gold;
		ma2Global.pref.tema_end [ma2Global.pref.major_num, ma2Global.pref.minor_num] = true;
		ma2Global.save_pref ();

		yield return new WaitForSeconds (0.1f);

		btn.GetComponent<UIButton> ().isEnabled = false;

		// 新たに２つ出して演出する。
		if(ma2Global.pref.tema_end [ma2Global.pref.major_num, show_index [0]] &&
			ma2Global.pref.tema_end [ma2Global.pref.major_num, show_index [1]]){
			yield return new WaitForSeconds (0.3f);
			StartCoroutine (show_new_jobs ());
		}

		// 再入場用のスイッチをオフにして、他のボタンが押せるようにしておく。
		m_return_from_dngn_sequence = false;
	}

	//--------------------
	void fail_job_sequence(){
		show_msg (ma2Text.get_work_msg_4 ());
		// The failure and normal-open paths unlock the panel at once, while the success path
		// unlocks it only at the end of its coroutine.
		m_return_from_dngn_sequence = false;
	}

	//--------------------
	void new_job_sequence(){
		if (ma2Global.pref.tema_finish [ma2Global.pref.major_num]) {
			show_msg (ma2Text.get_work_msg_3 ());
		} else {
			show_msg (ma2Text.get_work_msg_1 ());
		}
		m_return_from_dngn_sequence = false;
	}

	//--------------------
	void setup_button_enable_status(bool new_enabled){
		// Enables or disables all six castle menu buttons together.
		m_btn_1_work.GetComponent<UIButton> ().isEnabled = new_enabled;
		m_btn_2_kaji.GetComponent<UIButton> ().isEnabled = new_enabled;
		m_btn_3_mon.GetComponent<UIButton> ().isEnabled = new_enabled;
		m_btn_4_status.GetComponent<UIButton> ().isEnabled = new_enabled;
		m_btn_5_itemlist.GetComponent<UIButton> ().isEnabled = new_enabled;
		m_btn_2_kaji_upgrade.GetComponent<UIButton> ().isEnabled = new_enabled;
	}

	//--------------------
	public void works_close(){
		// Closing is blocked during the post-dungeon sequence. Otherwise it hides the panel and
		// restores the menu buttons.
		if (m_return_from_dngn_sequence) {
			return;
		}
		m_castle_controller.se_click ();
		m_works_cover.SetActive (false);
		setup_button_enable_status (true);
	}

	//--------------------
	public void works_tap_1(){
		if (m_return_from_dngn_sequence) {
			return;
		}
		// Opens the confirm cover for the job shown in this slot.
		confirm (show_index[0]);
	}

	//--------------------
	public void works_tap_2(){
		if (m_return_from_dngn_sequence) {
			return;
		}
		confirm (show_index[1]);
	}

	//--------------------
	public void works_go(){
		m_castle_controller.se_click ();

		// Resource names are zero-padded. Major 1 with minor 4 loads "map_001_004" and "tema_001".
		ma2Global.pref.minor_num = tema_ix;
		ma2Global.nsd_map = Resources.Load<NSD_Map> ("map_" + ma2Global.pref.major_num.ToString("000") + 
			"_" + ma2Global.pref.minor_num.ToString("000"));
		ma2Global.nsd_tema = Resources.Load<NSD_Tema> ("tema_" + ma2Global.pref.major_num.ToString("000"));
		ma2Global.pref.start_new_map (ma2Global.pref.major_num, ma2Global.pref.minor_num);
		// Tells the castle to reopen this window when the scene returns.
		ma2Global.show_job_window_when_open_castle = true;
		UnityEngine.SceneManagement.SceneManager.LoadScene ("scn_map");
	}

	//--------------------
	public void works_cancel(){
		m_castle_controller.se_click ();

		// Only hides the confirm cover. tema_ix keeps its last value.
		GameObject go_bg = m_works_cover.transform.FindChild ("work_confirm_cover").gameObject;
		go_bg.SetActive (false);
	}
}
