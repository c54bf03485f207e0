/*
 * Runs the castle screen's pop-up UI: one message cover that announces monsters joining or
 * levelling up and equipment upgrades, plus panels for equipment upgrades, the item list and
 * status. Update polls saved per-monster flags and, while neither the work cover nor the message
 * cover is open, shows one join message per pass; once the flags run out it shows a helper hint
 * and saves. The equipment panel opens through show_buki_list and is redrawn by buki_reset, which
 * reads the current level from prefs and matching rows from the equipment table. buki_b_do_up
 * spends items through can_upgrade_buki, raises the level, shows ShowBukiMessage and saves, and
 * its shine timer is read back by Update.
 */
using UnityEngine;

public class CC2_MonsterMessage : MonoBehaviour {
	public GameObject m_MonsterMessageCover = null;

	public GameObject m_buki_cover = null;
	public GameObject m_item_list_cover = null;
	public GameObject m_status_cover = null;

	public CastleController m_castle_controller = null;
	public GameObject m_work_cover = null;

	/// <summary>
	/// Time.time at which ShowBukiMessage started the shine effect; Update compares against it to
	/// hide the effect.
	/// </summary>
	double m_buki_shine_effect_time;
	GameObject m_buki_shine_effect_object;
	/// <summary>
	/// Set only when an effect object was found and activated, and cleared by Update once the
	/// effect is hidden.
	/// </summary>
	bool m_wait_for_buki_shine_effect_disappear;
	/// <summary>
	/// Records that at least one join message was shown since the last hint, so Update shows the
	/// helper hint once after the pending flags are drained.
	/// </summary>
	bool m_helper_message_shown;

	// -------- what kind of message to show? -------------
	public enum MessageType {
		make_helper,
		level_up,
		buki_up
	}

	// --- these should match the tabs in the scene itself
	const int BTA_KATANA = 1;
	/// <summary>
	/// Any code that switches on these values treats a number outside 1 to 4 as the bell.
	/// </summary>
	const int BTB_YOROI = 2;
	const int BTC_BOOTS = 3;
	const int BTD_BELL = 4;
	/// <summary>
	/// Set by buki_reset; buki_b_do_up uses it to choose which equipment to spend for and raise, so
	/// the panel must have been reset first.
	/// </summary>
	int m_cur_buki_tab_number;

	/// <summary>
	/// item_list_reset treats any value other than the normal type as the key tab.
	/// </summary>
	const int ITEM_BUTTON_TYPE_NORMAL = 1;
	const int ITEM_BUTTON_TYPE_KEY = 2;
	/// <summary>
	/// Number of row slots, Base1 to Base9; item_list_reset hides every row from the found count up
	/// to this.
	/// </summary>
	const int NITEMBTN = 9;
	int m_cur_item_list_tab_number;

	// -------------
	void Start () {
		// Both flags start cleared, so the first Update neither hides an effect nor shows the
		// hint.
		m_wait_for_buki_shine_effect_disappear = false;
		m_helper_message_shown = false;
	}

	/// <summary>
	/// Starts an alpha tween on every UISprite and UILabel on the object and beneath it, all with
	/// the same duration and target. Returns the last tween started, labels coming after sprites,
	/// or null when there are none.
	/// </summary>
	protected TweenAlpha TweenAlphaAll(GameObject _goObj, float _fTime, float _fAlpha)
	{
		Debug.Log ("TweenAlphaAll");
		TweenAlpha tweenAlpha = null;

		UISprite[] sprites = _goObj.GetComponentsInChildren<UISprite> ();
		foreach (UISprite w in sprites) {
			tweenAlpha = TweenAlpha.Begin (w.gameObject, _fTime, _fAlpha);
		}

		UILabel[] labels = _goObj.GetComponentsInChildren<UILabel> ();
		foreach (UILabel w in labels) {
			tweenAlpha = TweenAlpha.Begin (w.gameObject, _fTime, _fAlpha);
		}
		
		return tweenAlpha;
	}
	
