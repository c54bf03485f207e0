/*
 * Plays maps and checks walking, items, gates, NPCs, fights, chests, healing and job endings
 * through Session commands, asserting on labels, sprites, positions and ma2Global.pref. Map starts
 * a job from the scn_develop menu after a number of "next map" presses and seeds Unity's Random,
 * so random fights and chest rolls repeat from run to run. Castle starts a job from the castle's
 * works window instead. WinBattle plays any battle to the end by tapping, so tests can walk on
 * through the map afterwards.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MapTests {
	/// <summary>
	/// The active scene's name tells whether a step left the map for a battle or another scene.
	/// </summary>
	static string Scene() => SceneManager.GetActiveScene().name;

	/// <summary>
	/// Flattens n copies of a command sequence, e.g. Times(2, "a", "b") gives a, b, a, b.
	/// </summary>
	static string[] Times(int n, params string[] cmds) => Enumerable.Repeat(cmds, n).SelectMany(c => c).ToArray();

	/// <summary>The debug menu's map test on the job picked with N taps on "next map".</summary>
	static Session Map(int next, int seed = 1) {
		ma2Global.nsd_map = null;   // a fresh start: the menu begins at the first map
		var s = new Session("scn_develop");
		// The seed is set after the session opens but before the map test starts, so every roll
		// made on the map comes from this seed.
		UnityEngine.Random.InitState(seed);
		s.Do(Times(next, "call b_Map_Next").Append("call b_Map_Test").Append("wait 0.5").ToArray());
		return s;
	}

	/// <summary>The castle's works window: job button 1 or 2, then go.</summary>
	static Session Castle(int button, string prefs = null) {
		var s = new Session("scn_castle", prefs);
		if (s.Do("show m_works_cover").Contains("hidden")) s.Do("call works_show");   // not opened on arrival
		// The buttons are numbered 1 and 2 for the two jobs the window shows.
		s.Do("wait 0.5", "call works_tap_" + button, "call works_go", "wait 0.5");
		return s;
	}

	/// <summary>Fights as a user does: taps when the two circles meet, and OK when it shows.</summary>
	static void WinBattle(Session s) {
		Assert.Equal("scn_battle", Scene());
		// At most 3000 steps, each waiting up to 0.1 seconds, and the loop ends as soon as the
		// scene is no longer the battle.
		for (int i = 0; i < 3000 && Scene() == "scn_battle"; i++) {
			var a = ma2Global.ac;
			// The OK button goes first; otherwise the test taps when both circles are moving and
			// their centres are within 40 by x plus y distance, e.g. centres 10 apart in x and 25
			// apart in y sum to 35, which triggers a tap.
			if (GameObject.Find("g_OK_button").activeInHierarchy) s.Do("call click_ok_button");
			else if (ma2Global.show_attack_circle && ma2Global.attack_circle_was_moving
				&& Math.Abs(a[0].center_pos.x - a[1].center_pos.x) + Math.Abs(a[0].center_pos.y - a[1].center_pos.y) < 40)
				s.Do("call tap_on_attack_area");
			else s.Do("wait 0.1");
		}
		// Only a won battle is accepted here, so a lost fight fails the calling test.
		Assert.True(ma2Global.final_battle_result_is_win);
		s.Do("wait 0.5");
	}

	[Fact]
	public void EnteringAJobShowsItsMissionCountersRadarAndTheCat() {
		var s = new Session("scn_castle");
		s.Do("call works_show", "wait 0.5", "call works_tap_1", "call works_go", "wait 0.5");
		var state = GameObject.Find("neko_dungeon").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
		Assert.Equal(Animator.StringToHash("Base Layer.E_idle"), state.fullPathHash);   // facing east
		string ui = s.Do("ui");
		// The first job sets force to 40 and shows full yaruki, empty key and coin counters, and
		// the radar with the goal.
		foreach (string l in new[] { "label MissionLabel1: 夜の日本橋を見回り、奥の番所へ行け！", "label tx_yaruki: 100",
				"label tx_key1: 0", "label tx_key2: 0", "label tx_coin: 0", "label tx_spow: 40", "sprite L_22: radar_15", "sprite L_42: goal" })
			Assert.Contains(l, ui);
		// A mission without a count shows no second label.
		Assert.DoesNotContain("MissionLabel2", ui);
		Assert.Contains("pos (0, -74, 0)", s.Do("show neko_root"));
		Assert.Equal(40, ma2Global.pref.spow);

		// Kill and collect missions show a counter that starts at 0 / 3.
		ui = Map(1).Do("ui");
		Assert.Contains("label MissionLabel1: 敵を3匹成敗せよ！", ui);
		Assert.Contains("label MissionLabel2: 0 / 3", ui);
		ui = Map(2).Do("ui");
		Assert.Contains("label MissionLabel1: エドヒノキを3個集めろ！", ui);
		Assert.Contains("label MissionLabel2: 0 / 3", ui);
		Assert.Contains("label MissionLabel1: 化けだぬきを1匹成敗せよ！", Map(5).Do("ui"));
	}

	[Fact]
	public void WalkingByKeysFlicksAndTouchesBetweenRooms() {
		var s = Map(0);
		// One step up moves the cat 80, from -74 to 6, and a lantern to the left blocks the next
		// key.
		Assert.Contains("pos (0, 6, 0)", s.Do("key up", "wait 0.5", "show neko_root"));
		Assert.Contains("pos (0, 6, 0)", s.Do("key left", "wait 0.5", "show neko_root"));      // a lantern
		Assert.Contains("pos (0, 86, 0)", s.Do("drag Flicker 0 80", "wait 0.5", "show neko_root"));
		Assert.Contains("pos (-80, 86, 0)", s.Do("drag Flicker -80 0", "wait 0.5", "key up", "wait 0.5", "show neko_root"));
		// A touch walks toward the touched point, crossing into another room before it stops.
		Assert.Contains("pos (160, -234, 0)", s.Do("touch Toucher 160 -160", "wait 3", "show neko_root"));
		string ui = s.Do("key up", "wait 0.5", "key up", "wait 0.5", "key right", "wait 1.5", "ui");
		foreach (string l in new[] { "sprite blx_main: blk01_0", "sprite L_12: radar_15", "sprite L_22: radar_11", "sprite L_32: goal" })
			Assert.Contains(l, ui);
		Assert.Contains("pos (-160, -74, 0)", s.Do("show neko_root"));

		s = Map(0);
		Assert.Contains("sprite blx_main: blk01_17", s.Do("touch Toucher -240 0", "wait 3", "ui"));
		Assert.Contains("pos (160, -74, 0)", s.Do("touch Toucher 0 -240", "wait 1", "show neko_root"));   // outside the corridor
		Assert.Contains("pos (-80, -74, 0)", s.Do("touch Toucher -80 0", "wait 2", "show neko_root"));
		// Five steps right walk over a coin pickup.
		Assert.Contains("20両手に入れた！", s.Do(Times(5, "key right", "wait 0.9").Append("show Message").ToArray()));
		Assert.Contains("sprite arx_n: oneWay_N", s.Do("touch Toucher 0 -240", "wait 3", "ui"));
		Assert.Contains("pos (0, 86, 0)", s.Do("show neko_root"));
		Assert.Contains("pos (0, 86, 0)", s.Do("key up", "wait 1", "show neko_root"));
	}

	[Fact]
	public void ItemsGiveTheirMessageAndCountsAndACollectionMissionCountsUp() {
		var s = Map(0);
		Assert.Contains("Message: active label \"50両手に入れた！\"", s.Do("key left", "wait 0.5", "show Message"));
		Assert.Contains("回復を1個手に入れた！", s.Do("key down", "wait 0.5", "show Message"));
		Assert.Contains("銀の鍵を手に入れた！", s.Do("key up", "wait 0.5", "key right", "wait 0.5", "show Message"));
		string ui = s.Do("ui");
		Assert.Contains("label tx_coin: 50", ui);
		Assert.Contains("label tx_key1: 1", ui);
		Assert.Equal(1, ma2Global.pref.items[30]);
		// An item sprite disappears once it has been taken.
		Assert.DoesNotContain("sprite item_0:", ui);   // taken items are gone

		s = Map(2);
		Assert.Contains("エドヒノキを1個手に入れた！", s.Do("key left", "wait 0.5", "show Message"));
		Assert.Contains("label MissionLabel2: 1 / 3", s.Do("ui"));
		Assert.Contains("label MissionLabel2: 2 / 3", s.Do("key up", "wait 0.5", "ui"));
		Assert.Equal(2, ma2Global.pref.items[11]);
		// Two of three materials do not end the job, so flag 150 (50 * 2 + 50) stays unset.
		Assert.False(ma2Global.pref.get_flag(150));
	}

	[Fact]
	public void AGateWantsItsKeysThenOpens() {
		var s = Map(0);
		ma2Global.pref.n_blue_key = 1;   // the start room's key
		// The first three steps cross between rooms and need the longer wait; the next four stay
		// inside the gate's room.
		s.Do(Times(3, "key right", "wait 0.9"));
		s.Do(Times(4, "key right", "wait 0.5"));
		Assert.Contains("扉を開く鍵が1本足りません！", s.Do("key right", "wait 0.5", "show Message"));
		Assert.Contains("arx_e: hidden", s.Do("key right", "wait 0.5", "show arx_e"));
		ma2Global.pref.n_blue_key = 2;   // and the one the NPC's yes brings out
		Assert.Contains("扉が開いた！", s.Do("key right", "wait 0.5", "show Message"));
		// Opening the gate used up both keys.
		Assert.Contains("label tx_key1: 0", s.Do("ui"));
		Assert.Contains("sprite arrow_E", s.Do("show arx_e"));
		Assert.Contains("sprite L_22: goal", s.Do("key right", "wait 1.5", "ui"));
	}

	[Fact]
	public void NpcsChainTheirMessagesAskYesOrNoAndTheirFlagsShowHiddenThings() {
		var s = Map(0);
		// Walks up to the NPC, whose message chain continues on each click.
		Assert.Contains("夜回りご苦労さまですにゃ。", s.Do(Times(3, "key up", "wait 0.9").Concat(Times(2, "key up", "wait 0.5")).Append("show Message").ToArray()));
		Assert.Contains("一緒に探してくれるかにゃ？", s.Do("click", "wait 0.5", "show Message"));
		Assert.Contains("Msg_Yes: active", s.Do("show Msg_Yes"));
		// Answering no leaves flag 2 unset.
		Assert.Contains("気が向いたらまた来てにゃ。", s.Do("call no_btn", "wait 0.5", "show Message"));
		Assert.False(ma2Global.pref.get_flag(2));
		s.Do("click", "wait 1", "key up", "wait 0.5", "click", "wait 0.5");
		Assert.Contains("そのへんに落ちているはずにゃ。", s.Do("call yes_btn", "wait 0.5", "show Message"));
		Assert.True(ma2Global.pref.get_flag(2));
		Assert.Contains("itex_1: hidden", s.Do("show itex_1"));
		// Setting flag 2 reveals an item that was hidden before.
		Assert.Contains("itex_1: active sprite item_007", s.Do("click", "wait 1.5", "show itex_1"));
		Assert.Contains("鍵は見つかったかにゃ？", s.Do("key up", "wait 0.5", "show Message"));
	}

	[Fact]
	public void PlacedAndRandomMonstersFightAndTheMapComesBack() {
		var s = Map(1, seed: 1);
		s.Do("key right", "wait 2");
		WinBattle(s);
		string ui = s.Do("ui");
		Assert.Contains("label Message: からかさ小僧を倒した！", ui);
		Assert.Contains("label MissionLabel2: 1 / 3", ui);
		Assert.Contains("pos (0, -74, 0)", s.Do("show neko_root"));
		// Beating the placed monster sets flag 51, and one mon object is left on the map.
		Assert.True(ma2Global.pref.get_flag(51));
		Assert.Single(Engine.AllObjects(), o => o.name == "mon");

		Assert.Contains("じゃまするなら容赦しないぞ！", s.Do("key left", "wait 0.5", "show Message"));
		s.Do("click", "wait 2");
		WinBattle(s);
		Assert.Contains("もう魚河岸には近づかないよ…", s.Do("show Message"));
		Assert.Contains("label MissionLabel2: 2 / 3", s.Do("click", "wait 1.5", "ui"));
		Assert.DoesNotContain(Engine.AllObjects(), o => o.name == "mon");
		Assert.Contains("item_2: active sprite item_031", s.Do("show item_2"));   // flag 52's reward

		s.Do(Times(3, "key right", "wait 0.9"));
		// Pacing up and down, at most 20 times, until a random encounter starts.
		for (int i = 0; i < 20 && Scene() == "scn_map"; i++) s.Do("key up", "wait 0.4", "key down", "wait 0.4");
		WinBattle(s);
		Assert.Contains("label MissionLabel2: 3 / 3", s.Do("ui"));
		// The third kill meets the mission, and flag 100 (50 * 1 + 50) marks job 1 as ended.
		Assert.True(ma2Global.pref.get_flag(100));
	}

	[Fact]
	public void AChestGivesItsCoinsAndMaterials() {
		var s = Map(3, seed: 5);
		Assert.Contains("item_5: active sprite tre_001", s.Do("show item_5"));
		string seen = s.Do("key down", "wait 0.3", "key left");   // no walking while the chest opens
		for (int i = 0; i < 30; i++) seen += s.Do("wait 0.2", "show Message");
		Assert.Contains("pos (0, -74, 0)", s.Do("show neko_root"));
		Assert.Contains("50両手に入れた！", seen);
		Assert.Contains("エドヒノキを1個手に入れた！", seen);   // tre_ratio_materials[0] is 0.6
		Assert.Equal(1, ma2Global.pref.items[11]);
		Assert.Equal(50, ma2Global.pref.items[0]);
		Assert.Contains("item_5: hidden", s.Do("show item_5"));
		// The chest count is kept per town and job, here town 0 and job index 3.
		Assert.Equal(1, ma2Global.pref.tre_get_counter[0, 3]);
	}

	[Fact]
	public void HealingAndTheStatusWindow() {
		var s = Map(0);
		s.Do("key down", "wait 0.5");
		Assert.Contains("btn_recover: active disabled", s.Do("show btn_recover"));
		ma2Global.neko_rec.bp.yaruki = 40;   // after a fight
		// yaruki is printed with three digits, so 40 shows as 040.
		Assert.Contains("label tx_yaruki: 040", s.Do("wait 0.1", "ui"));
		Assert.Contains("btn_recover: active enabled", s.Do("show btn_recover"));
		Assert.Contains("label tx_yaruki: 100", s.Do("call tap_recover_button", "ui"));
		// Healing spent the only item 30.
		Assert.Equal(0, ma2Global.pref.items[30]);
		s.Do("call status_show");
		Assert.Contains("label st_yaruki: 100 / 100", s.Do("ui"));
		Assert.Contains("m_status_cover: hidden", s.Do("call status_b_close", "show m_status_cover"));
	}

	[Fact]
	public void FinishingAJobGoesBackToTheCastle() {
		var s = new Session("scn_castle");
		ma2Global.pref.tema_end[0, 0] = ma2Global.pref.tema_end[0, 1] = true;   // jobs 1 and 2 done
		s.Do("call works_show", "wait 0.5", "call works_tap_1", "call works_go", "wait 0.5");
		s.Do("key left", "wait 0.5", "key up", "wait 0.5");
		s.Do(Times(3, "key right", "wait 0.9"));
		s.Do(Times(2, "key right", "wait 0.5"));
		// Reaching the goal shows the finished sprite, followed by the prompt to return.
		Assert.Contains("m_spr_work_finished: active", s.Do("key up", "wait 0.5", "show m_spr_work_finished"));
		Assert.Contains("世直し仕事を完了しました。\\n城に戻りますか？", s.Do("wait 1.5", "show Message"));
		string ui = s.Do("call yes_btn", "ui");
		Assert.Contains("label tx_name: エドヒノキ", ui);
		Assert.Contains("label tx_count: 3", ui);
		Assert.Contains("scene: scn_castle", s.Do("call close_got_items", "wait 3.5"));
		Assert.Contains("グッジョブ", s.Do("wait 1", "ui"));

		// Leaving with the back button in the middle of a job shows the tired message instead of
		// the reward.
		s = Castle(1);
		Assert.Contains("scene: scn_castle", s.Do("call btn_back", "wait 3.5"));
		Assert.Contains("おつかれさまでした。", s.Do("wait 1", "ui"));

		s = Castle(1);
		// With the force at zero the job ends, and it counts as a failure.
		ma2Global.pref.spow = 0;   // force spent in fights
		Assert.Contains("成敗フォースがなくなりました。", s.Do("wait 0.5", "show Message"));
		Assert.Contains("scene: scn_castle", s.Do("click", "wait 3.5"));
		Assert.False(ma2Global.final_job_is_success);
	}

	[Fact]
	public void TheLastJobClearsTheGame() {
		var s = new Session("scn_title");
		ma2Global.pref.major_num = 54;
		ma2Global.pref.neko_level = 30;   // grown on the way
		// Town 54 with jobs 0 to 3 ended is saved and reopened, so button 2 starts the town's
		// final job.
		for (int k = 0; k < 4; k++) ma2Global.pref.tema_end[54, k] = true;
		ma2Global.save_pref();
		ma2Global.nsd_tema = null;
		s = Castle(2, s.PrefsFile);
		Assert.Contains("九尾の狐を1匹成敗せよ！", s.Do("ui"));
		// Right through the rooms to the boss, winning the fights met on the way.
		UnityEngine.Random.InitState(1);
		// Steps right at most 20 times until the boss's line appears, winning any fight on the
		// way.
		for (int i = 0; i < 20 && !s.Do("key right", "wait 0.6", "click", "wait 0.6", "show Message").Contains("九尾の狐が相手じゃ！"); i++)
			if (Scene() == "scn_battle") WinBattle(s);
		s.Do("key up", "wait 1");
		WinBattle(s);
		Assert.Contains("見事じゃ…", s.Do("wait 2", "show Message"));
		Assert.Contains("城に戻りますか？", s.Do("click", "wait 2", "show Message"));
		s.Do("call yes_btn", "call close_got_items");
		Assert.Contains("scene: scn_desc", s.Do("wait 3.5"));
		// The ending scenes lead back to the title after ten presses of next.
		Assert.Contains("scene: scn_title", s.Do(Times(10, "call next_btn")));
	}

	[Fact]
	public void ChoosingToStayAtTheFinishKeepsTheMapGoing() {
		var s = new Session("scn_castle");
		ma2Global.pref.tema_end[0, 0] = ma2Global.pref.tema_end[0, 1] = true;
		s.Do("call works_show", "wait 0.5", "call works_tap_1", "call works_go", "wait 0.5");
		// The debug finish button is hidden in a normal job and cannot be used.
		Assert.Contains("Deb-TemaEnd is hidden and cannot be tapped", s.Do("call finish_job_now_for_debug"));
		s.Do("key left", "wait 0.5", "key up", "wait 0.5");
		s.Do(Times(3, "key right", "wait 0.9"));
		s.Do(Times(2, "key right", "wait 0.5"));
		Assert.Contains("城に戻りますか？", s.Do("key up", "wait 2", "show Message"));
		s.Do("call no_btn", "wait 0.5");
		Assert.Contains("m_spr_work_finished: hidden", s.Do("show m_spr_work_finished"));
		string before = s.Do("show neko_root");
		// The cat still moves after the no answer, and the scene stays on the map.
		Assert.NotEqual(before, s.Do("key down", "wait 0.5", "show neko_root"));
		Assert.Equal("scn_map", Scene());
	}

	[Fact]
	public void TheStumpRefillsForceAndStaysAfterTheJobAndGateOneWantsAKey() {
		var s = Map(5, seed: 4);   // no chest and no random fight on this way
		Assert.DoesNotContain("tre_001", s.Do("ui"));
		ma2Global.pref.spow = 10;
		Assert.Contains("成敗フォースが満タンになったにゃ！", s.Do("key up", "wait 0.5", "key left", "wait 0.5", "show Message"));
		// The stump refills the force from 10 to 65.
		Assert.Equal(65, ma2Global.pref.spow);
		s.Do("click", "wait 1");
		ma2Global.pref.set_flag(300);   // the job's end: its boss beaten
		Assert.Contains("城に戻りますか？", s.Do("wait 2", "show Message"));
		s.Do("call no_btn", "wait 0.5");
		ma2Global.pref.spow = 10;
		s.Do("key left", "wait 0.5", "click", "wait 1");
		Assert.Equal(65, ma2Global.pref.spow);   // only the stump stays once the job is done
		s.Do("key down", "wait 0.5");
		Assert.DoesNotContain("tre_001", s.Do(Times(3, "key right", "wait 0.9").Append("ui").ToArray()));
		s.Do(Times(4, "key right", "wait 0.5"));
		// Without a key, gate one refuses the cat and it stays in front of the gate.
		Assert.Contains("扉を開く鍵を持っていません！", s.Do("key right", "wait 0.5", "show Message"));
		Assert.Contains("pos (160, -74, 0)", s.Do("key right", "wait 1", "show neko_root"));
	}
}
