/*
 * Drives the battle scene through a Session and checks what the `show` and `ui` commands print and
 * what ends up in ma2Global. Battle starts a battle from the develop scene, and Road starts one
 * from a route with the road open. Each sets the random seed just before the battle starts, so the
 * rolls the expected messages depend on repeat on every run. Until polls a label half a second at
 * a time, NekoTurn waits for the cat's turn, and Win forces a win at that turn. FromMap and the
 * `before` hooks set globals before the battle starts, in the order Battle calls them.
 */
using System;
using UnityEngine;
using Xunit;

public class BattleTests {
	const int KAPPA = 4, KARAKASA = 0, KYUBI = 35;   // monster indexes in MCMonsters

	/// <summary>The debug menu's battle against monster `mon` with a fixed random sequence;
	/// `before` sets what earlier play left behind.</summary>
	static Session Battle(int seed, int mon = KAPPA, Action before = null) {
		var s = new Session("scn_develop");
		// The seed is set after `before` runs, so any random draws the hook makes do not shift the
		// sequence the battle uses.
		ma2Global.g_cur_monster_ix = mon;
		before?.Invoke();
		UnityEngine.Random.InitState(seed);
		// SceneManager.LoadScene only marks a scene as pending, so the short wait lets a scene
		// switch take effect before the caller reads the UI.
		s.Do("call b_Start_Battle", "wait 0.1");
		return s;
	}

	/// <summary>What MapController leaves before it loads scn_battle: the map scene and the run's yaruki and force.</summary>
	static Action FromMap(int yaruki, int spow) => () => {
		ma2Global.set_scene(ma2Global.MyScene.map);
		// In FromAMapShowsBothSidesAndTheForce, a yaruki of 40 shows as the cat's HP label 040,
		// and a spow of 7 shows as tx_spow.
		ma2Global.neko_rec.bp.yaruki = yaruki;
		ma2Global.pref.spow = spow;
	};

	/// <summary>Lets time pass half a second at a time until `show NAME` prints `text`; returns all it printed.</summary>
	static string Until(Session s, string text, string name = "message_label", float max = 40) {
		string seen = "";
		// `t` counts simulated seconds, so max 40 allows 80 polls. `seen` keeps every output, so
		// text that was printed and then replaced still counts, and the return value holds all of
		// it.
		for (float t = 0; t < max; t += 0.5f) {
			seen += s.Do("wait 0.5", "show " + name);
			if (seen.Contains(text)) return seen;
		}
		// Assert.Fail throws, so the return after it is never reached.
		Assert.Fail("no \"" + text + "\" in:\n" + seen);
		return seen;
	}

	/// <summary>
	/// The cat's turn is taken to be when b_run shows as active and enabled. Like Until, this fails
	/// after 40 s.
	/// </summary>
	static string NekoTurn(Session s) => Until(s, "active enabled", "b_run");

	[Fact]
	public void FromAMapShowsBothSidesAndTheForce() {
		var s = Battle(9, KARAKASA, FromMap(40, 7));
		string ui = s.Do("ui");
		Assert.Contains("label l_player_name: にゃんこ", ui);
		Assert.Contains("label l_mon_name: からかさ小僧", ui);
		Assert.Contains("label g_neko_hp_label: 040", ui);
		Assert.Contains("label g_mon_hp_label: 050", ui);
		Assert.Contains("label tx_spow: 7", ui);
		// The cat is out of 100, since 069 + 31 = 100 in the heal test, so 40 gives a fill of 0.4.
		// The monster is at its full 050, so its fill is 1.
		Assert.Contains("fill 0.4", s.Do("show g_neko_hp"));
		Assert.Contains("fill 1", s.Do("show g_mon_hp"));
		// The enemies-remaining counter appears only in road battles (see
		// RoadBattlesWalkInStageByStage...).
		Assert.Contains("hidden", s.Do("show g_tekiremain_text_obj"));
		Assert.Contains("にゃんこの攻撃", Until(s, "の攻撃"));
	}

	[Fact]
	public void TheQuickerSideMovesFirst() {
		// The roll (0.43) that gives the first move to the cat against a slow monster (quick 8, above)
		// gives it to the monster against a fast one (quick 44): the chance is clamped to 0.3..0.7.
		Assert.Contains("九尾の狐の攻撃", Until(Battle(9, KYUBI), "の攻撃"));
	}

