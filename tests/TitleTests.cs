/*
 * Checks the title screen, the tutorial and the desc scene's final-town and game-clear texts by
 * running Session command scripts. Pages builds a run of next_btn taps for paging through desc
 * texts. NewGame plays a new game as far as the route, and its prefs file is reused by later
 * sessions that must start from a save. The static ma2Global.m_desc_mode is set before a scn_desc
 * session opens and chooses which texts that scene shows.
 */
using System.Linq;
using Xunit;

public class TitleTests {
	/// <summary>
	/// Builds n copies of the next-page command so one Do call pages through them in order.
	/// </summary>
	static string[] Pages(int n) => Enumerable.Repeat("call next_btn", n).ToArray();

	/// <summary>New game, tutorial to the last page, then the route marks the game as playing.</summary>
	static Session NewGame() {
		var s = new Session("scn_title");
		// A new prefs file holds no saved game, so continue is disabled.
		Assert.Contains("b_start_continue: active disabled", s.Do("show b_start_continue"));
		Assert.Contains("label desc_label: ここは花のお江戸", s.Do("call new_btn", "ui"));
		// Seven page taps end the tutorial on the route, and only then is the game marked as
		// playing.
		Assert.Contains("scene: scn_route", s.Do(Pages(7).Append("scene").ToArray()));
		Assert.True(ma2Global.pref.playing);
		return s;
	}

	[Fact]
	public void NewGameRunsTheTutorialAndSavesOnTheRoute() {
		var s = NewGame();
		// The save survives a restart: continue is enabled and leads to the saved town.
		var again = new Session("scn_title", s.PrefsFile);
		Assert.Contains("b_start_continue: active enabled", again.Do("show b_start_continue"));
		string route = again.Do("call start_btn", "show syukuba_text");
		Assert.Contains("scene: scn_route", route);
		Assert.Contains("label \"日本橋\"", route);
	}

	[Fact]
	public void NewGameOverASaveAsksFirstAndKeepsTheSoundSettings() {
		// The title is reopened on the save NewGame left, so new game asks before overwriting it.
		var s = new Session("scn_title", NewGame().PrefsFile);
		string caution = s.Do("call new_btn", "show Caution", "show b_start_new", "show b_desc");
		Assert.Contains("Caution: active", caution);
		Assert.Contains("b_start_new: hidden", caution);
		Assert.Contains("b_desc: hidden", caution);
		string back = s.Do("call b_new_cancel", "show Caution", "show b_start_continue");
		Assert.Contains("Caution: hidden", back);
		Assert.Contains("b_start_continue: active", back);

		// SE is turned off in the credits before the new game is confirmed; the new game clears
		// playing but keeps se_is_off.
		s.Do("call credit_btn", "call b_se_onoff", "call b_close_credit", "call new_btn");
		Assert.Contains("scene: scn_desc", s.Do("call b_new_ok"));
		Assert.False(ma2Global.pref.playing);
		Assert.True(ma2Global.pref.se_is_off);
		Assert.Contains("scene: scn_route", s.Do(Pages(7)));
	}

	[Fact]
	public void TutorialButtonReturnsToTheTitleWithTheMusicGoingOn() {
		var s = new Session("scn_title");
		// The title runs for three seconds before the tutorial opens; after seven pages the title
		// music must still be looping.
		s.Do("wait 3");
		Assert.Contains("scene: scn_desc", s.Do("call desc_btn"));
		string back = s.Do(Pages(7).Append("show BGM").ToArray());
		Assert.Contains("scene: scn_title", back);
		Assert.Contains("audio nyan_move2 playing loop", back);
	}

	[Fact]
	public void CreditsSlideInAndToggleTheSound() {
		var s = new Session("scn_title");
		// After a second the credits panel has slid to the origin; closing moves it to y -1136,
		// one screen height of 1136 below.
		string open = s.Do("call credit_btn", "wait 1", "show m_credit_bg", "show credit_bgm", "show credit_se");
		Assert.Contains("m_credit_bg: active pos (0, 0, 0)", open);
		Assert.Contains("credit_bgm: active sprite btn_sound_on", open);
		string off = s.Do("call b_bgm_onoff", "show BGM", "show credit_bgm");
		// Toggling BGM stops the music and swaps the button sprite; a second toggle starts the
		// music again.
		Assert.Contains("stopped", off);
		Assert.Contains("sprite btn_sound_off", off);
		Assert.Contains("playing", s.Do("call b_bgm_onoff", "show BGM"));
		Assert.Contains("credit_se: active sprite btn_sound_off", s.Do("call b_se_onoff", "show credit_se"));
		Assert.True(ma2Global.pref.se_is_off);
		Assert.Contains("m_credit_bg: active pos (0, -1136, 0)", s.Do("call b_close_credit", "wait 1", "show m_credit_bg"));
	}

	[Fact]
	public void AppsPageAtlasLineAndNoDevelopButtonInRelease() {
		var s = new Session("scn_title");
		Assert.Contains("open url: http://midevo.example/apps/", s.Do("call b_midevo_appli"));
		Assert.Contains("Setting texture to HD.\\nwidth = 640 height = 1136", s.Do("show AtlasMessage"));
		// In this build the develop button is hidden, so the call to it is refused.
		Assert.Contains("DbugReturnToDevelop is hidden and cannot be tapped", s.Do("call b_return_to_develop_scene"));
	}

	[Fact]
	public void FinalTownTextsLeadToTheRouteAndTheWalkToTheLastTown() {
		var title = new Session("scn_title");
		// major_num 53 is saved to the file the desc session opens, and the desc mode is set on
		// the static field before that scene starts.
		ma2Global.pref.major_num = 53;
		ma2Global.save_pref();
		ma2Global.m_desc_mode = ma2Global.DescMode.final_town;
		var s = new Session("scn_desc", title.PrefsFile);
		Assert.Contains("ついに京の都", s.Do("ui"));
		// Two pages lead to the route, where the walk unlocks town 54, one past the saved 53.
		Assert.Contains("scene: scn_route", s.Do(Pages(2)));
		// The cat walks to 三条大橋, which is unlocked and offered for entry.
		Assert.Contains("三条大橋へ進むには", s.Do("wait 4", "show m_confirm_message_text"));
		Assert.True(ma2Global.pref.syukuba_can_go[54]);
	}

	[Fact]
	public void GameClearTextsEndOnTheTitle() {
		var title = new Session("scn_title");
		ma2Global.m_desc_mode = ma2Global.DescMode.game_clear;
		var s = new Session("scn_desc", title.PrefsFile);
		Assert.Contains("見事じゃ！", s.Do("ui"));
		// Nine pages stay in the desc scene; the tenth tap returns to the title.
		Assert.DoesNotContain("scene:", s.Do(Pages(9)));
		Assert.Contains("scene: scn_title", s.Do("call next_btn"));
	}
}
