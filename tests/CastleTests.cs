/*
 * Drives the castle scene through Session command scripts and checks the printed text, the live
 * ma2Global.pref and the prefs file on disk. Castle builds a fresh PlayerData in ma2Global.pref,
 * lets a setup lambda shape it, writes it as a double-encoded JSON file and opens scn_castle on
 * that file. BackFromMap adds the state a finished job leaves behind, and Saved reads the same
 * file shape back, so a test can tell what the castle persisted from what it only holds in memory.
 * Every test starts its own Castle or BackFromMap session, because all of them share static
 * ma2Global state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class CastleTests {
	/// <summary>The player on scn_castle with a save that `setup` shaped as playing would have.</summary>
	static Session Castle(Action<PlayerData> setup = null) {
		// The global is replaced before setup runs, so setup code that reaches the save through
		// ma2Global.pref, and not only through its parameter, also ends up in the file written
		// below.
		ma2Global.pref = new PlayerData();
		setup?.Invoke(ma2Global.pref);
		// A new GUID per call gives each session its own file, so parallel or successive tests
		// never read one another's saves.
		string file = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
		// The pref is serialized to a JSON string, which is then stored as the "saved_prefs" value
		// of an outer string dictionary; Saved unwraps both layers in the reverse order.
		File.WriteAllText(file, JsonConvert.SerializeObject(new Dictionary<string, string> { ["saved_prefs"] = JsonConvert.SerializeObject(ma2Global.pref) }));
		return new Session("scn_castle", file);
	}

	/// <summary>The cat flies home from job `job` of 日本橋: the lines marked "map" stand in for
	/// MapController.back_to_castle (its saved flag, the two statics it sets, then scn_castle).</summary>
	static Session BackFromMap(int job, bool success, params int[] done) => Castle(p => {
		// Each index in done marks that job of town 0 as ended before the return, e.g.
		// BackFromMap(0, true, 1) returns from job 0 with job 1 already ended.
		foreach (int j in done) p.tema_end[0, j] = true;
		p.minor_num = job;                                                   // set by works_go
		// The end flag is 50 * job + 50, so job 0 uses flag 50, job 2 flag 150 and job 5 flag 300.
		if (success) p.set_flag(50 * job + 50);                              // map: the job's end_flag, reached in play and saved
		ma2Global.show_job_window_when_open_castle = true;                   // map
		// This copies the flag just set, so with success false the result is false because the
		// flag was never set.
		ma2Global.final_job_is_success = p.get_flag(50 * job + 50);          // map
	});

	/// <summary>
	/// Reads s.PrefsFile rather than ma2Global.pref, so only what the castle actually saved is
	/// seen.
	/// </summary>
	static PlayerData Saved(Session s) => JsonConvert.DeserializeObject<PlayerData>(
		JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(s.PrefsFile))["saved_prefs"]);

	/// <summary>
	/// Counts printed lines that start with the prefix, e.g. five floors print five "sprite
	/// floor_number:" lines.
	/// </summary>
	static int Count(string printed, string line) => printed.Split('\n').Count(l => l.StartsWith(line));

	[Fact]
	public void CastleShowsItsFloorsResidentsAndRoofAndScrollsWithInertia() {
		// Five floors, 1234 coins (printed as "1,234") and a single resident in room 4.
		var s = Castle(p => { p.cur_castle_floors = 5; p.items[0] = 1234; p.living_monster_num[4] = 9; });
		string ui = s.Do("ui");
		Assert.Contains("label syukuba_text: 日本橋", ui);
		Assert.Contains("label coin_text: 1,234", ui);
		Assert.Equal(5, Count(ui, "sprite floor_number:"));
		Assert.Contains("sprite floor_number: num_floor_005", ui);
		Assert.Contains("mon2: active sprite icon_monster_007", s.Do("show mon2 1"));
		Assert.Contains("mon1: hidden", s.Do("show mon1 1"));
		Assert.Contains("pos (0, 990, 0)", s.Do("show floor_top"));
		Assert.Contains("add_floor: active enabled pos (272, 888, 0)", s.Do("show add_floor"));

		// A short upward drag settles the base at -488.
		Assert.Contains("pos (0, -488, 0)", s.Do("drag CastleScroller 0 10", "show castle_base"));
		s.Do("drag CastleScroller 0 -10");
		// The position is read right after the downward drag so the glide afterwards can be
		// measured from it.
		float after_drag = GameObject.Find("castle_base").transform.localPosition.y;
		s.Do("wait 3");
		float glided = GameObject.Find("castle_base").transform.localPosition.y;
		// After 3 seconds the base has kept moving at least 100 further down but has not passed
		// the -688 bottom limit.
		Assert.InRange(glided, -688f, after_drag - 100);
		// A drag far past the end stops at the same -688 limit.
		Assert.Contains("pos (0, -688, 0)", s.Do("drag CastleScroller 0 -1000", "show castle_base"));
	}

	[Fact]
	public void ExtendingTheCastleBuildsTheLastFloorAfterTheAnimationAndTakesItsPrice() {
		// With 18 floors the next one costs 19,000, and 20,000 coins are enough to pay for it.
		var s = Castle(p => { p.cur_castle_floors = 18; p.items[0] = 20000; });
		Assert.Contains("label \"増築には 19,000両必要です\"", s.Do("call add_castle_floor", "show m_ConfirmExtendMessage"));
		Assert.Contains("Msg_Yes: active enabled", s.Do("show Msg_Yes"));
		// Cancel fades the cover to alpha 0 within 0.3 seconds.
		Assert.Contains("alpha 0 ", s.Do("call ConfirmExtendCancel", "wait 0.3", "show m_ConfirmExtendCover"));
		// By the time Yes is called the dialog has already faded after the cancel, so the call is
		// refused and neither floors nor coins change.
		Assert.Contains("Msg_Yes is faded out and cannot be tapped", s.Do("call ConfirmExtendDoit", "wait 4"));
		Assert.Equal((18, 20000), (ma2Global.pref.cur_castle_floors, ma2Global.pref.items[0]));

		// A second tap on Yes while the cover fades out is refused.
		Assert.Contains("Msg_Yes is disabled", s.Do("call add_castle_floor", "wait 0.3", "call ConfirmExtendDoit", "call ConfirmExtendDoit", "wait 2"));
		// Two seconds after the accepted Yes the floor count is still 18, because the floor is
		// only added once the build animation ends.
		Assert.Equal(18, ma2Global.pref.cur_castle_floors);
		string ui = s.Do("wait 2", "ui");
		// After two more seconds there are 19 floors and 20,000 - 19,000 = 1,000 coins are left.
		Assert.Equal(19, Count(ui, "sprite floor_number:"));
		Assert.Contains("label coin_text: 1,000", ui);
		// floor_top moves 160 per floor: 990 at five floors plus 14 * 160 gives 3230 at nineteen.
		Assert.Contains("pos (0, 3230, 0)", s.Do("show floor_top"));
		// At 19 floors the extend button is hidden and a call to it is refused.
		Assert.Contains("add_floor: hidden", s.Do("show add_floor"));
		Assert.Contains("add_floor is hidden and cannot be tapped", s.Do("call add_castle_floor"));
	}

	[Fact]
	public void ExtendYesFollowsTheCoinsEachTimeTheDialogOpens() {
		// 250 coins, the second floor costs 300; the job reward (100) lands while in the castle.
		var s = BackFromMap(0, true, 1);
		ma2Global.pref.items[0] = 250;
		// 250 coins are below the 300 the floor costs, so Yes opens disabled.
		Assert.Contains("Msg_Yes: active disabled", s.Do("call add_castle_floor", "show Msg_Yes"));
		Assert.Contains("Msg_Yes is disabled", s.Do("call ConfirmExtendDoit", "wait 4"));
		Assert.Equal(1, ma2Global.pref.cur_castle_floors);
		Assert.Equal(350, ma2Global.pref.items[0]);   // the reward in, no floor paid
		s.Do("call ConfirmExtendCancel", "call works_close");
		// Reopening the dialog rechecks the coins: 250 + 100 reward = 350 is enough, so Yes is
		// enabled.
		Assert.Contains("Msg_Yes: active enabled", s.Do("call add_castle_floor", "show Msg_Yes"));
	}

	[Fact]
	public void TappingAResidentShowsItsInfo() {
		// Filling room 0 gives mon1 a resident to tap.
		var s = Castle(p => p.living_monster_num[0] = 7);
		s.Do("tap mon1");
		Assert.Contains("label \"あおがさ小僧\"", s.Do("show mon_name"));
		Assert.Contains("sprite icon_monster_001", s.Do("show mon_icon"));
		Assert.Contains("label \"タイプ：攻撃DOWN\\n攻撃力：★\\n防御力：★\"", s.Do("show mon_text"));
		Assert.Contains("label \"雨の日に出る青い唐傘。", s.Do("show mon_text2"));
		// The helper button stays hidden when the info window is opened from a resident rather
		// than from the helper list.
		Assert.Contains("mon_helper_btn: hidden", s.Do("show mon_helper_btn"));
		Assert.Contains("m_mon_cover: hidden", s.Do("call mon_info_close", "show m_mon_cover"));
	}

	[Fact]
	public void HelperListTakesFiveWonOverMonstersAndLetsThemGo() {
		// Six monsters won over, all of tab 2's kinds (ichi, attack up/down).
		var s = Castle(p => {
			p.cur_castle_floors = 2;
			// Clearing mon_new for each monster keeps the arrival announcement from covering the
			// castle.
			foreach (int n in new[] { 3, 4, 7, 8, 10, 13 }) { ma2Utils.add_helper(n); p.mon_new[n] = 0; }
		});
		int Kids(string name) => GameObject.Find(name).transform.childCount;
		Assert.Contains("tab_monster_b_on", s.Do("call Tap_Bottom_Button_Monster", "show Tab2 1"));
		// The list opens on tab 2, which holds all six monsters.
		Assert.Equal(6, Kids("Grid"));
		s.Do("call help_list_tab_1");
		// None of the six belongs to tab 1's kinds, so its grid is empty.
		Assert.Equal(0, Kids("Grid"));
		s.Do("call help_list_tab_2", "tap m_mon_list_one_prefab(Clone) 0");
		Assert.Contains("label \"ひとつ目小僧\"", s.Do("show mon_name"));
		Assert.Contains("mon_helper_btn: active enabled", s.Do("show mon_helper_btn"));
		// Row 0 is tapped again after each add; the expected helper order 3, 4, 7, 8, 10 shows
		// that each add takes the next monster in list order.
		for (int i = 0; i < ma2Global.K_MAX_HELPERS; i++) s.Do("call mon_to_helper_button", "tap m_mon_list_one_prefab(Clone) 0");
		Assert.Equal(5, Kids("HelperGrid"));
		Assert.Equal(new[] { 3, 4, 7, 8, 10 }, ma2Global.pref.helpers);
		// The sixth monster, 13, is refused with the no-free-slot message.
		Assert.Contains("label \"助っ人の空きがありません。", s.Do("call mon_to_helper_button", "show mon_msg_text"));
		s.Do("call mon_info_close", "tap m_mon_list_one_prefab(Clone) 2");   // the head row's second: 化けだぬき
		Assert.Contains("mon_helper_remove_btn: active enabled", s.Do("show mon_helper_remove_btn"));
		s.Do("call mon_helper_remove_button");
		Assert.Equal(4, Kids("HelperGrid"));
		// Removing 4 closes the gap, and only the first n_helpers slots are compared because
		// nothing is asserted about the slots after them.
		Assert.Equal(new[] { 3, 7, 8, 10 }, ma2Global.pref.helpers.Take(ma2Global.pref.n_helpers));
		Assert.Contains("m_help_list_cover: hidden", s.Do("call help_list_b_close", "show m_help_list_cover"));
	}

	[Fact]
	public void KatanaUpgradeNeedsEveryMaterialThenSpendsThemAndSaves() {
		// The first katana level needs 200 coins and 3 of material 11; this save has all the coins
		// but only 2 of the material.
		var s = Castle(p => { p.items[0] = 200; p.items[11] = 2; });
		s.Do("call show_buki_list");
		Assert.Contains("label \"1\"", s.Do("show mon_lv_from"));
		Assert.Contains("label \"2\"", s.Do("show mon_lv_to"));
		Assert.Contains("label \"攻撃力：5000→10000\"", s.Do("show mon_text"));
		Assert.Contains("label \"200 / 200\"", s.Do("show mon_item_text_1"));
		Assert.Contains("mon_item_check_1: active", s.Do("show mon_item_check_1"));
		Assert.Contains("label \"2 / 3\"", s.Do("show mon_item_text_2"));
		Assert.Contains("mon_item_check_2: hidden", s.Do("show mon_item_check_2"));
		// One missing material is enough to disable the upgrade, even though the coins are met.
		Assert.Contains("mon_up: active disabled", s.Do("show mon_up"));

		ma2Global.pref.items[11] = 3;   // one more found on a map
		// Reopening tab 1 rereads the counts, so the third material now enables the button.
		Assert.Contains("mon_up: active enabled", s.Do("call buki_list_tab_1", "show mon_up"));
		Assert.Contains("label \"刀が\\nレベル2になりました！\"", s.Do("call buki_b_do_up", "show msg"));
		var saved = Saved(s);
		// The saved file shows level 2 and both materials spent down to zero.
		Assert.Equal((2, 0, 0), (saved.neko_katana_level, saved.items[0], saved.items[11]));

		Assert.Contains("label \"防御力：3000→7000\"", s.Do("call TapToClose", "call show_buki_list", "call buki_list_tab_2", "show mon_text"));
		Assert.Contains("label \"素早さ：2000→4000\"", s.Do("call buki_list_tab_3", "show mon_text"));
		Assert.Contains("label \"運：2000→4000\"", s.Do("call buki_list_tab_4", "show mon_text"));
		// Tab 4 needs 160 coins, and none are left after the katana upgrade.
		Assert.Contains("label \"0 / 160\"", s.Do("show mon_item_text_1"));
	}

	[Fact]
	public void ItemListShowsFoundMaterialsThenKeyItems() {
		// Only found items are listed: item 12 shows on the materials tab and item 30 on the
		// key-items tab.
		var s = Castle(p => { p.item_found[12] = true; p.items[12] = 4; p.item_found[30] = true; p.items[30] = 2; });
		string ui = s.Do("call item_list_show", "ui");
		Assert.Contains("label Name1: カリカリ石", ui);
		Assert.Contains("label Count1: 4", ui);
		// A single found material gives a single row.
		Assert.DoesNotContain("Name2", ui);
		ui = s.Do("call item_list_tab_2", "ui");
		Assert.Contains("label Name1: 回復", ui);
		Assert.Contains("label Count1: 2", ui);
		Assert.Contains("m_item_list_cover: hidden", s.Do("call item_list_b_close", "show m_item_list_cover"));
	}

	[Fact]
	public void StatusWindowIsFilledButRefusedUnderTheJobsWindow() {
		var s = Castle();
		string ui = s.Do("call status_show", "ui");
		Assert.Contains("label st_name: にゃんこ", ui);
		Assert.Contains("label st_shogo: 見習い浪人", ui);
		Assert.Contains("label st_katana: 1", ui);
		// With the jobs window open, the status button is disabled and status_show is refused, so
		// the status cover stays hidden.
		Assert.Contains("m_btn_4_status is disabled", s.Do("call status_b_close", "call works_show", "call status_show"));
		Assert.Contains("m_status_cover: hidden", s.Do("show m_status_cover"));
	}

	[Fact]
	public void WonOverMonsterIsAnnouncedOnArrivalOnceAndSaved() {
		// add_helper is used without clearing mon_new, so the arrival announcement fires when the
		// castle opens.
		var s = Castle(p => ma2Utils.add_helper(3));
		Assert.Contains("label \"ひとつ目小僧が\\n仲間になりました！\"", s.Do("show msg"));
		Assert.Contains("label \"仲間になったバケ物は\\nバトルで助っ人として使えます\"", s.Do("call TapToClose", "show msg"));
		// mon_new is cleared and saved after the first message, so the announcement does not come
		// back on the next visit.
		Assert.Equal(0, Saved(s).mon_new[3]);
		Assert.Contains("m_MonsterMessageCover: hidden", s.Do("call TapToClose", "wait 1", "show m_MonsterMessageCover"));
	}

	[Fact]
	public void JobsWindowShowsThePairConfirmsAndGoesToTheJobsMap() {
		// Job 0 is already ended, so the first pair shows it ticked next to job 2 (index 1).
		var s = Castle(p => p.tema_end[0, 0] = true);
		string ui = s.Do("call works_show", "wait 0.5", "ui");
		Assert.Contains("label name_1: 1 日本橋の夜回り", ui);
		Assert.Contains("label coin_1: 100両", ui);
		Assert.Contains("label name_1: 2 魚河岸を荒らすバケ物", ui);
		Assert.Contains("ck_1: active", s.Do("show ck_1"));
		Assert.Contains("ck_1: hidden", s.Do("show ck_1 1"));
		// The ended job's button is disabled.
		Assert.Contains("btn_1: active disabled", s.Do("show btn_1"));
		s.Do("call works_tap_2");
		Assert.Contains("label \"2 魚河岸を荒らすバケ物\"", s.Do("show tx_title"));
		Assert.Contains("label \"130両\"", s.Do("show tx_coin"));
		Assert.Contains("label \"45\"", s.Do("show tx_spow"));
		Assert.Contains("work_confirm_cover: hidden", s.Do("call works_cancel", "show work_confirm_cover"));
		Assert.Contains("m_works_cover: hidden", s.Do("call works_close", "show m_works_cover"));

		// Going to job index 1 stores it as minor_num, loads town 0's tema and map_000_001, and
		// sets the flag that reopens the jobs window on return.
		Assert.Contains("scene: scn_map", s.Do("call works_show", "wait 0.5", "call works_tap_2", "call works_go"));
		Assert.Equal(1, ma2Global.pref.minor_num);
		Assert.Equal("tema_000", ma2Global.nsd_tema.name);
		Assert.Equal(Resources.Load<NSD_Map>("map_000_001")?.name, ma2Global.nsd_map?.name);
		Assert.True(ma2Global.show_job_window_when_open_castle);
	}

	[Fact]
	public void BackFromAJobTheRewardIsPaidTickedAndSavedAndTheNextPairShown() {
		// Returning from job 0 with job 1 already ended completes the first pair.
		var s = BackFromMap(0, true, 1);
		Assert.Contains("label \"先の世直し仕事はグッジョブでしたぞ\\n報酬100両を\\nお受け取りくだされ。\"", s.Do("show msg"));
		Assert.Contains("ck_1: hidden", s.Do("wait 0.5", "show ck_1"));
		// The tick is not shown at 0.5 seconds, and it is shown by 2.2 seconds.
		Assert.Contains("ck_1: active", s.Do("wait 1.7", "show ck_1"));
		var saved = Saved(s);
		// The 100-coin reward and job 0's end are written to the file, not only to memory.
		Assert.Equal((100, true), (saved.items[0], saved.tema_end[0, 0]));
		string ui = s.Do("wait 1", "ui");
		// With jobs 1 and 2 both ended, the window moves on to the pair numbered 3 and 4.
		Assert.Contains("label name_1: 3 江戸前ずし泥棒をこらしめろ", ui);
		Assert.Contains("label name_1: 4 日本橋の迷い子猫", ui);
		Assert.Contains("label coin_text: 100", ui);
	}

	[Fact]
	public void BackFromTheLastJobOrAFailureTheWindowSaysSo() {
		// Job 5 is the town's last, with jobs 0 to 4 already ended, so its success marks the town
		// finished.
		var s = BackFromMap(5, true, 0, 1, 2, 3, 4);
		Assert.Contains("label msg: " + ma2Text.get_work_msg_3().Replace("\n", "\\n"), s.Do("wait 4", "ui"));
		Assert.True(ma2Global.pref.tema_finish[0]);
		// After the town is finished, the pair shown goes back to the first two jobs.
		Assert.Contains("label name_1: 1 日本橋の夜回り", s.Do("ui"));

		// A failed job 2 never sets flag 150, so the job stays open and no reward is paid.
		s = BackFromMap(2, false, 0, 1);
		Assert.Contains("label msg: " + ma2Text.get_work_msg_4().Replace("\n", "\\n"), s.Do("wait 3", "ui"));
		Assert.False(ma2Global.pref.tema_end[0, 2]);
		Assert.Equal(0, ma2Global.pref.items[0]);
	}

	[Fact]
	public void RouteButtonLeavesForTheRoad() {
		Assert.Contains("scene: scn_route", Castle().Do("call b_goto_route"));
	}
}
