using System.Collections.Generic;
using System.Linq;
using Xunit;

/// Towers on stage 1. A build spot opens PopupTowerBuild, whose second tap on a tower builds it for its
/// price; archer, cannon, magic and barrack towers find the monsters in range and fire at them, and the kills
/// pay gold; PopupTowerUpgrade upgrades, buys a skill and sells, each on a second tap; a barrack sends out
/// soldiers that hold the monsters.
public class TowerTests
{
	const string Sites = "ScenePlay/sceneRoot/CanvasLevel_1(Clone)/btnSites/btnSite";
	const string Towers = "ScenePlay/sceneRoot/touch/";

	/// From the lobby: stage 1's gate, its popup, start.
	static readonly string[] ToStageOne = { "wait 8", "click MenuMapGate.on_btn_show_map_select",
		"click PopupMapSelect.on_btn_play_level", "wait 5" };

	/// The shop's AddGold item (20 gems), bought twice in the lobby.
	static readonly string[] BuyTwoAddGold = { "click PopupManager.on_popnadd_popup popupStore", "wait 0.2",
		"click PopupShop.on_btn_shop_item_list SceneLobby/CanvasPopup/popupStore/Scroll_Item/m_scrollContent/m_item(Clone)", "click PopupOkCancel.on_btn_ok", "wait 0.2",
		"click PopupShop.on_btn_shop_item_list SceneLobby/CanvasPopup/popupStore/Scroll_Item/m_scrollContent/m_item(Clone)", "click PopupOkCancel.on_btn_ok", "wait 0.2",
		"click PopupManager.on_close_all_popup" };

	static readonly string[] UseAddGold = { "click ScenePlay.cb_items ScenePlay/Canvas/inventory/m_scrollContent/m_item(Clone)/btnItem", "touch 700 300", "wait 1.5" };

	/// A build spot, then two taps on a tower of the build popup.
	static string[] Build(string tower, int site) => new[] { "click ScenePlay.menu_callback " + Sites + site, "wait 0.5",
		"click PopupTowerBuild.on_btn_" + tower, "wait 0.5", "click PopupTowerBuild.on_btn_" + tower, "wait 0.5" };

	/// A built tower's button, then two taps on one of PopupTowerUpgrade's buttons.
	static string[] Twice(string tower, string button) => new[] { "click ScenePlay.menu_callback " + Towers + tower + "(Clone)/front/btnTower", "wait 0.5",
		"click PopupTowerUpgrade." + button, "wait 0.5", "click PopupTowerUpgrade." + button, "wait 1.5" };

	static string Run(params IEnumerable<string>[] parts) => Start.Run(Start.ReturningPlayer(), parts.SelectMany(p => p).ToArray()).Replace("\r", "");

	[Fact]
	public void TowersKillForGoldBarrackSoldiersHoldAndTheUpgradePopupUpgradesBuysASkillAndSells()
	{
		const string Gold = "click KgGameLogic.get_game_gold";
		string log = Run(new[] { "wait 8" }, BuyTwoAddGold, ToStageOne.Skip(1),
			new[] { Gold, "click ScenePlay.menu_callback " + Sites + "5", "wait 0.5", "click PopupManager.curPopup" },
			Build("archor", 5).Skip(2), new[] { Gold }, Build("cannon", 1), new[] { Gold },
			// wave 1; the first AddGold pays for a barrack beside the cannon and a magic tower
			new[] { "click ScenePlay.on_btn_start_wave true", "wait 1" }, UseAddGold, new[] { Gold },
			Build("barrack", 2), Build("magic", 4), new[] { Gold, "wait 3", "click BarrackTower.m_warriors" },
			new[] { "wait 5", "click BarrackTower.m_assignedTargets", "wait 5", "click BarrackTower.m_assignedTargets", "wait 5", "click BarrackTower.m_assignedTargets" },
			new[] { "wait 125", "click ArcherTower.m_nExp", "click CannonTower.m_nExp", "click MagicTower.m_nExp", Gold },
			// the second AddGold; the cannon is sold, the archer goes to AT_2 and AT_4, whose skill is bought
			UseAddGold, new[] { Gold }, Twice("CT_1", "on_btn_sell").Take(3), new[] { "click PopupTowerUpgrade.m_txtSellPrice" }, Twice("CT_1", "on_btn_sell").Skip(3), new[] { Gold },
			Twice("AT_1", "on_btn_upgrade 0"), new[] { Gold, "click ArcherTower.m_strDataKey" },
			Twice("AT_2", "on_btn_upgrade 1"), new[] { Gold, "click ArcherTower.m_strDataKey", "click ArcherTower.m_curData fCriticalRate" },
			Twice("AT_4", "on_btn_skill_upgrade_1"), new[] { Gold, "click ArcherTower.m_curData fCriticalRate" },
			// the rest of the stage plays out
			new[] { "wait 150", "click PopupManager.curPopup" });

		// the spot opens the build popup; the archer costs 70 and the cannon 125
		Start.InOrder(log, "KgGameLogic.get_game_gold -> 260", "PopupManager.curPopup -> popupSite_build (GameObject)",
			"KgGameLogic.get_game_gold -> 190", "KgGameLogic.get_game_gold -> 65", "KgGameLogic.get_game_gold -> 265",
			// barrack 70, magic 100; the barrack's three soldiers come out, and take on the monsters that reach them
			"KgGameLogic.get_game_gold -> 95", "BarrackTower.m_warriors -> [war1(Clone) (WarriorProc), war1(Clone) (WarriorProc), war1(Clone) (WarriorProc)]");
		Assert.Contains(log.Split('\n'), l => l.StartsWith("[start] BarrackTower.m_assignedTargets -> [mon"));
		// every kind of tower has killed (a tower's exp comes only from its kills), and the kills paid gold
		int[] gold = Start.Values(log, "KgGameLogic.get_game_gold");
		Assert.True(Start.Values(log, "ArcherTower.m_nExp")[0] > 0 && Start.Values(log, "CannonTower.m_nExp")[0] > 0 && Start.Values(log, "MagicTower.m_nExp")[0] > 0, log);
		Assert.True(gold[5] > gold[4], log);
		// then, while the battle goes on (a kill may pay up to 24 more meanwhile): +200 from the item, the cannon
		// sells for 90 after wave 1, AT_2 costs 110, AT_4 180 and the skill 100
		int[] change = { 200, 90, -110, -180, -100 };
		for (int i = 0; i < change.Length; i++)
			Assert.True(gold[6 + i] - gold[5 + i] >= change[i] && gold[6 + i] - gold[5 + i] <= change[i] + 24, i + "\n" + log);
		Start.InOrder(log, "PopupTowerUpgrade.m_txtSellPrice -> +90", "ArcherTower.m_strDataKey -> AT_2", "ArcherTower.m_strDataKey -> AT_4",
			// the skill (at4_s1_1, critical up) raises the critical rate by its 10 (x100 as stored)
			"ArcherTower.m_curData -> 1000", "ArcherTower.m_curData -> 1010",
			// the stage is won by the game's rules
			"PopupManager.curPopup -> popupWin (GameObject)");
	}

