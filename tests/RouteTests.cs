/*
 * Drives the route scene with Session command scripts and checks its labels, buttons, confirm
 * dialog, walk and map scrolling. Route and WonRoad set up state first. Route edits the static
 * ma2Global.pref, saves it to the first session's prefs file, then starts a second session on that
 * file so the title's start button loads it. WonRoad returns from a battle with the next-town flag
 * set. Static game state carries over between sessions within a test, so a test can change
 * ma2Global.pref between commands and the running scene reads it.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class RouteTests {
	/// <summary>A saved game in the state the test sets, started again and continued into the route.</summary>
	internal static Session Route(System.Action<PlayerData> state) {
		var s = new Session("scn_title");
		// The callback edits the static prefs before they are saved, so its changes are in the
		// file the next session loads.
		state(ma2Global.pref);
		// Marked as playing, as a game that reached the route would be, so start_btn continues
		// this save instead of starting a new one.
		ma2Global.pref.playing = true;
		ma2Global.save_pref();
		// A second session on the same prefs file starts the game from the saved state.
		s = new Session("scn_title", s.PrefsFile);
		s.Do("call start_btn", "wait 0.2");
		return s;
	}

	[Fact]
	public void RouteShowsTownRoadIconsBossAndBattleButton() {
		// A route session with its own new prefs file shows the starting state of a new game.
		var s = new Session("scn_route");
		string ui = s.Do("ui");
		Assert.Contains("label syukuba_text: 日本橋", ui);
		Assert.Contains("label coin_text: 0", ui);
		Assert.Contains("label m_text_msg: 品川への道\\nからかさ小僧が旅人を\\nおどかしておるそうな。", ui);
		Assert.Contains("label m_text_n_bakemonos: 2", ui);
		Assert.Contains("label m_text_n_force: 22", ui);
		// 55 town buttons are built, and exactly one carries point_on, the marker for the current
		// town.
		Assert.Equal(55, Regex.Matches(ui, "sprite prefab_base_btn\\(Clone\\)").Count);
		Assert.Single(Regex.Matches(ui, "prefab_base_btn\\(Clone\\): point_on"));
		Assert.Contains("spr_boss_chara: active", s.Do("show spr_boss_chara"));
		// With a new save the battle button is shown but cannot be tapped, unlike the seen-boss
		// case below where kaido_ok is set.
		Assert.Contains("m_b_battle: active disabled", s.Do("show m_b_battle"));
	}

	[Fact]
	public void SeenBossShowsItsOwnModelInItsOwnColour() {
		// The missing art's model gets one sprite part, so the colour it is given can be seen.
		var s = Route(p => { p.major_num = 12; p.mon_shown[12] = true; p.kaido_ok = true; ma2Global.g_cur_monster_ix = 0; });
		((GameObject)Resources.Load("battle/monster008/helper008", typeof(GameObject))).transform.Find("body").gameObject.AddComponent<SpriteRenderer>();
		s.Do("call back_to_title", "call start_btn", "wait 0.2");
		Assert.Contains("spr_boss_chara: hidden", s.Do("show spr_boss_chara"));
		Assert.Contains("body: active color (0.5, 0.5, 0.6, 1)", s.Do("show body"));
		Assert.Contains("m_b_battle: active enabled", s.Do("show m_b_battle"));
	}

	[Fact]
	public void CurrentTownOpensCastleAndButtonsLeave() {
		// On a new save button index 0 is the current town, so tapping it enters the castle just
		// as start_work does.
		Assert.Contains("scene: scn_castle", new Session("scn_route").Do("tap prefab_base_btn(Clone) 0"));
		var s = new Session("scn_route");
		Assert.Contains("scene: scn_castle", s.Do("call start_work"));
		Assert.Contains("scene: scn_title", new Session("scn_route").Do("call back_to_title"));
	}

	[Fact]
	public void TownWithFeeAsksAndCoinsPayAndSave() {
		// 50 coins against a fee of 100: the fee label is grey and the pay button is disabled.
		var s = Route(p => { p.syukuba_can_go[1] = true; p.items[0] = 50; });
		s.Do("tap prefab_base_btn(Clone) 1");
		Assert.Contains("label m_confirm_message_text: 品川へ進むには", s.Do("ui"));
		Assert.Contains("m_confirm_message_money_label: active label \"100\" color (0.5, 0.5, 0.5, 1)", s.Do("show m_confirm_message_money_label"));
		Assert.Contains("m_confirm_b_money: active disabled", s.Do("show m_confirm_b_money"));
		Assert.Contains("m_confirm_message_panel: hidden", s.Do("call player_choose_cancel", "show m_confirm_message_panel"));

		// Raising the static coin count takes effect without a save; paying 100 of the 150 leaves
		// the 50 asserted below.
		ma2Global.pref.items[0] = 150;
		s.Do("tap prefab_base_btn(Clone) 1", "call player_choose_money");
		string ui = s.Do("ui");
		Assert.Contains("label m_confirm_message_text: 品川へ進みました。", ui);
		Assert.Contains("label syukuba_text: 品川", ui);
		Assert.Contains("label coin_text: 50", ui);
		Assert.Contains("m_confirm_message_panel: hidden", s.Do("call close_network_error_dialog", "show m_confirm_message_panel"));
		// A visited town is entered at once; the saved game kept the paid town.
		Assert.Contains("label syukuba_text: 日本橋", s.Do("tap prefab_base_btn(Clone) 0", "ui"));
		// A new session on the same prefs file reads only what was saved.
		Assert.Contains("label syukuba_text: 品川", new Session("scn_route", s.PrefsFile).Do("ui"));
	}

	[Fact]
	public void MovieWithoutAdGrantsNothingAndFinishedAdGrantsEntry() {
		var s = Route(p => p.syukuba_can_go[1] = true);
		s.Do("tap prefab_base_btn(Clone) 1", "call player_choose_movie");
		Assert.Contains("label m_confirm_message_text: ネットワーク接続確認中...", s.Do("ui"));
		// After ten seconds with no ad ready, the failure message replaces the connection check
		// and the current town does not change.
		string ui = s.Do("wait 10", "ui");
		Assert.Contains("label m_confirm_message_text: 動画を再生できませんでした。", ui);
		Assert.Contains("label syukuba_text: 日本橋", ui);
		Assert.Contains("m_confirm_b_ok: active", s.Do("show m_confirm_b_ok"));

		// Marks the movie reward utility as having finished playing, so the next movie choice
		// grants entry.
		Object.FindObjectOfType<AdfurikunMovieRewardUtility>().test_make_ready(AdfurikunMovieRewardUtility.ADF_MovieStatus.FINISHEDPLAYING);
		ui = s.Do("call close_network_error_dialog", "tap prefab_base_btn(Clone) 1", "call player_choose_movie", "ui");
		Assert.Contains("label m_confirm_message_text: 品川へ進みました。", ui);
		Assert.Contains("label syukuba_text: 品川", ui);
	}

	/// <summary>Back from the road battle as its last won stage leaves it.</summary>
	static string WonRoad(Session s) {
		// The flag is set after the battle starts and before it is stopped, so the return counts
		// as a won stage that moves the castle on.
		s.Do("call start_battle", "wait 1");
		ma2Global.move_castle_to_next_town = true;
		return s.Do("call b_pause_stop_battle", "wait 1.2");
	}

	[Fact]
	public void WonRoadWalksToNextTownAndAsksToEnter() {
		var s = Route(p => p.kaido_ok = true);
		Assert.Contains("scene: scn_route", WonRoad(s));
		Assert.Contains("m_b_work: hidden", s.Do("show m_b_work"));
		// After the win, the current town's button no longer leads to the castle.
		Assert.DoesNotContain("scene: scn_castle", s.Do("tap prefab_base_btn(Clone) 0"));
		// Three seconds give the cat icon time to reach the next town, where the entry prompt
		// opens.
		Assert.Contains("m_neko_icon: active pos (-96, -36, 0)", s.Do("wait 3", "show m_neko_icon"));
		Assert.Contains("label m_confirm_message_text: 品川へ進むには", s.Do("ui"));
		// Cancelling leaves the next town's button marked point_on while the town label stays on
		// the first town.
		Assert.Contains("prefab_base_btn(Clone): active sprite point_on", s.Do("call player_choose_cancel", "show prefab_base_btn(Clone) 1"));
		Assert.Contains("label syukuba_text: 日本橋", s.Do("ui"));

		// The last town of area 1: off the edge, the map scrolls to area 2.
		ma2Global.pref.major_num = 6;
		// With town 7 already passed, the won road unlocks it and the map moves one width of 640,
		// from -5120 to -4480.
		ma2Global.pref.syukuba_gone[7] = true;
		WonRoad(s);
		string shown = s.Do("wait 3", "show m_scroll_view", "ui");
		Assert.Contains("m_scroll_view: active pos (-4480, 0, 0)", shown);
		Assert.Contains("label syukuba_text: 平塚", shown);
		Assert.True(ma2Global.pref.syukuba_can_go[7]);
	}

	[Fact]
	public void DragSnapsToNearestMapWithinTheRoute() {
		var s = new Session("scn_route");
		// The map starts at -5120 and maps lie 640 apart: dragging 400 right gives -4720, and the
		// nearest map is -4480.
		Assert.Contains("pos (-5120, 0, 0)", s.Do("wait 0.2", "show m_scroll_view"));
		Assert.Contains("pos (-4480, 0, 0)", s.Do("drag m_scroll_view 400 0", "wait 1", "show m_scroll_view"));
		// From -4480, 300 left gives -4780, which is 300 from -4480 but 340 from -5120, so the map
		// snaps back.
		Assert.Contains("pos (-4480, 0, 0)", s.Do("drag m_scroll_view -300 0", "wait 1", "show m_scroll_view"));
		// 1280 left would reach -5760, past the end of the route, so the map stops at -5120.
		Assert.Contains("pos (-5120, 0, 0)", s.Do("drag m_scroll_view -1280 0", "wait 1", "show m_scroll_view"));
	}
}
