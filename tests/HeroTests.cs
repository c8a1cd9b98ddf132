using System.Linq;
using Xunit;

/// Heroes, hons and items in battle on stage 1. The chosen heroes stand on the map's hero spots; a hero
/// walks the hero path (AStar) to a tapped point and fights; the active skills fire (hero 2's on a tapped
/// road point); a hon is summoned from its slot once the hon energy covers its cost; an item from the
/// inventory is used; the mercenary slot drops a mercenary.
public class HeroTests
{
	/// From the lobby: the shop's AddGold item (20 gems), then stage 1's gate and its popup.
	static readonly string[] ToStageOne = { "wait 8", "click PopupManager.on_popnadd_popup popupStore", "wait 0.2",
		"click PopupShop.on_btn_shop_item_list SceneLobby/CanvasPopup/popupStore/Scroll_Item/m_scrollContent/m_item(Clone)", "click PopupOkCancel.on_btn_ok", "wait 0.2",
		"click PopupManager.on_close_all_popup", "click MenuMapGate.on_btn_show_map_select" };

	const string Item = "click ScenePlay.cb_items ScenePlay/Canvas/inventory/m_scrollContent/m_item(Clone)/btnItem";

	/// Taps are screen points: the camera looks at the map's scene root, so a point of the battle layer at local
	/// (x, y) is on the screen at (x + 800, y + 80) on stage 1.
	static string Run(params string[] steps) => Start.Run(Start.ReturningPlayer(), ToStageOne.Concat(steps).ToArray()).Replace("\r", "");

	[Fact]
	public void HeroesWalkFightAndCastAHonIsSummonedAndAnItemAndTheMercenaryAreUsed()
	{
		string log = Run(
			// hero 2 into the second slot; start
			"click PopupMapSelect.on_btn_show_change_hero", "wait 0.1", "click PopupMapSelect.on_btn_select_slot 1",
			"click PopupMapSelect.on_btn_select_hero SceneLobby/CanvasPopup/popupMapSelect/heroList/2", "click PopupMapSelect.on_btn_play_level", "wait 5",
			"click KgGameLogic.m_curHero", "click KgGameLogic.m_curHero2", "click HeroProc.transform localPosition", "click Agent.s_listAlly Count",
			// wave 1; hero 1 to the road point (-125, 176), along the hero path
			"click ScenePlay.on_btn_start_wave true", "wait 1", "click ScenePlay.on_btn_hero_move", "touch 675 256", "wait 2",
			"click HeroProc.get_sequence_state_name", "wait 6", "click HeroProc.transform localPosition", "click HeroProc.get_sequence_state_name",
			// one hon energy point every 10 s: hon 1 (cost 1) is summoned and sent up road 1
			"wait 3", "click ScenePlay.m_txtHonCost", "click HonSlot.m_button interactable", "click ScenePlay.on_btn_summon_hon 0",
			"click KgGameLogic.m_selectedHon", "click KgGameLogic.on_start_hon_monster 1", "click ScenePlay.m_txtHonCost", "click Agent.s_listAlly Count",
			// hero 1's active skill, ready 20 s into the battle, strikes the monsters it holds
			"wait 9", "click ScenePlay.on_btn_hero_active", "click HeroProc.get_sequence_state_name",
			// hero 2's trap (ready at 25 s) is thrown onto the tapped road point (-475, 312), where the next monsters set it off
			"wait 6", "click ScenePlay.on_btn_hero2_active", "click KgGameLogic.get_touch_mode", "touch 325 392", "wait 3",
			"click BltTrap.transform localPosition",
			// the item book: AddGold, then a tap on the map pays 200 gold
			"click ScenePlay.on_btn_open_slot", "wait 0.5", Item, "click KgGameLogic.get_touch_mode", "click KgGameLogic.get_game_gold",
			"touch 700 300", "wait 1.5", "click KgGameLogic.get_game_gold", "click KgGameLogic.get_touch_mode",
			// mercenary 1 drops onto a tapped road point
			"click ScenePlay.on_btn_socket1", "wait 0.5", "touch 950 30", "wait 1.5", "click MercenaryProc.m_strDataKey",
			"wait 15", "click BltTrap.transform localPosition", "click HeroProc.m_nExp");

		// the heroes on the map; hero 1 on hero spot 1 (map (140, 10) x 1.25)
		Start.InOrder(log, "KgGameLogic.m_curHero -> hero1(Clone) (GameObject)", "KgGameLogic.m_curHero2 -> hero2(Clone) (GameObject)",
			"HeroProc.transform -> (175.0, 12.5, 0.0)", "Agent.s_listAlly -> 2",
			"HeroProc.get_sequence_state_name -> move", "HeroProc.transform -> (-125.0, 176.0, 0.0)", "HeroProc.get_sequence_state_name -> idle",
			"ScenePlay.m_txtHonCost -> 1", "HonSlot.m_button -> True", "KgGameLogic.m_selectedHon -> mon1", "ScenePlay.m_txtHonCost -> 0", "Agent.s_listAlly -> 3",
			"HeroProc.get_sequence_state_name -> active",
			"KgGameLogic.get_touch_mode -> EWAIT_HERO2_ACTIVE", "BltTrap.transform -> (-475.0, 302.0, 0.0)",
			"KgGameLogic.get_touch_mode -> EWAIT_ADD_GOLD", "KgGameLogic.get_touch_mode -> EWAIT_NONE",
			"MercenaryProc.m_strDataKey -> mer1",
			// the trap has gone off
			"no live BltTrap.transform");
		int[] gold = Start.Values(log, "KgGameLogic.get_game_gold");
		// AddGold's 200 (a kill may pay a little more meanwhile)
		Assert.True(gold[1] - gold[0] >= 200 && gold[1] - gold[0] <= 224, log);
		// hero 1 has fought: its exp comes from its kills
		Assert.True(Start.Values(log, "HeroProc.m_nExp").Last() > 0, log);
	}

