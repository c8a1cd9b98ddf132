using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

public class ChestTests
{
	// The ad stand-in's test switch: a reward video is ready and, shown, finishes.
	internal static void AdsOn(Assembly stubs) => stubs.GetType("UnityEngine.Advertisements.Advertisement").GetField("testAdsAvailable", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);

	[Fact]
	public void OpeningTheFreeChestGrantsItsItemCardsAndRestartsItsTimer()
	{
		// The free chest (after its reward video): 100 to 299 gold and one food, shown as item cards; its
		// two-hour timer starts again.
		string log = Start.Run(Start.NewDataDir(), AdsOn, "wait 8", "click SceneLobby.m_txtFreeChestTime", "click SceneLobby.on_btn_free_chest", "wait 4",
			"click PopupOpenChest.m_title", "click ItemCard.m_name", "click ItemCard.m_count", "click Globals.curGold",
			"click SceneLobby.m_txtFreeChestTime", "click PopupOpenChest.on_btn_close", "click PopupManager.curPopup").Replace("\r", "");

		Match m = Regex.Match(log, @"\[start\] PopupOpenChest.m_title -> Free Chest\n\[start\] ItemCard.m_name -> Gold\n\[start\] ItemCard.m_count -> x(\d+)\n\[start\] Globals.curGold -> (\d+)\n");
		Assert.True(m.Success && m.Groups[1].Value == m.Groups[2].Value && int.Parse(m.Groups[2].Value) >= 100, log);
		Assert.Contains("[start] SceneLobby.m_txtFreeChestTime -> 1:59:5", log);
		Assert.EndsWith("[start] PopupManager.curPopup -> \n", log);
	}
}