	[Fact]
	public void AttackCountsDownTurnsRedAndHitsWhereTheCirclesStop() {
		var s = Battle(1);
		NekoTurn(s);
		Assert.Contains("label \"10\"", s.Do("show l_remain_sec"));
		// The countdown starts at 10. At 7 s the area is still white, and by 8 s it reads 2 and
		// has turned red.
		Assert.Contains("color (1, 1, 1, 1)", s.Do("wait 7", "show btl_area_001"));
		Assert.Contains("label \"2\"", s.Do("wait 1", "show l_remain_sec"));
		Assert.Contains("color (1, 0.7, 0.7, 1)", s.Do("show btl_area_001"));
		s.Do("call tap_on_attack_area");
		// Tapping restores the white tint.
		Assert.Contains("color (1, 1, 1, 1)", s.Do("show btl_area_001"));
		string at = s.Do("show m_circle_0");
		// Once the tap is made, the circle stops: the output 0.2 s later must end with what was
		// printed at the tap.
		Assert.EndsWith(at, s.Do("wait 0.2", "show m_circle_0"));
		string hit = Until(s, "のダメージを与えた！");
		Assert.Contains("かっぱに\\n", hit);
		// 090 is the kappa's full HP (see MonsterHealsUpToItsMaximum), so any other value means
		// the hit landed.
		Assert.DoesNotContain("label \"090\"", s.Do("show g_mon_hp_label"));
		// Each attack spends one force: 8 after this tap and 7 after the automatic attack below.
		Assert.Contains("label \"8\"", s.Do("show tx_spow"));
		// The next turn the cat waits 10 s and then attacks by itself.
		NekoTurn(s);
		// 10.2 s runs past the 10 s countdown, so the cat attacks by itself.
		s.Do("wait 10.2");
		Assert.Contains("label \"7\"", Until(s, "label \"7\"", "tx_spow"));
	}

	[Fact]
	public void DamageTierFollowsTheCirclesOverlap() {
		// Circle radii 105 and 85: apart 190 → 0, 120 → 31 %, 60 → 74 %, 0 → 100 %.
		foreach (var (d, header, percent) in new[] {
				(190f, "攻撃失敗！", "0%"), (120f, "かっぱに\\n", "31%"),
				(60f, "会心の一撃！\\nかっぱに", "74%"), (0f, "奇跡の一撃！\\nかっぱに", "100%") }) {
			var s = Battle(1);
			NekoTurn(s);
			// The circles are placed after the cat's turn begins and before the tap, so the
			// overlap depends only on d.
			ma2Global.ac[0].center_pos = new Vector3(0, 0, 0);
			ma2Global.ac[1].center_pos = new Vector3(d, 0, 0);
			s.Do("call tap_on_attack_area", "wait 0.4");
			Assert.Contains("label \"" + percent + "\"", s.Do("show m_persentage_label"));
			// Matching `label "` followed by the header checks that the header opens the message.
			// At 0 % the message opens with the failure text and names no monster.
			Assert.Contains(header, Until(s, "label \"" + header));
		}
	}

	[Fact]
	public void MonsterAttacks() {
		var s = Battle(4);
		Assert.Contains("かっぱの攻撃", Until(s, "の攻撃"));
		Assert.Contains("にゃんこは\\n31のダメージをくらった！", Until(s, "くらった！"));
		// 100 − 31 leaves 69, printed with three digits.
		Assert.Contains("label \"069\"", s.Do("show g_neko_hp_label"));
	}

	[Fact]
	public void MonsterHealsUpToItsMaximum() {
		// Hurt by 5 of 90, it heals 14 (15 %) but shows and keeps only the 5 it was missing.
		var s = Battle(44);
		ma2Global.teki_bp.yaruki = ma2Global.teki_bp.max_yaruki - 5;
		Assert.Contains("かっぱのやる気が\\n5回復した！", Until(s, "回復した！"));
		// 85 + 5 = 90 is the cap. Without the cap, the heal of 14 would give 99.
		Assert.Contains("label \"090\"", s.Do("show g_mon_hp_label"));
	}