	// --------- update
	void Update () {
		//-----------
		if (!m_work_cover.activeSelf && !m_MonsterMessageCover.activeSelf) {
			bool showed_message = false;
			
			for (int i=0; i < ma2Global.mc_monsters.inner.Length; i++) {
				// mon_new is indexed by teki_number, not by list position, and the flag is cleared
				// before the message so each monster is announced once. Example: three flagged
				// monsters give three messages over three closings, then the hint.
				if (ma2Global.pref.mon_new[ma2Global.mc_monsters.inner[i].teki_number] == 1) {
					ma2Global.pref.mon_new[ma2Global.mc_monsters.inner[i].teki_number]=0;
					ShowMonsterMessage (MessageType.make_helper,ma2Global.mc_monsters.inner[i].teki_number);
					m_helper_message_shown = true;
					showed_message=true;
					break;
				}
			}
			// Reached on the first idle pass after the last join message; the save also persists
			// the cleared mon_new flags.
			if (m_helper_message_shown && !showed_message) {
				show_monster_helper_message();
				m_helper_message_shown = false;
				ma2Global.save_pref();
			}
		}

		//-----------
		if (m_MonsterMessageCover.activeSelf) {
			// disappear the weapon shine effect after 3.5 seconds
			if ((m_buki_shine_effect_object != null)&&m_wait_for_buki_shine_effect_disappear) {
				// Example: effect started at 10.0; at 13.6 the wait is 3.6, more than 3.5, so the
				// effect is hidden.
				double wait_time = Time.time - m_buki_shine_effect_time;
				if (wait_time > 3.5) {
					m_buki_shine_effect_object.SetActive(false);
					m_wait_for_buki_shine_effect_disappear = false;
				}
			}
		}
	}	// update
	
	// ------------------- monster message
	public void ShowMonsterMessage(MessageType what, int monster_number) {
		m_castle_controller.se_window_open();
		m_MonsterMessageCover.SetActive(true);

		// ----- figure out level
		int this_level = ma2Global.pref.mon_level[monster_number];


		// Maps the monster number to its position in mc_monsters.inner; if nothing matches, the
		// index stays 0 and the first entry's name is used.
		int monster_number_ix = 0;
		for (int i=0; i < ma2Global.mc_monsters.inner.Length; i++) {
			if (ma2Global.mc_monsters.inner[i].teki_number == monster_number) {
				monster_number_ix=i;
				break;
			}
		}

		// --- update text
		GameObject msg_panel = m_MonsterMessageCover.transform.Find ("Msg_panel").gameObject;
		GameObject msg_obj = msg_panel.transform.Find ("msg").gameObject;
		UILabel    msg_label = msg_obj.GetComponent<UILabel> ();
		// buki_up has no case here, so the label keeps whatever text it had.
		switch (what) {
		case MessageType.make_helper:
			msg_label.text = ma2Global.mc_monsters.inner[monster_number_ix].teki_name + "が\n仲間になりました！";
			break;
		case MessageType.level_up:
			msg_label.text = ma2Global.mc_monsters.inner[monster_number_ix].teki_name + "が\nレベル" + this_level.ToString () + "になりました！";
			break;
		}


		// --- update the monster
		GameObject mon_base = m_MonsterMessageCover.transform.Find ("MonBase").gameObject;
		mon_base.SetActive(true);
		GameObject mon_icon = mon_base.transform.Find ("mon_icon").gameObject;
		UISprite mon_icon_sprite = mon_icon.GetComponent<UISprite>();
		mon_icon_sprite.spriteName = ma2Utils.get_monster_sprite_name(monster_number);
		mon_icon.SetActive(true);

		// Both icons share MonBase, so the weapon icon is hidden to leave only the monster shown.
		GameObject buki_icon = mon_base.transform.Find ("buki_icon").gameObject;
		buki_icon.SetActive(false);
	}

