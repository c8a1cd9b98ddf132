using Xunit;

public class HeroRoomTests
{
	[Fact]
	public void FoodLevelsAHeroUpSpendingItAndRaisingItsStats()
	{
		// The food comes from the second day's daily reward (two Bread, 100 exp and 50 gold each).
		string dir = Start.NewDataDir();
		Start.Run(dir, "wait 8", "click PopupManager.on_add_popup popupDailyReward", "click PopupDailyReward.on_btn_get_daily_reward 0");
		DailyRewardTests.NextDay(dir);
		string log = Start.Run(dir, "wait 8", "click PopupManager.on_add_popup popupDailyReward", "click PopupDailyReward.on_btn_get_daily_reward 1",
			"click PopupManager.on_close_all_popup", "click PopupManager.on_add_popup popupHeroRoom", "wait 0.5",
			"click PopupHeroRoom.m_level", "click PopupHeroRoom.m_hp", "click PopupHeroRoom.m_attack",
			"click PopupHeroRoom.on_click_food 0", "click PopupHeroRoom.on_click_food 0", "click PopupHeroRoom.m_txtNeedGold", "click PopupHeroRoom.m_txtSumExp",
			"click PopupHeroRoom.on_btn_eat_food", "click PopupHeroRoom.m_level", "click PopupHeroRoom.m_hp", "click PopupHeroRoom.m_attack",
			"click Globals.curGold", "click PopupHeroRoom.m_foodList m_noOfItems").Replace("\r", "");
		Assert.True(false, log);
	}
}
