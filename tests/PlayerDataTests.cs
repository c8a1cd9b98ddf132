using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class PlayerDataTests
{
	// A save file as DataManager writes it: encrypted with its prefix and the player's secure key.
	static T Saved<T>(string dir, string file, string prefix, string key) where T : class =>
		Helper.Deserialize<T>(Helper.Decrypt(File.ReadAllBytes(Path.Combine(dir, file)), "WDD^^." + prefix + key + "Hello~!"));

	[Fact]
	public void FirstRunCreatesThePlayerAndARestartLoadsItWithTheWonStage()
	{
		string dir = Start.NewDataDir();
		// First run: a new player; then stage 1 from the lobby's map, won with every life left.
		string first = Start.Run(dir, "wait 8", "click DataManager.m_secureData secureKey", "click SceneLobby.on_show_map_selected 1",
			"click PopupMapSelect.on_btn_play_level", "wait 6", "click KgGameLogic.co_finalize_game_play", "wait 1").Replace("\r", "");
		string second = Start.Run(dir, "wait 8", "click DataManager.m_secureData secureKey", "click SceneLobby.m_txtCurGold", "click SceneLobby.m_txtCurGem",
			"click SceneLobby.m_txtCurStar", "click SceneLobby.m_txtCurTrophy", "click Globals.get_clear_state_star 1").Replace("\r", "");

		string key = first.Split('\n').First(l => l.StartsWith("[start] DataManager.m_secureData -> ")).Substring(36);
		Assert.NotEqual("0", key);
		var units = Saved<Dictionary<string, List<UnitUserData>>>(dir, "userEtcData5.dat", "6", key);
		Assert.Equal(new[] { 1, 2 }, units["Hero"].Select(u => u.id));
		Assert.Equal(Enumerable.Range(1, 26), units["Hon"].Select(u => u.id));
		Assert.Equal(1, (int)units["Mercenary"].Single(u => u.id == 1).gLv);
		var items = Saved<Dictionary<string, List<ItemUserData>>>(dir, "userEtcData1.dat", "2", key);
		Assert.Equal(new[] { "24x100", "25x100", "26x100" }, items["HonPiece"].Take(3).Select(i => i.id + "x" + (int)i.cnt));

		// The same player, with the first clear's 150 gold and 10 gems, 3 stars and a trophy.
		Assert.Contains("[start] DataManager.m_secureData -> " + key + "\n[start] SceneLobby.m_txtCurGold -> 150\n[start] SceneLobby.m_txtCurGem -> 100,100,110\n"
			+ "[start] SceneLobby.m_txtCurStar -> 100,100,103\n[start] SceneLobby.m_txtCurTrophy -> 1/5\n[start] Globals.get_clear_state_star -> 3", second);
	}

	[Fact]
	public void TeamChoicesSurviveARestart()
	{
		// What the map-select popup sets when a hero and a mercenary are picked.
		string dir = Start.NewDataDir();
		Start.Run(dir, "wait 1", "click Globals.set_firstHeroIndex 2", "click Globals.set_firstMercenaryIndex 3");
		string log = Start.Run(dir, "wait 1", "click Globals.firstHeroIndex", "click Globals.firstMercenaryIndex").Replace("\r", "");
		Assert.Contains("[start] Globals.firstHeroIndex -> 2\n[start] Globals.firstMercenaryIndex -> 3\n", log);
	}
}
