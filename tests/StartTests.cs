using Xunit;

public class StartTests {
	[Fact]
	public void TitleStartsWithItsScreenAndMusic() {
		var s = new Session("scn_title");
		Assert.Contains("label AtlasMessage: Setting texture to HD.", s.Do("ui"));
		Assert.Contains("b_start_continue: active disabled", s.Do("show b_start_continue"));
		Assert.Contains("audio nyan_move1 playing", s.Do("show BGM"));
		Assert.Contains("audio nyan_move2 playing loop", s.Do("wait 3", "show BGM"));
	}

	[Fact]
	public void DevelopMenuShowsItsLabels() {
		string ui = new Session("scn_develop").Do("ui");
		Assert.Contains("label g_map_name: map_000_000\\n\\n日本橋 仕事1", ui);
		Assert.Contains("label g_neko_level: 1", ui);
	}
}