	// ------------------- buki message
	public void ShowBukiMessage(int buki_number) {
		m_castle_controller.se_window_open();
		m_MonsterMessageCover.SetActive(true);

		// Resetting the time and object on each call restarts the 3.5-second window for every new
		// message.
		m_buki_shine_effect_time = Time.time;
		m_buki_shine_effect_object = null;

		GameObject obj1 = m_MonsterMessageCover.transform.Find ("MonBase").gameObject;
		if (obj1 != null) {
			obj1 = obj1.transform.Find("buki_icon").gameObject;
		}
		if (obj1 != null) {
			m_buki_shine_effect_object = obj1.transform.Find ("item_levelup_effect").gameObject;
		}

		if (m_buki_shine_effect_object != null) {
			m_buki_shine_effect_object.SetActive(true);
			m_wait_for_buki_shine_effect_disappear = true;
		}
		
		// --- update text
		GameObject msg_panel = m_MonsterMessageCover.transform.Find ("Msg_panel").gameObject;
		GameObject msg_obj = msg_panel.transform.Find ("msg").gameObject;
		UILabel    msg_label = msg_obj.GetComponent<UILabel> ();
		// A number outside 1 to 4 leaves the label unchanged, but the sprite below is still built
		// from it.
		switch (buki_number) {
		case BTA_KATANA:
			msg_label.text = "刀が\nレベル" + ma2Global.pref.neko_katana_level.ToString () + "になりました！";
			break;
		case BTB_YOROI:
			msg_label.text = "鎧が\nレベル" + ma2Global.pref.neko_yoroi_level.ToString () + "になりました！";
			break;
		case BTC_BOOTS:
			msg_label.text = "ブーツが\nレベル" + ma2Global.pref.neko_boots_level.ToString () + "になりました！";
			break;
		case BTD_BELL:
			msg_label.text = "鈴が\nレベル" + ma2Global.pref.neko_suzu_level.ToString () + "になりました！";
			break;
		}
		
		
		// --- update the buki
		GameObject mon_base = m_MonsterMessageCover.transform.Find ("MonBase").gameObject;
		mon_base.SetActive(true);
		GameObject buki_icon = mon_base.transform.Find ("buki_icon").gameObject;
		UISprite buki_icon_sprite = buki_icon.GetComponent<UISprite>();
		// For example, buki 2 gives "pic_sobi_002".
		buki_icon_sprite.spriteName = "pic_sobi_" + buki_number.ToString ("000");
		buki_icon.SetActive(true);
		
		GameObject mon_icon = mon_base.transform.Find ("mon_icon").gameObject;
		mon_icon.SetActive(false);
	}

	// ------------------------ normal message -- "you can make helper"
	public void show_monster_helper_message() {
		m_castle_controller.se_window_open();
		m_MonsterMessageCover.SetActive(true);
		
		// --- update text
		GameObject msg_panel = m_MonsterMessageCover.transform.Find ("Msg_panel").gameObject;
		GameObject msg_obj = msg_panel.transform.Find ("msg").gameObject;
		UILabel    msg_label = msg_obj.GetComponent<UILabel> ();
		msg_label.text = "仲間になったバケ物は\nバトルで助っ人として使えます";
		
		
		// --- do not show the monster
		GameObject mon_base = m_MonsterMessageCover.transform.Find ("MonBase").gameObject;
		mon_base.SetActive(false);
	}

	// --------------------------
	public void TapToClose() {
		m_MonsterMessageCover.SetActive(false);
	}
	
	// =========== UPGRADE 

