/*
 * Runs the start once on a fresh data folder and checks, in order, that the logo leads through the
 * loading scene to a lobby showing a new player's gold, gems and stars. It also checks that the
 * loading tip shown is one of a fixed set of texts.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class StartTests
{
	[Fact]
	public void LogoGoesThroughLoadingToLobbyThatShowsThePlayersCounts()
	{
		// The logo lasts 3.75 s; then one click a frame watches the loading scene until the lobby is built.
		var script = new List<string> { "wait 3.8", "click SceneLoading.m_text", "click SceneLoading.m_loadingImage texture" };
		// The repeated gauge probe is what lets the steps below find the 30.0% and 60.0% readings
		// before the lobby scene appears.
		script.AddRange(Enumerable.Repeat("click LoadingGauge.m_percent", 70));
		script.AddRange(new[] { "wait 1", "click SceneLobby.m_txtCurGold", "click SceneLobby.m_txtCurGem", "click SceneLobby.m_txtCurStar" });
		string log = Start.Run(Start.NewDataDir(), script.ToArray()).Replace("\r", "");

		string[] steps = { "[scene] logo", "pgs logined~", "[scene] loading", "[start] SceneLoading.m_text -> ", "[start] SceneLoading.m_loadingImage ->  (Texture)",
			"[start] LoadingGauge.m_percent ->  30.0%\n[start] LoadingGauge.m_percent ->  60.0%\n[scene] lobby",
			"[start] SceneLobby.m_txtCurGold -> 0\n[start] SceneLobby.m_txtCurGem -> 100,100,100\n[start] SceneLobby.m_txtCurStar -> 100,100,100" };
		int at = 0;
		// Each step is searched from where the previous match began, so the steps must appear in
		// this order.
		foreach (string step in steps) { at = log.IndexOf(step, at); Assert.True(at >= 0, step + "\n" + log); }
		// The tip is one of the localized loading tips.
		string tip = log.Split('\n').First(l => l.StartsWith("[start] SceneLoading.m_text -> ")).Substring(31);
		// Substring(31) drops the 31-character "[start] SceneLoading.m_text -> " prefix, leaving
		// only the tip text.
		Assert.Contains(tip, new[] { "Build towers next to the road to stop the monsters.", "Archer and magic towers can hit flying monsters; cannons cannot.",
			"Soldiers of a barrack block monsters on the road.", "Calling the next wave early pays extra gold.", "Spend stars in the upgrade room to make every tower stronger." });
	}
}
