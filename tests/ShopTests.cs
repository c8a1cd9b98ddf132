using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

/// <summary>The game's objects as a run left them, in that run's own load context (Start.Run hands over its stand-ins).</summary>
static class InGame
{
	public static dynamic Instance(Assembly stubs, string type) => AssemblyLoadContext.GetLoadContext(stubs).Assemblies
		.First(a => a.GetName().Name == "Game").GetType(type).GetMethod("instance").Invoke(null, null);

	public static int ItemCount(Assembly stubs, int id) { dynamic item = Instance(stubs, "DataManager").m_userData.find_item(id, "InGame", false); return item == null ? 0 : (int)item.cnt; }
	public static bool HasHero(Assembly stubs, int id) => Instance(stubs, "DataManager").get_unit_user_data(id, "Hero", false) != null;
}

/// The shop sells items, gold and heroes for gems; gem packs are in-app purchases, which the store
/// stand-in answers unpaid; the free chest needs a reward video, and no ad is available.
public class ShopTests
{
	const string Rows = "SceneLobby/CanvasPopup/popupStore/";
	// The first row of each list, and the hero row the shop names after hero 3 (the new player has heroes 1 and 2).
	const string Item = Rows + "Scroll_Item/m_scrollContent/m_item(Clone)", Gold = Rows + "Scroll_Gold/m_scrollContent/m_item(Clone)",
		Hero = Rows + "Scroll_Hero/m_scrollContent/3", Gem = Rows + "Scroll_Gem/m_scrollContent/m_item(Clone)";
	static readonly string[] Open = { "wait 8", "click PopupManager.on_popnadd_popup popupStore", "wait 0.2" };

	static string Run(string dataDir, System.Action<Assembly> inContext, params string[] steps) =>
		Start.Run(dataDir, inContext, Open.Concat(steps).ToArray()).Replace("\r", "");

	[Fact]
	public void GemsBuyItemsGoldAndHeroesButAGemPackIsNotPaid()
	{
		Assembly stubs = null;
		string log = Run(Start.NewDataDir(), a => stubs = a,
			"click PopupShop.on_btn_shop_item_list " + Item, "click PopupOkCancel.getName", "click Globals.curGems",
			"click PopupShop.on_btn_shop_gold_list " + Gold, "click PopupOkCancel.getName", "click Globals.curGems", "click Globals.curGold",
			"click PopupShop.on_btn_shop_hero_list " + Hero, "click PopupOkCancel.getName", "click Globals.curGems",
			"click PopupShop.on_btn_shop_gem_list " + Gem, "wait 0.1", "click PopupOkCancel.getName", "click Globals.curGems");

		// AddGold costs 20 gems, 500 gold 10, hero 3 300 (itemData.xml); the new player has 100,100,100 gems.
		Assert.Contains("[start] PopupOkCancel.getName -> popupItemBuy\n[start] Globals.curGems -> 100100080\n", log);
		Assert.Contains("[start] PopupOkCancel.getName -> popupGoldBuy\n[start] Globals.curGems -> 100100070\n[start] Globals.curGold -> 500\n", log);
		Assert.Contains("[start] PopupOkCancel.getName -> popupHeroBuy\n[start] Globals.curGems -> 100099770\n", log);
		Assert.Contains("Store stand-in: purchase of wd.hdk.dia200 not paid\nOnPurchaseFailed: FAIL. Product: 'wd.hdk.dia200', PurchaseFailureReason: UserCancelled\n"
			+ "[start] PopupOkCancel.getName -> popupGemBuy\n[start] Globals.curGems -> 100099770\n", log);
		Assert.Equal(1, InGame.ItemCount(stubs, 1));
		Assert.True(InGame.HasHero(stubs, 3));
	}

	[Fact]
	public void WithoutEnoughGemsNothingIsSold()
	{
		Assembly stubs = null;
		string log = Run(Start.NewDataDir(), a => stubs = a, "click Globals.Set_curGems 5",
			"click PopupShop.on_btn_shop_item_list " + Item, "click PopupOkCancel.getName", "click PopupOkCancel.on_btn_cancel", "wait 0.2",
			"click PopupShop.on_btn_shop_gold_list " + Gold, "click PopupOkCancel.getName", "click PopupOkCancel.on_btn_cancel", "wait 0.2",
			"click PopupShop.on_btn_shop_hero_list " + Hero, "click PopupOkCancel.getName", "click Globals.curGems", "click Globals.curGold");

		Assert.Equal(3, log.Split("[start] PopupOkCancel.getName -> moreJade\n").Length - 1);
		Assert.EndsWith("[start] Globals.curGems -> 5\n[start] Globals.curGold -> 0", log.TrimEnd());
		Assert.Equal(0, InGame.ItemCount(stubs, 1));
		Assert.False(InGame.HasHero(stubs, 3));
	}

	[Fact]
	public void OnlyATestsOwnSwitchPaysForAGemPackAndThenJustOnce()
	{
		// Set in the run's own stand-ins before it starts; the start never sets it.
		string log = Run(Start.NewDataDir(), stubs => stubs.GetType("UnityEngine.Purchasing.StubStore").GetMethod("SucceedNextPurchase", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null),
			"click PopupShop.on_btn_shop_gem_list " + Gem, "wait 0.1", "click Globals.curGems",
			"click PopupShop.on_btn_shop_gem_list " + Gem, "wait 0.1", "click Globals.curGems");

		Assert.Contains("Store stand-in: purchase of wd.hdk.dia200 paid (test)\nProcessPurchase: PASS. Product: 'wd.hdk.dia200'\n[start] Globals.curGems -> 100100300\n", log);
		Assert.Contains("Store stand-in: purchase of wd.hdk.dia200 not paid\nOnPurchaseFailed: FAIL. Product: 'wd.hdk.dia200', PurchaseFailureReason: UserCancelled\n"
			+ "[start] Globals.curGems -> 100100300", log);
	}

	[Fact]
	public void TheFreeChestWaitsForAnAdThatIsNotThere()
	{
		string[] steps = { "click PopupShop.m_btnFreeChest interactable", "click PopupShop.on_btn_free_chest", "wait 3", "click PopupManager.curPopup" };
		string none = Run(Start.NewDataDir(), null, steps);
		string ad = Run(Start.NewDataDir(), ChestTests.AdsOn, steps);

		Assert.Contains("[start] PopupShop.m_btnFreeChest -> False\nGoogleAdMob: no reward video available.\n", none);
		Assert.EndsWith("[start] PopupManager.curPopup ->", none.TrimEnd());
		// With an ad the same taps unlock the chest.
		Assert.Contains("[start] PopupShop.m_btnFreeChest -> True\n", ad);
		Assert.EndsWith("[start] PopupManager.curPopup -> popupOpenChest (GameObject)", ad.TrimEnd());
	}
}
