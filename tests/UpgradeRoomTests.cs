using System.Linq;
using Xunit;

public class UpgradeRoomTests
{
	[Fact]
	public void AnUpgradeSpendsStarsAndGoldAndHoldsInTheNextBattleOneNotPaidForIsRefused()
	{
		// Meteor Size, level 1: 1 star and 300 gold, +10 meteor area. A new player has stars but no gold;
		// the first 7-day reward gives 500.
		string[] room = { "click PopupManager.on_add_popup popupUpgradeRoom", "wait 0.5", "click PopupUpgradeRoom.set_m_isTower False",
			"click PopupUpgradeRoom.on_btn_select_skill SceneLobby/CanvasPopup/popupUpgradeRoom/Units/Meteor/Skill1",
			"click PopupUpgradeRoom.m_unitSkillName", "click PopupUpgradeRoom.m_unitUpgrade interactable" };
		// The room script runs twice: once before any gold, once after the daily reward. Stripping
		// carriage returns lets the "\n"-joined expectations below match the log.
		string log = Start.Run(Start.NewDataDir(), new[] { "wait 8" }.Concat(room).Concat(new[] { "click PopupManager.on_close_all_popup",
			"click PopupManager.on_add_popup popupDailyReward", "click PopupDailyReward.on_btn_get_first7_reward 0", "click PopupManager.on_close_all_popup" })
			.Concat(room).Concat(new[] { "click PopupUpgradeRoom.on_btn_unit_upgrade", "wait 0.5", "click Globals.curGold", "click Globals.curStar",
			"click PopupUpgradeRoom.m_unitSkillCash", "click PopupUpgradeRoom.m_unitUpgrade interactable", "click PopupManager.on_close_all_popup",
			"click SceneLobby.on_show_map_selected 1", "click PopupMapSelect.on_btn_play_level", "wait 6", "click KgGameLogic.m_meteorRangeA" }).ToArray()).Replace("\r", "");

		// The prefix ties each button-state reading to the moment just after Meteor Size was
		// selected.
		string pick = "[start] PopupUpgradeRoom.m_unitSkillName -> Meteor Size\n[start] PopupUpgradeRoom.m_unitUpgrade -> ";
		// On the first pass, with zero gold, the upgrade button is not interactable.
		Assert.Contains(pick + "False\n", log);
		// After the reward, the button enables, and the upgrade takes 500 - 300 = 200 gold and
		// 100100100 - 1 = 100100099 stars. m_unitSkillCash moves from 1 to 2, and with 200 gold
		// left the button disables again.
		Assert.Contains(pick + "True\n[start] Globals.curGold -> 200\n[start] Globals.curStar -> 100100099\n"
			+ "[start] PopupUpgradeRoom.m_unitSkillCash -> 2\n[start] PopupUpgradeRoom.m_unitUpgrade -> False\n", log);
		// The upgraded meteor range must carry into the battle started from map 1.
		Assert.Contains("[start] KgGameLogic.m_meteorRangeA -> 10\n", log);
	}
	[Fact]
	public void AnUpgradePressedWithoutTheGoldSpendsNothingAndRaisesNoLevel()
	{
		// A new player has stars but no gold; the stale buttons are pressed anyway.
		string room = "SceneLobby/CanvasPopup/popupUpgradeRoom/";
		// The tower path and the unit path are both pressed with no gold, so both refusals are
		// checked in one session.
		string log = Start.Run(Start.NewDataDir(), "wait 8", "click PopupManager.on_add_popup popupUpgradeRoom", "wait 0.5",
			"click PopupUpgradeRoom.set_m_isTower True", "click PopupUpgradeRoom.on_btn_select_skill " + room + "Towers/Archer/Skill1",
			"click PopupUpgradeRoom.on_btn_tower_upgrade", "click PopupUpgradeRoom.m_towerSkillCash",
			"click PopupUpgradeRoom.set_m_isTower False", "click PopupUpgradeRoom.on_btn_select_skill " + room + "Units/Meteor/Skill1",
			"click PopupUpgradeRoom.on_btn_unit_upgrade", "click PopupUpgradeRoom.m_unitSkillCash", "wait 0.5",
			"click Globals.curGold", "click Globals.curStar").Replace("\r", "");

		// 1 is the unupgraded reading, so it staying at 1 shows no level was added.
		Assert.Contains("[start] PopupUpgradeRoom.m_towerSkillCash -> 1\n", log);
		Assert.Contains("[start] PopupUpgradeRoom.m_unitSkillCash -> 1\n", log);
		// The stars match the 100100100 that the first test subtracts one from, so nothing was
		// spent.
		Assert.Contains("[start] Globals.curGold -> 0\n[start] Globals.curStar -> 100100100\n", log);
	}
}
