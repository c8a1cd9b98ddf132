using Xunit;

/// The lobby's map lays the chapter's gates, a gate opens PopupMapSelect for its stage, the team is
/// chosen into Globals, and start loads the play scene for that stage.
public class StageSelectTests
{
	const string Popup = "SceneLobby/CanvasPopup/popupMapSelect";

	static string Run(params string[] steps)
	{
		var script = new System.Collections.Generic.List<string> { "wait 8" };
		script.AddRange(steps);
		return Start.Run(Start.NewDataDir(), script.ToArray()).Replace("\r", "");
	}

	[Fact]
	public void GateOpensStageOneWithItsInfoAndTheChosenTeamPlaysIt()
	{
		string log = Run("click MenuMapGate.m_textMapID", "click MenuMapGate.m_btnBody interactable",
			"click MenuMapGate.on_btn_show_map_select",
			"click PopupMapSelect.m_txtStageLevel", "click PopupMapSelect.m_txtTitle",
			// hero 2 into the second slot, mercenary 1
			"click PopupMapSelect.on_btn_show_change_hero", "wait 0.1",
			"click PopupMapSelect.on_btn_select_slot 1", "click PopupMapSelect.on_btn_select_hero " + Popup + "/heroList/2",
			"click PopupMapSelect.on_btn_show_change_mercenary", "wait 0.1",
			"click PopupMapSelect.on_btn_select_mercenary " + Popup + "/mercenaryList/1",
			"click PopupMapSelect.on_btn_play_level", "wait 4",
			"click Globals.firstHeroIndex", "click Globals.secondHeroIndex", "click Globals.firstMercenaryIndex",
			"click KgGameLogic.get_stage_level", "click KgGameLogic.m_curHero2", "click KgGameLogic.get_game_gold");

		Start.InOrder(log, "MenuMapGate.m_textMapID -> 1", "MenuMapGate.m_btnBody -> True",
			"PopupMapSelect.m_txtStageLevel -> Stage 1", "PopupMapSelect.m_txtTitle -> Stage 1. The First Road");
		int play = log.IndexOf("[scene] play");
		Assert.True(play > 0 && log.IndexOf("Loaded Level 1 successed.", play) > 0, log);
		// the team in Globals; stage 1's data (260 gold) and the second hero on its map
		Start.InOrder(log.Substring(play), "Globals.firstHeroIndex -> 1", "Globals.secondHeroIndex -> 2", "Globals.firstMercenaryIndex -> 1",
			"KgGameLogic.get_stage_level -> 1", "KgGameLogic.m_curHero2 -> hero2(Clone) (GameObject)", "KgGameLogic.get_game_gold -> 260");
	}

	[Fact]
	public void ChoicesTheRulesRefuseLeaveTheTeamAsItWas()
	{
		// A new player: hero 1 moved into slot 2 leaves slot 1 empty; difficulty 1 (Challenge) needs 3 stars;
		// a hon still at level 0 is not put in a slot.
		string log = Run("click MenuMapGate.on_btn_show_map_select",
			"click PopupMapSelect.on_btn_show_change_hero", "wait 0.1",
			"click PopupMapSelect.on_btn_select_slot 1", "click PopupMapSelect.on_btn_select_hero " + Popup + "/heroList/1",
			"click Globals.firstHeroIndex", "click Globals.secondHeroIndex",
			"click PopupMapSelect.on_btn_difficulty " + Popup + "/modes/1/1",
			"click PopupMapSelect.on_btn_show_change_hon", "click PopupMapSelect.on_btn_select_hon_slot 1",
			"click PopupMapSelect.on_click_hon_list 2", "click Globals.get_hon_index 1",
			"click PopupMapSelect.on_btn_play_level", "wait 4", "click Globals.m_eDifficulty");

		Start.InOrder(log, "Globals.firstHeroIndex -> 0", "Globals.secondHeroIndex -> 1", "Globals.get_hon_index -> 0", "Globals.m_eDifficulty -> Story");
		Assert.Contains("Loaded Level 1 successed.", log);
	}
}