	[Theory]
	[InlineData(2, 3, "化けだぬきは、\\n「一か八か」攻撃をしかけようとしている！")]
	[InlineData(2, 2, "ひとつ目小僧の攻撃力が\\n150%にアップした！")]
	[InlineData(2, 5, "ろくろ首は\\n金縛りをかけた！")]
	[InlineData(2, 6, "にゃんこの攻撃力が\\n25%低下した！")]
	[InlineData(2, KAPPA, "にゃんこの防御力が\\n30%低下した！")]
	public void MonsterUsesTheSpecialItsDataGives(int seed, int mon, string message) {
		// Every row uses seed 2, so the monster index alone picks which special appears.
		Assert.Contains(message, Until(Battle(seed, mon), message));
	}

	[Fact]
	public void RunEscapesByLuckOrFails() {
		var s = Battle(1);
		NekoTurn(s);
		s.Do("call tap_on_run_btn");
		Assert.Contains("にゃんこは\\n逃げ出した！", Until(s, "逃げ出した！"));
		// After a successful escape, the session goes back to scn_develop.
		Assert.Contains("scene: scn_develop", Until(s, "scene: scn_develop", "message_label"));
		s = Battle(3);
		NekoTurn(s);
		s.Do("call tap_on_run_btn");
		Assert.Contains("しかし、失敗した！", Until(s, "しかし、失敗した！"));
		// A failed escape passes the turn to the monster, and with seed 3 its move lowers the
		// cat's defence.
		Assert.Contains("にゃんこの防御力が\\n30%低下した！", Until(s, "の攻撃"));
	}

	[Fact]
	public void HealButtonNeedsHurtAndAHealItem() {
		var s = Battle(4, KAPPA, () => ma2Global.pref.items[(int)ma2Global.VirtualItemType.heal] = 1);
		NekoTurn(s);
		Assert.Contains("enabled", s.Do("show b_heal"));
		s.Do("call tap_on_heal_btn");
		// With seed 4 the monster hits first for 31 (see MonsterAttacks), so the heal restores
		// exactly that and the HP returns to 100.
		Assert.Contains("にゃんこのやる気が\\n31回復した！", Until(s, "回復した！"));
		Assert.Contains("label \"100\"", s.Do("show g_neko_hp_label"));
		// The only heal item has been used up.
		Assert.Contains("label \"0\"", s.Do("show heal_label"));
		NekoTurn(s);
		// At full HP and with no item left, the button stays visible but disabled.
		Assert.Contains("b_heal: active disabled", s.Do("show b_heal"));
	}

	[Fact]
	public void HelperComesInUsesItsSkillAndIsUsedUp() {
		var s = new Session("scn_develop");
		// This is called before the seed is set, so any random draws it makes leave the battle's
		// sequence unchanged.
		s.Do("call get_all_helpers");
		ma2Global.g_cur_monster_ix = KAPPA;
		UnityEngine.Random.InitState(1);
		s.Do("call b_Start_Battle");
		NekoTurn(s);
		s.Do("call tap_on_help_btn");
		Assert.Contains("active", s.Do("show g_helper_window"));
		Assert.Contains("からかさ小僧\\nふつうに攻撃する", s.Do("show message_label"));
		s.Do("call tap_on_helper_2_button");
		Assert.Contains("ちょうちんお化け\\nプレイヤーのやる気を30%回復", s.Do("show message_label"));
		s.Do("call tap_on_helper_return_button");
		Assert.Contains("hidden", s.Do("show g_helper_window"));
		// Closing the helper window gives the cat's turn back.
		Assert.Contains("enabled", s.Do("show b_run"));
		s.Do("call tap_on_help_btn", "call tap_on_helper_attack_button");
		Assert.Contains("からかさ小僧が\\n10のダメージを与えた！", Until(s, "与えた！"));
		// 090 − 10 leaves 080.
		Assert.Contains("label \"080\"", s.Do("show g_mon_hp_label"));
		Until(s, "かっぱの攻撃");
		// After the monster's turn, the helper count reads 4/5 and the attacking helper's slot 0
		// in pref.helpers is 0.
		Assert.Contains("label \"4/5\"", s.Do("show helper_label"));
		Assert.Equal(0, ma2Global.pref.helpers[0]);
	}