	// ----- check 
	bool can_upgrade_buki(bool upgrade_now, int which_buki) {
		int old_level;
		switch (which_buki) {
		case BTA_KATANA:
			old_level = ma2Global.pref.neko_katana_level;
			break;
		case BTB_YOROI:
			old_level = ma2Global.pref.neko_yoroi_level;
			break;
		case BTC_BOOTS:
			old_level = ma2Global.pref.neko_boots_level;
			break;
		default: // case BTD_BELL:
			old_level = ma2Global.pref.neko_suzu_level;
			break;
		}
		
		int new_level = old_level+1;
		int new_level_ix = 0;
		// Keeps the last row whose level matches; when none matches, the index stays 0.
		for (int i=0; i < ma2Global.mc_equipments.inner.Length; i++) {
			if (ma2Global.mc_equipments.inner[i].level == new_level) {
				new_level_ix = i;
			}
		}
		
		int n_needs=0;
		for (int i=0; i < 10; i++) {
			int i_need;
			switch (which_buki) {
			case BTA_KATANA:
				i_need = ma2Global.mc_equipments.inner[new_level_ix].katana_needs[i];
				break;
			case BTB_YOROI:
				i_need = ma2Global.mc_equipments.inner[new_level_ix].armor_needs[i];
				break;
			case BTC_BOOTS:
				i_need = ma2Global.mc_equipments.inner[new_level_ix].boots_needs[i];
				break;
			default: // case BTD_BELL:
				i_need = ma2Global.mc_equipments.inner[new_level_ix].bell_needs[i];
				break;
			}
			
			if (i_need > 0) {
				int item_num;
				if (i == 0) {
					// cat
					item_num = i;
				} else  {
					// normal
					item_num = i + 11 - 1;
				}
				if (ma2Global.pref.items[item_num] >= i_need) {
					// OK
					++n_needs;
					if (upgrade_now) {
						ma2Global.pref.items[item_num] -= i_need;
					}
				} else {
					return false;
				}
			}
		}
		
		// A row whose ten needs are all zero counts as not upgradable, so its tab badge stays
		// hidden.
		if (n_needs <= 0) {
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Checks the tabs in order without spending anything and stops at the first that can be
	/// upgraded.
	/// </summary>
	public bool can_upgrade_any_buki() {
		if (can_upgrade_buki(false,BTA_KATANA)) {
			return true;
		}
		if (can_upgrade_buki(false,BTB_YOROI)) {
			return true;
		}
		if (can_upgrade_buki(false,BTC_BOOTS)) {
			return true;
		}
		if (can_upgrade_buki(false,BTD_BELL)) {
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Redraws the whole panel for one tab: tab sprites, icon, from and to levels, stat value, need
	/// slots, up button state and the badges on all four tabs.
	/// </summary>
	void buki_reset(int new_tab_number) {
		m_cur_buki_tab_number = new_tab_number;
		
		GameObject tab_obj;

		tab_obj = m_buki_cover.transform.Find ("Tab1").gameObject;
		tab_obj.GetComponent<UISprite>().spriteName = (m_cur_buki_tab_number == BTA_KATANA) ? "tab_sobi_a_on" : "tab_sobi_a_off";
		tab_obj = m_buki_cover.transform.Find ("Tab2").gameObject;
		tab_obj.GetComponent<UISprite>().spriteName = (m_cur_buki_tab_number == BTB_YOROI) ? "tab_sobi_b_on" : "tab_sobi_b_off";
		tab_obj = m_buki_cover.transform.Find ("Tab3").gameObject;
		tab_obj.GetComponent<UISprite>().spriteName = (m_cur_buki_tab_number == BTC_BOOTS) ? "tab_sobi_c_on" : "tab_sobi_c_off";
		tab_obj = m_buki_cover.transform.Find ("Tab4").gameObject;
		tab_obj.GetComponent<UISprite>().spriteName = (m_cur_buki_tab_number == BTD_BELL) ? "tab_sobi_d_on" : "tab_sobi_d_off";

		// ------- update icon
		GameObject buki_icon;
		buki_icon = m_buki_cover.transform.Find ("buki_icon").gameObject;
		UISprite buki_icon_sprite = buki_icon.GetComponent<UISprite>();
		buki_icon_sprite.spriteName = "pic_sobi_" + m_cur_buki_tab_number.ToString ("000");

		int old_level;
		switch (new_tab_number) {
		case BTA_KATANA:
			old_level = ma2Global.pref.neko_katana_level;
			break;
		case BTB_YOROI:
			old_level = ma2Global.pref.neko_yoroi_level;
			break;
		case BTC_BOOTS:
			old_level = ma2Global.pref.neko_boots_level;
			break;
		default: // case BTD_BELL:
			old_level = ma2Global.pref.neko_suzu_level;
			break;
		}
		
		// Levels below 50 get a preview of the next level. At 50 or above, the "to" label and the
		// arrow are left out and the up button is disabled, since upgrade_enabled starts from
		// can_upgrade.
		bool can_upgrade = old_level < 50;
		int new_level;
		int old_level_ix, new_level_ix;
		if (can_upgrade) {
			new_level = old_level+1;
			old_level_ix = 0;
			new_level_ix = 0;
		} else {
			new_level = old_level;
			old_level_ix = 0;
			new_level_ix = 0;
		}
		
		// One pass finds both rows; each index stays 0 when no row has its level.
		for (int i=0; i < ma2Global.mc_equipments.inner.Length; i++) {
			if (ma2Global.mc_equipments.inner[i].level == old_level) {
				old_level_ix = i;
			}
			if (ma2Global.mc_equipments.inner[i].level == new_level) {
				new_level_ix = i;
			}
		}
		
		UILabel label_lv_from = m_buki_cover.transform.Find ("mon_lv_from").gameObject.GetComponent<UILabel>();
		label_lv_from.text = old_level.ToString ("0");
		UILabel label_lv_to = m_buki_cover.transform.Find ("mon_lv_to").gameObject.GetComponent<UILabel>();
		if (can_upgrade) {
			label_lv_to.text = new_level.ToString ("0");
		} else {
			label_lv_to.text = string.Empty;
		}

		UILabel label_text = m_buki_cover.transform.Find ("mon_text").gameObject.GetComponent<UILabel>();
		int old_value;
		int new_value;
		switch (new_tab_number) {
		case BTA_KATANA:
			label_text.text = "攻撃力：";
			// Stats are scaled by 1000 and cut to an integer, e.g. 0.25 shows as 250.
			old_value = (int)(ma2Global.mc_equipments.inner[old_level_ix].katana_ap*1000.0);
			new_value = (int)(ma2Global.mc_equipments.inner[new_level_ix].katana_ap*1000.0);
			break;
		case BTB_YOROI:
			label_text.text = "防御力：";
			old_value = (int)(ma2Global.mc_equipments.inner[old_level_ix].yoroi_dp*1000.0);
			new_value = (int)(ma2Global.mc_equipments.inner[new_level_ix].yoroi_dp*1000.0);
			break;
		case BTC_BOOTS:
			label_text.text = "素早さ：";
			old_value = (int)(ma2Global.mc_equipments.inner[old_level_ix].boots_quick*1000.0);
			new_value = (int)(ma2Global.mc_equipments.inner[new_level_ix].boots_quick*1000.0);
			break;
		default: // case BTD_BELL:
			label_text.text = "運：";
			old_value = (int)(ma2Global.mc_equipments.inner[old_level_ix].suzu_luck*1000.0);
			new_value = (int)(ma2Global.mc_equipments.inner[new_level_ix].suzu_luck*1000.0);
			break;
		}

		if (can_upgrade) {
			label_text.text += old_value.ToString ("0") + "→" + new_value.ToString ("0");
		} else {
			label_text.text += old_value.ToString ("0");
		}

		// ------ hide icons and texts first
		GameObject[] check_objs = new GameObject[4];
		GameObject[] icon_objs = new GameObject[4];
		GameObject[] text_objs = new GameObject[4];

		for (int i=0; i < 4; i++) {
			
			check_objs[i] = m_buki_cover.transform.Find ("mon_item_check_" + (i + 1).ToString("0")).gameObject;
			icon_objs[i] = m_buki_cover.transform.Find ("mon_item_icon_" + (i + 1).ToString("0")).gameObject;
			text_objs[i] = m_buki_cover.transform.Find ("mon_item_text_" + (i + 1).ToString("0")).gameObject;
			
			check_objs[i].SetActive(false); // check
			icon_objs[i].SetActive(false); // icon
			text_objs[i].SetActive(false); // text 
		}

		bool upgrade_enabled=can_upgrade;
		if (can_upgrade) {
			// n_needs packs the non-zero needs into the first slots in order. Only four slots
			// exist, so a level with more than four non-zero needs would index past check_objs, icon_objs and text_objs.
			int n_needs=0;
			
			// --- update the resource icons and is-enough labels
			for (int i=0; i < 10; i++) {
				int i_need;
				switch (new_tab_number) {
				case BTA_KATANA:
					i_need = ma2Global.mc_equipments.inner[new_level_ix].katana_needs[i];
					break;
				case BTB_YOROI:
					i_need = ma2Global.mc_equipments.inner[new_level_ix].armor_needs[i];
					break;
				case BTC_BOOTS:
					i_need = ma2Global.mc_equipments.inner[new_level_ix].boots_needs[i];
					break;
				default: // case BTD_BELL:
					i_need = ma2Global.mc_equipments.inner[new_level_ix].bell_needs[i];
					break;
				}
				
				if (i_need > 0) {
					int item_num;
					if (i == 0) {
						// cat
						item_num = i;
					} else  {
						// normal
						item_num = i + 11 - 1;
					}
					int i_have = ma2Global.pref.items[item_num];
					
					icon_objs[n_needs].SetActive(true);
					text_objs[n_needs].SetActive(true);
					// The sprite number is the item index plus one, e.g. item 13 gives
					// "icon_item_014"; "#,0" adds group separators, e.g. "1,200 / 50".
					icon_objs[n_needs].GetComponent<UISprite>().spriteName = "icon_item_" + (item_num + 1).ToString ("000");
					text_objs[n_needs].GetComponent<UILabel>().text = i_have.ToString("#,0") + " / " + i_need.ToString("#,0");
					
					// A short slot disables the up button, but the remaining slots are still drawn
					// so every need is visible.
					if (i_have >= i_need) {
						// OK
						check_objs[n_needs].SetActive(true);
					} else {
						// NG: not enough items needed
						upgrade_enabled=false;
					}
					
					++n_needs;
				}
			}
		}
	
		GameObject up_obj;
		
		up_obj	= m_buki_cover.transform.Find ("mon_up").gameObject;
		// Enabled only below the level cap and when every listed need is met.
		up_obj.GetComponent<UIButton>().isEnabled = upgrade_enabled; 
		
		// Each badge is checked without spending, whichever tab is selected.
		tab_obj = m_buki_cover.transform.Find ("Tab1_UP").gameObject;
		tab_obj.SetActive(can_upgrade_buki(false, BTA_KATANA));
		up_obj	 = m_buki_cover.transform.Find ("Tab2_UP").gameObject;
		up_obj.SetActive(can_upgrade_buki(false, BTB_YOROI));
		up_obj	 = m_buki_cover.transform.Find ("Tab3_UP").gameObject;
		up_obj.SetActive(can_upgrade_buki(false, BTC_BOOTS));
		up_obj	 = m_buki_cover.transform.Find ("Tab4_UP").gameObject;
		up_obj.SetActive(can_upgrade_buki(false, BTD_BELL));
	}

	public void buki_list_tab_1() {
		m_castle_controller.se_click();
		buki_reset(BTA_KATANA);
	}
	
	public void buki_list_tab_2() {
		m_castle_controller.se_click();
		buki_reset(BTB_YOROI);
	}
	
	public void buki_list_tab_3() {
		m_castle_controller.se_click();
		buki_reset(BTC_BOOTS);
	}
	
	public void buki_list_tab_4() {
		m_castle_controller.se_click();
		buki_reset(BTD_BELL);
	}
	
	/// <summary>
	/// The panel always opens on the katana tab.
	/// </summary>
	public void show_buki_list() {
		m_castle_controller.se_click();

		m_buki_cover.SetActive(true);
		buki_reset(BTA_KATANA);
	}

	public void buki_b_close() {
		m_buki_cover.SetActive(false);
	}

	/// <summary>
	/// Items are spent before the level is raised because can_upgrade_buki reads the row for level
	/// plus one; after the increment it would spend for the following level. The message then reads
	/// the new level, and the status flag and save come last.
	/// </summary>
	public void buki_b_do_up() {
		m_castle_controller.se_buki_up();

		m_buki_cover.SetActive(false);
		can_upgrade_buki(true,m_cur_buki_tab_number);
		
		switch (m_cur_buki_tab_number) {
		case BTA_KATANA:
			ma2Global.pref.neko_katana_level++;
			break;
		case BTB_YOROI:
			ma2Global.pref.neko_yoroi_level++;
			break;
		case BTC_BOOTS:
			ma2Global.pref.neko_boots_level++;
			break;
		default: // case BTD_BELL:
			ma2Global.pref.neko_suzu_level++;
			break;
		}

		ShowBukiMessage(m_cur_buki_tab_number);

		ma2Global.pref.mon_status_may_be_changed=true;
		ma2Global.save_pref();
	}

	// ------------------------------------- item list
	void show_one_list_item(int list_ix, string icon_name, string name, int counter) {
		GameObject row_base;
		row_base = m_item_list_cover.transform.Find("Base" + (list_ix+1).ToString("0")).gameObject;
		GameObject Icon_n = row_base.transform.Find("Icon" + (list_ix+1).ToString("0")).gameObject;
		GameObject Name_n = row_base.transform.Find("Name" + (list_ix+1).ToString("0")).gameObject;
		GameObject Count_n = row_base.transform.Find("Count" + (list_ix+1).ToString("0")).gameObject;
		
		row_base.SetActive(true); 
		UISprite icon_sprite = Icon_n.GetComponent<UISprite>();
		icon_sprite.spriteName = icon_name;
		UILabel name_label = Name_n.GetComponent<UILabel>();
		name_label.text = name;
		UILabel count_label = Count_n.GetComponent<UILabel>();
		count_label.text = counter.ToString("0");
	}
	
	void hide_one_list_item(int list_ix) {
		
		GameObject row_base;
		row_base = m_item_list_cover.transform.Find("Base" + (list_ix+1).ToString("0")).gameObject;

		row_base.SetActive(false); 
	}

	/// <summary>
	/// Found items fill the first rows in item order, and every row after them up to NITEMBTN is
	/// hidden.
	/// </summary>
	void item_list_reset(int new_tab_number) {
		m_cur_item_list_tab_number = new_tab_number;
		
		GameObject tab_obj;
		
		tab_obj = m_item_list_cover.transform.Find ("Tab1").gameObject;
		tab_obj.GetComponent<UISprite>().spriteName = (m_cur_item_list_tab_number == ITEM_BUTTON_TYPE_NORMAL) ? "tab_item_a_on" : "tab_item_a_off";
		tab_obj = m_item_list_cover.transform.Find ("Tab3").gameObject;
		tab_obj.GetComponent<UISprite>().spriteName = (m_cur_item_list_tab_number == ITEM_BUTTON_TYPE_KEY) ? "tab_item_c_on" : "tab_item_c_off";
		
		int found_item_count = 0;
		
		switch (new_tab_number) {
		case ITEM_BUTTON_TYPE_NORMAL:
			// The normal tab scans item indices 11 to 19 and the key tab only index 30. Example:
			// if only 12 and 15 are found, they fill Base1 and Base2, and Base3 to Base9 are
			// hidden.
			for (int i = 0; i < 9; i++) {
				int item_i = i + 11;
				if (ma2Global.pref.item_found[item_i]) {
					show_one_list_item(found_item_count, "icon_item_" + (item_i + 1).ToString ("000"), ma2Text.get_item_name (item_i), ma2Global.pref.items [item_i]);
					found_item_count++;
				}
			}
			break;
		case ITEM_BUTTON_TYPE_KEY:
		default:
			for (int i = 0; i < 1; i++) {
				int item_i = i + 30;
				if (ma2Global.pref.item_found[item_i]) {
					show_one_list_item(found_item_count, "icon_item_" + (item_i + 1).ToString ("000"), ma2Text.get_item_name (item_i), ma2Global.pref.items [item_i]);
					found_item_count++;
				}
			}
			break;
		}
		
		for (; found_item_count < NITEMBTN; found_item_count++) {
			hide_one_list_item (found_item_count);
		}
	}
	
	public void item_list_tab_1() {
		m_castle_controller.se_click();
		item_list_reset(ITEM_BUTTON_TYPE_NORMAL);
	}
	public void item_list_tab_2() {
		m_castle_controller.se_click();
		item_list_reset(ITEM_BUTTON_TYPE_KEY);
	}
	/// <summary>
	/// Behaves the same as item_list_tab_2.
	/// </summary>
	public void item_list_tab_3() {
		m_castle_controller.se_click();
		item_list_reset(ITEM_BUTTON_TYPE_KEY);
	}
	
	/// <summary>
	/// The item list always opens on the normal tab.
	/// </summary>
	public void item_list_show() {
		m_castle_controller.se_click();
		
		m_item_list_cover.SetActive(true);
		item_list_reset(ITEM_BUTTON_TYPE_NORMAL);
	}
	
	public void item_list_b_close() {
		m_item_list_cover.SetActive(false);
	}

	// ------------------------------------- status
	public void status_show() {
		if (m_work_cover.activeSelf) {
			return;
		}
		
		m_status_cover.SetActive(true);
		m_castle_controller.se_click();

		ma2Utils.setup_status_window(m_status_cover);
	}

	public void status_b_close() {
		m_status_cover.SetActive(false);
	}

}
