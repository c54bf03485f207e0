/*
 * Exercises the scn_develop debug menu: stepping through maps, towns, monsters and cat levels,
 * jumping to other scenes, editing save data, and playing a map fetched over HTTP. Csv is a small
 * two-room map file that serves both as the body returned by a local HttpListener and as direct
 * input to ma2Utils.convert_one_map_file. Most tests open a fresh Session without a prefs file,
 * and SaveDataButtons reopens the file it saved to check what persisted.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class DevelopTests {
	// 品川 (town 1), job 3: two rooms, the start room opening east.
	const string Csv = "# 品川 仕事3\nmap,1,2,1,2,100,3,30,99,1,0,0,0,0,0,0,海苔を探せ, 急げ\n\ntre,0.3,0,0,0,0,0,0,0,0,0.2\nwm,1,2\n" +
		"dngn,4,4,1,4,0,0,0,0\nitem,1,1,10,0,0,1,0,npc,2,0,0,0\ndngn,5,4,2,2,0,0,0,0\nmsg,0\nrec,0,0,0,0,0,よく来たにゃ。\\n頼むにゃ！\n";

	/// <summary>
	/// Repeats one command n times so a button can be pressed many times in a single Do call.
	/// </summary>
	static string[] Times(int n, string command) => Enumerable.Repeat(command, n).ToArray();

	[Fact]
	public void StartShowsTheTownBossCatLevelAndMap() {
		string ui = new Session("scn_develop").Do("ui");
		Assert.Contains("label g_monster_ix: 4", ui);   // town 0's boss, not the monster after it
		Assert.Contains("label g_monster_name: 化けだぬき ap:34", ui);
		Assert.Contains("label g_neko_level: 1", ui);
		Assert.Contains("label g_map_name: map_000_000\\n\\n日本橋 仕事1", ui);
		Assert.DoesNotContain("g_kaidou_town_name", ui);  // no road leads to the first town
	}

	[Fact]
	public void MapButtonsStepThroughAvailableMapsAndTowns() {
		var s = new Session("scn_develop");
		// Five presses walk town 0's maps up to map_000_005.
		Assert.Contains("map_000_005", s.Do(Times(5, "call b_Map_Next").Append("ui").ToArray()));
		string ui = s.Do("call b_Map_Next", "ui");  // towns 1..53 have no map
		Assert.Contains("label g_map_name: map_054_005\\n\\n三条大橋 仕事6", ui);
		Assert.Contains("label g_kaidou_town_name: 三条大橋へ挑戦", ui);
		// Past the last available map the list wraps back to the first, and Prev wraps the other
		// way.
		Assert.Contains("map_000_000", s.Do("call b_Map_Next", "ui"));
		Assert.Contains("map_054_005", s.Do("call b_Map_Prev", "ui"));
		Assert.Contains("map_000_005", s.Do("call b_Map_Prev", "ui"));
		// Next_Syukuba jumps to the next town that has maps while keeping the job, job 6 here, and
		// the boss shown changes with the town.
		ui = s.Do("call b_Map_Next_Syukuba", "ui");
		Assert.Contains("map_054_005", ui);
		Assert.Contains("label g_monster_name: 九尾の狐 ap:218", ui);  // the town's boss follows
		Assert.Contains("map_000_005", s.Do("call b_Map_Prev_Syukuba", "ui"));
	}

	[Fact]
	public void MonsterAndCatLevelButtonsClamp() {
		var s = new Session("scn_develop");
		// The index starts at 4, one press raises it to 5, and six presses down stop at 1.
		Assert.Contains("label g_monster_ix: 5", s.Do("call b_up", "ui"));
		Assert.Contains("label g_monster_ix: 1", s.Do(Times(6, "call b_down").Append("ui").ToArray()));
		// Sixty presses up stop at the last monster.
		Assert.Contains("label g_monster_name: 八岐大蛇", s.Do(Times(60, "call b_up").Append("ui").ToArray()));
		string ui = s.Do(Times(40, "call b_neko_up").Append("ui").ToArray());
		// Forty presses stop the level at 30.
		Assert.Contains("label g_neko_level: 30", ui);
		Assert.Contains("label g_neko_param: ap:", ui);
		// The parameters follow the level, so they no longer show level 1's ap:30.
		Assert.DoesNotContain("label g_neko_param: ap:30", ui);
		Assert.Equal(12, ma2Global.pref.neko_katana_level);  // capped at the equipment table's size
		Assert.Equal(12, ma2Global.pref.neko_suzu_level);
		ui = s.Do(Times(40, "call b_neko_down").Append("ui").ToArray());
		Assert.Contains("label g_neko_level: 1", ui);
		Assert.Contains("label g_neko_param: ap:30", ui);
		// Forty presses down bring the level and the armour level back to 1.
		Assert.Equal(1, ma2Global.pref.neko_yoroi_level);
	}

	[Fact]
	public void MapTestPlaysTheChosenMapAndReturnsHere() {
		var s = new Session("scn_develop");
		// The second map is played, and its minor_num of 1 shows which map was chosen.
		Assert.Contains("scene: scn_map", s.Do("call b_Map_Next", "call b_Map_Test", "wait 1"));
		Assert.Equal(1, ma2Global.nsd_map.minor_num);
		// Leaving the map returns to the menu with the same map still selected.
		Assert.Contains("scene: scn_develop", s.Do("call btn_back", "wait 3.5"));
		Assert.Contains("label g_map_name: map_000_001", s.Do("ui"));
	}

	[Fact]
	public void BattleAndSceneButtons() {
		var s = new Session("scn_develop");
		string o = s.Do("call b_Start_Battle", "wait 1", "ui");
		Assert.Contains("scene: scn_battle", o);
		Assert.Contains("label l_mon_name: 化けだぬき", o);
		// A menu battle is not a road battle.
		Assert.False(ma2Global.g_battle_is_kaido);

		s = new Session("scn_develop");
		Assert.DoesNotContain("scene:", s.Do("call b_goto_kaidou_fight"));  // no road battle into town 0
		o = s.Do("call b_Map_Next_Syukuba", "call b_goto_kaidou_fight", "wait 1", "ui");
		Assert.Contains("scene: scn_battle", o);
		Assert.Contains("label heal_label: 5", o);
		// The road battle into town 54 uses index 53, one below the town number.
		Assert.Equal(53, ma2Global.g_kaido_battle_ix);

		s = new Session("scn_develop");
		Assert.Contains("label syukuba_text: 三条大橋", s.Do("call b_Map_Next_Syukuba", "call b_goto_route", "wait 1", "ui"));
		s = new Session("scn_develop");
		Assert.Contains("scene: scn_castle", s.Do("call b_goto_castle", "wait 1"));
	}

	[Fact]
	public void SaveDataButtons() {
		var s = new Session("scn_develop");
		Assert.Contains("sprite ma2_dev_noBattle_ck_1", s.Do("call toggle_ck_no_battle", "show g_ck_no_battle"));
		s.Do("call get_all_helpers", "call b_Map_Next_Syukuba", "call save_data_to_cur_setting");
		var p = ma2Global.pref;
		// Rooms are filled with monsters 1, 2, 3 and so on, in order.
		Assert.Equal(Enumerable.Range(1, ma2Global.n_monster), p.living_monster_num.Take(ma2Global.K_MAX_ROOMS));
		Assert.Equal(new[] { 1, 2, 3, 4, 5 }, p.helpers.Take(ma2Global.K_MAX_HELPERS));
		Assert.Equal(9999, p.items[30]);
		// Saving at town 54 makes it reachable, ends every job of town 53 and jobs up to index 4
		// of town 54, and leaves job 5 open.
		Assert.True(p.syukuba_can_go[54] && p.tema_end[53, 5] && p.tema_end[54, 4] && !p.tema_end[54, 5]);

		s = new Session("scn_develop", s.PrefsFile);  // saved: the checkbox and the reached towns
		Assert.Contains("sprite ma2_dev_noBattle_ck_1", s.Do("show g_ck_no_battle"));
		Assert.True(ma2Global.pref.syukuba_can_go[54]);
		s.Do("call save_data_full_open");
		Assert.True(ma2Global.pref.kaido_ok && ma2Global.pref.mon_shown.All(b => b));

		// Reset clears the reached towns, the debug-only flag and the helpers.
		s.Do("call reset_save_data");
		Assert.False(ma2Global.pref.syukuba_can_go[54] || ma2Global.pref.now_debugging_only_tema);
		Assert.Equal(0, ma2Global.pref.n_helpers);
	}

	/// <summary>
	/// Binds port 0 so the system picks a free loopback port, then releases it so the HttpListener
	/// can claim the same port later.
	/// </summary>
	static int FreePort() {
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	[Fact]
	public void MapDownloadPlaysTheServedMapOrReportsTheError() {
		int port = FreePort();
		// The redirect variable sends the download to the loopback port, as the refused connection
		// below confirms.
		Environment.SetEnvironmentVariable("WWW_REDIRECT", "https://files.example/=http://127.0.0.1:" + port + "/");
		try {
			var s = new Session("scn_develop");
			// Nothing is listening yet, so an error dialog appears and no scene change follows.
			string o = s.Do("call map_test_via_ftp", "wait 2", "ui");
			Assert.Contains("dialog: download error / Connection refused", o);
			Assert.DoesNotContain("scene:", o);

			using var http = new HttpListener();
			http.Prefixes.Add("http://127.0.0.1:" + port + "/");
			http.Start();
			// Serves exactly one request: status 200 only for the expected map path, otherwise 404
			// with the same body.
			Task.Run(async () => {
				var ctx = await http.GetContextAsync();
				byte[] body = Encoding.UTF8.GetBytes(Csv);
				ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/NyanSamu/test_map.csv" ? 200 : 404;
				ctx.Response.OutputStream.Write(body);
				ctx.Response.Close();
			});
			o = s.Do("call map_test_via_ftp", "wait 2", "ui");
			Assert.Contains("dialog: download success", o);
			Assert.Contains("scene: scn_map", o);
			Assert.Contains("label tx_spow: 50", o);  // the town's job 3 sets the strength, not the file's 99
			Assert.Contains("label MissionLabel1: 海苔を探せ, 急げ", o);
			// The map row gives town 1 and job index 2, which the header line calls job 3.
			Assert.Equal((1, 2), (ma2Global.pref.major_num, ma2Global.pref.minor_num));
			Assert.Equal(2, ma2Global.nsd_map.n_dngns);
		} finally {
			// Clearing the variable in finally keeps later tests from being redirected, even when
			// an assertion above throws.
			Environment.SetEnvironmentVariable("WWW_REDIRECT", null);
		}
	}

	[Fact]
	public void MapCsvConversionCountsMarksAndNamesABadLine() {
		// New map objects are created so the converter runs without any loaded assets; the bitmap
		// has room for towns 0 to 54.
		var map = UnityEngine.ScriptableObject.CreateInstance<NSD_Map>();
		var mapsmap = UnityEngine.ScriptableObject.CreateInstance<NSD_MapsMap>();
		mapsmap.avail_bitmap = new int[55];
		ma2Utils.convert_one_map_file(Csv, map, mapsmap, new NSD_Tema[55]);
		// Two rooms, two wm entries, one item in the first room and none in the second.
		Assert.Equal((2, 2, 1, 0), (map.n_dngns, map.n_wm, map.dngn[0].n_items, map.dngn[1].n_items));
		Assert.Equal(99, map.s_pow);  // no tema given: the file's own
		Assert.Equal("よく来たにゃ。\n頼むにゃ！", map.msgs[0].msg_rec[0].msg);
		// Town 1's bitmap becomes 4, the bit for job index 2, and the available count rises to 1.
		Assert.Equal((4, 1), (mapsmap.avail_bitmap[1], mapsmap.n_maps_avail));
		ma2Utils.convert_one_map_file(Csv, map, mapsmap, null);
		Assert.Equal(1, mapsmap.n_maps_avail);  // a map already marked is not counted twice

		// The bad value sits on the eighth line of the text, counting the comment line and the
		// blank line, and the error message names both the line number and its text.
		var e = Assert.Throws<FormatException>(() => ma2Utils.convert_one_map_file(Csv.Replace("dngn,5,4", "dngn,5,x"), map, null, null));
		Assert.Contains("line 8: dngn,5,x", e.Message);
	}
}