	/// <summary>Wins at the cat's next turn: the debug button drops the monster's yaruki to 0 and the cat attacks.</summary>
	static string Win(Session s) {
		NekoTurn(s);
		ma2Global.teki_bp.yaruki = 1;   // worn down by the turns before
		ma2Global.ac[1].center_pos = ma2Global.ac[0].center_pos;   // tapped as the circles meet
		s.Do("call tap_on_attack_area");
		// The returned text holds everything printed while waiting, the defeat message included.
		return Until(s, "を倒した");
	}

	[Fact]
	public void WinGivesItemsExpLevelAndWinsTheMonsterOverIntoAFreeRoom() {
		var s = Battle(7, KAPPA, () => ma2Global.pref.neko_exp = 70);
		Assert.Contains("かっぱを倒した", Win(s));
		Until(s, "アイテムを手に入れた！");
		// The win's item drop is 22 coins.
		Assert.Contains("label item_label_1: 小判22両", s.Do("ui"));
		Until(s, "active", "g_OK_button");
		s.Do("call click_ok_button");
		Assert.Contains("駆け出し浪人になった！", Until(s, "になった！"));
		// 70 exp before the battle, plus 24 for the kappa.
		Assert.Equal(94, ma2Global.pref.neko_exp);
		Until(s, "active", "g_OK_button");
		s.Do("call click_ok_button");
		Assert.Contains("なんと、かっぱが\\n仲間になってくれた！", Until(s, "仲間になってくれた！"));
		Until(s, "active", "g_OK_button");
		s.Do("call click_ok_button");
		Until(s, "scene: scn_develop");
		Assert.True(ma2Global.final_battle_result_is_win);
		// KAPPA is 4 and the room holds 5, one more than the index, as in living_monster_num[3]
		// below.
		Assert.Equal(5, ma2Global.pref.living_monster_num[0]);
	}

	[Fact]
	public void WonOverIntoFullRoomsOffersAnAddedRoomAtFloorsTimes100() {
		foreach (int coins in new[] { 99, 150 }) {
			var s = Battle(7, KAPPA, () => {
				// Rooms 0 to 2 each already hold a monster, so the won monster has nowhere to go.
				// The cost label reads 100 on one floor.
				ma2Global.pref.living_monster_num[0] = ma2Global.pref.living_monster_num[1] = ma2Global.pref.living_monster_num[2] = 1;
				ma2Global.pref.items[(int)ma2Global.VirtualItemType.coin] = coins;
			});
			Win(s);
			Until(s, "active", "g_OK_button");
			s.Do("call click_ok_button");
			Assert.Contains("が、部屋がいっぱいで\\nこれ以上仲間にできません。", Until(s, "部屋がいっぱい"));
			Assert.Contains("label \"100\"", s.Do("show g_AddRoom_cost_label"));
			// 99 coins is short of the 100-coin cost and 150 covers it, so the two runs take the
			// two branches.
			if (coins < 100) {
				Assert.Contains("disabled", s.Do("show g_AddRoom_button"));
				s.Do("call click_akirame_button");
				Until(s, "scene: scn_develop");
				// mon_count[5], one past KAPPA as in the rooms, stays 0 when the player gives up.
				Assert.Equal(0, ma2Global.pref.mon_count[5]);
			} else {
				Assert.Contains("enabled", s.Do("show g_AddRoom_button"));
				s.Do("call click_add_room_button");
				Assert.Contains("増築した部屋にかっぱが\\n入りました。", s.Do("show message_label"));
				Assert.Equal(2, ma2Global.pref.cur_castle_floors);
				// 150 − 100 leaves 50.
				Assert.Equal(50, ma2Global.pref.items[(int)ma2Global.VirtualItemType.coin]);
				Assert.Equal(5, ma2Global.pref.living_monster_num[3]);
			}
		}
	}

	[Fact]
	public void ForceGaugeReturnsWhenAForceDropLiftsItTo10() {
		var s = Battle(17, KAPPA, FromMap(100, 10));
		Win(s);
		// FromMap gave 10 force, and Win's attack spends one, leaving 9 and the base_taikyu_2
		// sprite. The item drop lifts it back to 10 and the sprite returns to base_taikyu_1.
		Assert.Contains("sprite base_taikyu_2", s.Do("show spr_spow"));
		Until(s, "アイテムを手に入れた！");
		Assert.Contains("label tx_spow: 10", s.Do("ui"));
		Assert.Contains("sprite base_taikyu_1", s.Do("show spr_spow"));
	}