	[Fact]
	public void ABuildSpotIsNoWalkTargetAndSkillsHonsAndItemsWaitForTheirCooldownEnergyAndTap()
	{
		string log = Run("click PopupMapSelect.on_btn_play_level", "wait 5", "click ScenePlay.on_btn_start_wave true", "wait 1",
			// a tap on build spot 5 leaves hero 1 where it is, still waiting for a walk target
			"click ScenePlay.on_btn_hero_move", "touch 912 194", "wait 1", "click KgGameLogic.get_touch_mode",
			"click HeroProc.transform localPosition", "click HeroProc.get_sequence_state_name", "click ScenePlay.on_btn_hero_move_cancel",
			// no hon energy yet: the hon is not summoned; the active skill is still cooling down
			"click ScenePlay.on_btn_summon_hon 0", "click KgGameLogic.m_selectedHon", "click ScenePlay.m_txtHonCost",
			"click ScenePlay.on_btn_hero_active", "click HeroProc.get_sequence_state_name",
			// an item picked twice is put back: the tap then pays nothing
			"click KgGameLogic.get_game_gold", Item, "click KgGameLogic.get_touch_mode", Item, "click KgGameLogic.get_touch_mode",
			"touch 700 300", "wait 1.5", "click KgGameLogic.get_game_gold");

		Start.InOrder(log, "KgGameLogic.get_touch_mode -> EWAIT_HERO_MOVE", "HeroProc.transform -> (175.0, 12.5, 0.0)", "HeroProc.get_sequence_state_name -> idle",
			"KgGameLogic.m_selectedHon -> ", "ScenePlay.m_txtHonCost -> 0", "HeroProc.get_sequence_state_name -> idle",
			"KgGameLogic.get_game_gold -> 260", "KgGameLogic.get_touch_mode -> EWAIT_ADD_GOLD", "KgGameLogic.get_touch_mode -> EWAIT_NONE",
			"KgGameLogic.get_game_gold -> 260");
	}

	[Fact]
	public void ABigBombKillsEveryMonsterInItsRadius()
	{
		// The ghost chest holds a Big Bomb (300 damage, radius 150); it lands on wave 1's four monsters (40 HP each),
		// all within 110 of the tapped point (-510, 290) by then.
		string log = Start.Run(Start.ReturningPlayer(), "wait 8", "click PopupManager.on_popnadd_popup popupStore", "wait 0.2",
			"click PopupShop.on_btn_ghost_chest", "wait 2", "click PopupOpenChest.on_btn_open_box", "wait 4", "click PopupManager.on_close_all_popup",
			"click MenuMapGate.on_btn_show_map_select", "click PopupMapSelect.on_btn_play_level", "wait 5",
			"click ScenePlay.on_btn_start_wave true", "wait 8", "click MonProc.s_listMonster Count", Item, "touch 290 370", "wait 7",
			"click MonProc.s_listMonster Count", "click KgGameLogic.get_game_gold").Replace("\r", "");

		// all four die and are released, and each pays its 6 gold
		Start.InOrder(log, "MonProc.s_listMonster -> 4", "MonProc.s_listMonster -> 0", "KgGameLogic.get_game_gold -> 284");
	}
}
