/*
 * Drives the hero room popup: levelling a hero with food, upgrading a hon, and browsing
 * mercenaries. Resources come from the reward popups on a fresh data directory. A second run on
 * the same directory checks that each upgrade was saved.
 */
using Xunit;

public class HeroRoomTests
{
	/// <summary>
	/// Prefix of the hero list's children; appending an index picks that hero's entry.
	/// </summary>
	const string Heroes = "SceneLobby/CanvasPopup/popupHeroRoom/HeroTab/Heroes/SelectHero/";

	[Fact]
	public void FoodLevelsAHeroUpSpendingItAndRaisingItsStats()
	{
		// The food comes from the second day's daily reward: two Bread, 100 exp for 50 gold each.
		string dir = Start.NewDataDir();
		// Day one's reward 0 pays the 200 gold the food costs; NextDay then makes reward 1, the
		// two Bread, claimable.
		Start.Run(dir, "wait 8", "click PopupManager.on_add_popup popupDailyReward", "click PopupDailyReward.on_btn_get_daily_reward 0");
		DailyRewardTests.NextDay(dir);
		// on_click_food 0 twice puts both Bread on the hero, so the summed exp reads 200.
		string log = Start.Run(dir, "wait 8", "click PopupManager.on_add_popup popupDailyReward", "click PopupDailyReward.on_btn_get_daily_reward 1",
			"click PopupManager.on_close_all_popup", "click PopupManager.on_add_popup popupHeroRoom", "wait 0.5",
			"click PopupHeroRoom.m_level", "click PopupHeroRoom.m_hp", "click PopupHeroRoom.on_click_food 0", "click PopupHeroRoom.on_click_food 0",
			"click PopupHeroRoom.m_txtSumExp", "click PopupHeroRoom.on_btn_eat_food",
			"click PopupHeroRoom.m_level", "click PopupHeroRoom.m_hp", "click Globals.curGold", "click PopupHeroRoom.m_foodList m_noOfItems",
			"click PopupHeroRoom.on_btn_select_hero " + Heroes + "2", "click PopupHeroRoom.m_name", "click PopupHeroRoom.m_level").Replace("\r", "");
		string restart = Start.Run(dir, "wait 8", "click PopupManager.on_add_popup popupHeroRoom", "wait 0.5", "click PopupHeroRoom.m_level").Replace("\r", "");

		// Two foods of 100 exp lift Lv.1 to Lv.2 and hp from 300 to 330. Their 2 × 50 gold leaves
		// 200 − 100 = 100, and the food list is then empty. Hero entry 2 is still Lv.1.
		Assert.Contains("[start] PopupHeroRoom.m_level -> Lv.1\n[start] PopupHeroRoom.m_hp -> 300\n[start] PopupHeroRoom.m_txtSumExp -> +Exp\n200\n"
			+ "[start] PopupHeroRoom.m_level -> Lv.2\n[start] PopupHeroRoom.m_hp -> 330\n[start] Globals.curGold -> 100\n[start] PopupHeroRoom.m_foodList -> 0\n"
			+ "[start] PopupHeroRoom.m_name -> Kayla\n[start] PopupHeroRoom.m_level -> Lv.1\n", log);
		Assert.Contains("[start] PopupHeroRoom.m_level -> Lv.2\n", restart);
	}
	[Fact]
	public void AHonsLevelUpSurvivesARestart()
	{
		// The first 7-day reward's 500 gold pays hon 24's level 2.
		string dir = Start.NewDataDir();
		// update_ui 3 shows the hon tab and list index 23 picks hon 24. The 500 gold is exactly
		// its upgrade price, as the next test reads.
		string log = Start.Run(dir, "wait 8", "click PopupManager.on_add_popup popupDailyReward", "click PopupDailyReward.on_btn_get_first7_reward 0",
			"click PopupManager.on_close_all_popup", "click PopupManager.on_add_popup popupHeroRoom", "wait 0.5", "click PopupHeroRoom.update_ui 3",
			"click PopupHeroRoom.on_click_hon_list 23", "click PopupHeroRoom.on_btn_upgrade_hon", "click PopupHeroRoom.m_honLevel").Replace("\r", "");
		string restart = Start.Run(dir, "wait 8", "click PopupManager.on_add_popup popupHeroRoom", "wait 0.5", "click PopupHeroRoom.update_ui 3",
			"click PopupHeroRoom.on_click_hon_list 23", "click PopupHeroRoom.m_honLevel").Replace("\r", "");

		Assert.Contains("[start] PopupHeroRoom.m_honLevel -> Lv.2\n", log);
		// The restarted run selects the same hon again, so its Lv.2 can only come from saved data.
		Assert.Contains("[start] PopupHeroRoom.m_honLevel -> Lv.2\n", restart);
	}
	[Fact]
	public void HonsAndMercenariesArePickedAndAnUpgradeWithoutTheGoldIsRefused()
	{
		// A new player: no gold; hon 24 has its 100 starting pieces, mercenary 1 is owned, 2 is not.
		string log = Start.Run(Start.NewDataDir(), "wait 8", "click PopupManager.on_add_popup popupHeroRoom", "wait 0.5",
			"click PopupHeroRoom.update_ui 3", "click PopupHeroRoom.on_click_hon_list 23", "click PopupHeroRoom.m_nameHon", "click PopupHeroRoom.m_honLevel",
			"click PopupHeroRoom.m_txtHonNeedGold", "click PopupHeroRoom.on_btn_upgrade_hon", "click PopupManager.curPopup", "click PopupHeroRoom.m_honLevel",
			"click PopupOkCancel.on_btn_ok", "wait 0.5", "click PopupManager.curPopup",
			"click PopupHeroRoom.update_ui 4", "click PopupHeroRoom.m_mercenaryName", "click PopupHeroRoom.m_txtMercenaryNeedGold",
			"click PopupHeroRoom.on_click_mercenary_list 1", "click PopupHeroRoom.m_mercenaryName", "click PopupHeroRoom.m_mercenaryLevel",
			"click PopupHeroRoom.m_btnMercenaryUpgrade interactable").Replace("\r", "");

		// With no gold the upgrade opens the Ok popup instead of levelling; Ok returns to the hero
		// room with the hon still Lv.1.
		Assert.Contains("[start] PopupHeroRoom.m_nameHon -> Necromancer\n[start] PopupHeroRoom.m_honLevel -> Lv.1\n[start] PopupHeroRoom.m_txtHonNeedGold -> 500\n"
			+ "[start] PopupManager.curPopup -> Ok (GameObject)\n[start] PopupHeroRoom.m_honLevel -> Lv.1\n[start] PopupManager.curPopup -> popupHeroRoom (GameObject)\n", log);
		// update_ui 4 shows the mercenaries; list index 1, not owned, shows Lv.0 and an upgrade
		// button that is not interactable.
		Assert.Contains("[start] PopupHeroRoom.m_mercenaryName -> Swordsman\n[start] PopupHeroRoom.m_txtMercenaryNeedGold -> 1,500\n"
			+ "[start] PopupHeroRoom.m_mercenaryName -> Twin Blades\n[start] PopupHeroRoom.m_mercenaryLevel -> Lv.0\n[start] PopupHeroRoom.m_btnMercenaryUpgrade -> False\n", log);
	}
}
