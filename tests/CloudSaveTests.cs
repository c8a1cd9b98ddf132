using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

/// The option popup's cloud buttons save the player through Play Games saved games (GpgsCloud; the
/// stand-in keeps them in GAME_DATA_DIR/PlayGamesSaves) and load them back. The iCloud path (iOS_iCloud,
/// iOS_Delegate) is iOS-only and does not run on this platform.
public class CloudSaveTests
{
	static readonly string[] Option = { "wait 8", "click PopupManager.on_popnadd_popup popupOption" };
	static int Count(string log, string line) => log.Split(line).Length - 1;

	[Fact]
	public void TheSavedPlayerLoadsOntoAnotherDevice()
	{
		const string rows = "SceneLobby/CanvasPopup/popupStore/";
		string first = Start.NewDataDir(), second = Start.NewDataDir();
		string saved = Start.Run(first, "wait 8", "click PopupManager.on_popnadd_popup popupStore", "wait 0.2",
			"click PopupShop.on_btn_shop_gold_list " + rows + "Scroll_Gold/m_scrollContent/m_item(Clone)",
			"click PopupShop.on_btn_shop_hero_list " + rows + "Scroll_Hero/m_scrollContent/3",
			"click PopupManager.on_popnadd_popup popupOption", "click PopupOption.on_btn_gpgs_cloud_save", "wait 1").Replace("\r", "");
		Assert.Equal(8, Count(saved, "Game  written"));

		// The other device has only the cloud's saves.
		Directory.CreateDirectory(Path.Combine(second, "PlayGamesSaves"));
		foreach (string f in Directory.GetFiles(Path.Combine(first, "PlayGamesSaves")))
			File.Copy(f, Path.Combine(second, "PlayGamesSaves", Path.GetFileName(f)));
		Assembly stubs = null;
		string loaded = Start.Run(second, a => stubs = a, Option[0], Option[1], "click Globals.curGold",
			"click PopupOption.on_btn_gpgs_cloud_load", "click PopupOkCancel.on_btn_ok", "wait 1", "click Globals.curGold", "click Globals.curGems").Replace("\r", "");
		string restarted = Start.Run(second, "wait 8", "click Globals.curGold").Replace("\r", "");

		Assert.Contains("[start] Globals.curGold -> 0\n", loaded);
		Assert.EndsWith("[start] Globals.curGold -> 500\n[start] Globals.curGems -> 100099790", loaded.TrimEnd());
		Assert.True(InGame.HasHero(stubs, 3));
		Assert.EndsWith("[start] Globals.curGold -> 500", restarted.TrimEnd());
	}

	[Fact]
	public void SavesAndLoadsDoNotInterleave()
	{
		string log = Start.Run(Start.NewDataDir(), Option[0], Option[1],
			"click PopupOption.on_btn_gpgs_cloud_save", "click PopupOption.m_btnCloudLoad interactable",
			"click DataManager.load_from_cloud", "wait 1", "click PopupOption.m_btnCloudLoad interactable",
			"click DataManager.load_from_cloud", "click DataManager.save_to_cloud", "wait 1").Replace("\r", "");

		// The load asked for while saving is refused; the save asked for while loading too.
		Assert.Contains("[start] PopupOption.m_btnCloudLoad -> False\n", log);
		Assert.Equal(8, Count(log, "Saving progress to the cloud"));
		Assert.Equal(8, Count(log, "Loading game progress from the cloud."));
		Assert.True(log.LastIndexOf("Saving progress to the cloud") < log.IndexOf("[start] PopupOption.m_btnCloudLoad -> True"), log);
		Assert.True(log.IndexOf("[start] PopupOption.m_btnCloudLoad -> True") < log.IndexOf("Loading game progress from the cloud."), log);
	}
}