	[Fact]
	public void LoseOrRunOutOfForceOffersNoRetryWithoutAnAd() {
		var s = Battle(4);
		// 20 HP is below the 31 the monster hits for with seed 4, so its first attack defeats the
		// cat.
		ma2Global.neko_rec.bp.yaruki = 20;
		Assert.Contains("かっぱに\\nやられてしまった！", Until(s, "やられてしまった！"));
		Assert.Contains("disabled", Until(s, "active", "g_Retry_button"));
		s.Do("call click_akirame_button");
		Until(s, "scene: scn_develop");
		Assert.False(ma2Global.final_battle_result_is_win);
		s = Battle(1);
		// The single force left is spent by the attack below, which ends the battle as a loss.
		ma2Global.pref.spow = 1;
		NekoTurn(s);
		s.Do("call tap_on_attack_area");
		Assert.Contains("成敗フォースがなくなってしまった！", Until(s, "なくなってしまった！"));
		Assert.Contains("disabled", Until(s, "active", "g_Retry_button"));
		s.Do("call click_akirame_button");
		Until(s, "scene: scn_develop");
	}

	/// <summary>A road battle from the route of a game that opened the road (日本橋 → 品川, two stages).</summary>
	static Session Road(int seed) {
		var s = RouteTests.Route(p => p.kaido_ok = true);
		UnityEngine.Random.InitState(seed);
		// The same short wait as in Battle lets the battle scene start.
		s.Do("call start_battle", "wait 0.1");
		return s;
	}

	[Fact]
	public void RoadBattlesWalkInStageByStageAndTheLastWalksToTheNextTown() {
		var s = Road(1);
		Assert.Contains("いざ、バケ物退治に\\nしゅつじーん！", s.Do("show message_label_route"));
		Assert.Contains("label \"01/02\"", s.Do("show g_tekiremain_text"));
		// Each stage's Win taps the attack area once, so force goes from 22 to 21 between the
		// stages.
		Assert.Contains("label \"22\"", s.Do("show tx_spow"));
		Assert.Contains("active", s.Do("show m_pause_button"));
		Until(s, "バケ物の数：1/2匹", "message_label_route");
		Win(s);
		Until(s, "active", "g_OK_button");
		s.Do("call click_ok_button");
		// The second stage reloads scn_battle, and the extra wait lets it start.
		Until(s, "scene: scn_battle");
		s.Do("wait 0.1");
		Assert.Contains("いよいよ、\\nラストバトルにゃー！", s.Do("show message_label_route"));
		Assert.Contains("label \"02/02\"", s.Do("show g_tekiremain_text"));
		Assert.Contains("label \"21\"", s.Do("show tx_spow"));
		Win(s);
		Until(s, "active", "g_OK_button");
		s.Do("call click_ok_button");
		Assert.Contains("いざ、次の宿場へ！", Until(s, "次の宿場へ"));
		Until(s, "active", "g_OK_button");
		s.Do("call click_ok_button");
		Until(s, "scene: scn_route");
		// The output of the panel wait and the panel's text are joined, so the message may appear
		// in either.
		Assert.Contains("品川へ進むには", Until(s, "active", "m_confirm_message_panel") + s.Do("show m_confirm_message_text"));
	}

	[Fact]
	public void PauseDuringTheWalkInStopsTimeUntilContinuedOrStopped() {
		var s = Road(1);
		// The game is paused 1.5 s into the walk-in and then 5 s pass. The walk-in message must
		// not have moved on, and a tap on the attack area changes nothing.
		s.Do("wait 1.5", "call b_pause", "wait 5");
		Assert.Contains("active", s.Do("show m_pause_panel"));
		Assert.Contains("しゅつじーん", s.Do("call tap_on_attack_area", "show message_label_route"));
		s.Do("call b_pause_continue_battle");
		Assert.Contains("hidden", s.Do("show m_pause_panel"));
		Until(s, "バケ物の数：1/2匹", "message_label_route");
		s = Road(1);
		s.Do("wait 1.5", "call b_pause", "wait 1", "call b_pause_stop_battle");
		Until(s, "scene: scn_route");
		Assert.False(ma2Global.final_battle_result_is_win);
		// Stopping a road battle from the pause menu counts as a loss and leaves major_num at 0.
		Assert.Equal(0, ma2Global.pref.major_num);
	}
}