	[Fact]
	public void AFirstTapOnlyPreviewsShortGoldBuildsNothingAndASaleRefundsThePriceOnlyBeforeWaveOneEnds()
	{
		string log = Run(ToStageOne,
			// the archer and then the magic tower are previewed: nothing is built or paid; the magic tower's second tap builds it
			new[] { "click ScenePlay.menu_callback " + Sites + "5", "wait 0.5", "click PopupTowerBuild.on_btn_archor", "wait 0.5", "click PopupTowerBuild.on_btn_magic", "wait 0.5",
				"click KgGameLogic.get_game_gold", "click Agent.s_listTower Count", "click PopupTowerBuild.on_btn_magic", "wait 1.5", "click KgGameLogic.get_game_gold", "click Agent.s_listTower Count" },
			// sold before the first wave: its full price back
			Twice("MT_1", "on_btn_sell").Take(3), new[] { "click PopupTowerUpgrade.m_txtSellPrice" }, Twice("MT_1", "on_btn_sell").Skip(3),
			new[] { "click KgGameLogic.get_game_gold", "click Agent.s_listTower Count" },
			// two cannons (125 each); a third, with 10 gold left, is not built
			Build("cannon", 1), Build("cannon", 2), Build("cannon", 3), new[] { "wait 1", "click KgGameLogic.get_game_gold", "click Agent.s_listTower Count" },
			// once wave 1 has passed, a cannon sells for its sell price (90)
			new[] { "click ScenePlay.on_btn_start_wave true", "wait 9" },
			Twice("CT_1", "on_btn_sell").Take(3), new[] { "click PopupTowerUpgrade.m_txtSellPrice" }, Twice("CT_1", "on_btn_sell").Skip(3),
			new[] { "click KgGameLogic.get_game_gold", "click Agent.s_listTower Count" },
			// an archer taken to AT_4; with 50 gold left its 100-gold skill is not bought
			new[] { "click KgGameLogic.update_gold 1000" }, Build("archor", 5), Twice("AT_1", "on_btn_upgrade 0"), Twice("AT_2", "on_btn_upgrade 1"),
			new[] { "click KgGameLogic.update_gold 50" }, Twice("AT_4", "on_btn_skill_upgrade_1"),
			new[] { "click KgGameLogic.get_game_gold", "click ArcherTower.m_curData fCriticalRate" });

		Start.InOrder(log, "KgGameLogic.get_game_gold -> 260", "Agent.s_listTower -> 0", "KgGameLogic.get_game_gold -> 160", "Agent.s_listTower -> 1",
			"PopupTowerUpgrade.m_txtSellPrice -> +100", "KgGameLogic.get_game_gold -> 260", "Agent.s_listTower -> 0",
			"KgGameLogic.get_game_gold -> 10", "Agent.s_listTower -> 2", "PopupTowerUpgrade.m_txtSellPrice -> +90", "Agent.s_listTower -> 1");
		int[] gold = Start.Values(log, "KgGameLogic.get_game_gold");
		// the sale pays 90 on top of what wave 1's kills paid
		Assert.True(gold[4] >= 100, log);
		// no skill without its price: the gold stays (a kill may pay up to 24 meanwhile), the critical rate too
		Assert.True(gold[5] >= 50 && gold[5] <= 74, log);
		Start.InOrder(log, "ArcherTower.m_curData -> 1000");
	}
}
