using System.Linq;
using Xunit;

/// KgGameLogic plays a stage on its level map: waves of monsters walk their paths, leaks cost lives,
/// an early call pays gold, speed and pause work, and the stage ends in a win or a loss by the game's rules.
public class PlayTests
{
	/// From the lobby: stage 1's gate, its popup, start; then the first wave is called.
	static readonly string[] ToStageOne = { "wait 8", "click MenuMapGate.on_btn_show_map_select",
		"click PopupMapSelect.on_btn_play_level", "wait 5", "click ScenePlay.on_btn_start_wave true" };

	static string Run(string dataDir, params string[] steps) => Start.Run(dataDir, ToStageOne.Concat(steps).ToArray()).Replace("\r", "");

	static string[] Build(string tower, int site) => new[] { "click ScenePlay.menu_callback ScenePlay/sceneRoot/CanvasLevel_1(Clone)/btnSites/btnSite" + site,
		"wait 0.5", "click PopupTowerBuild.on_btn_" + tower, "click PopupTowerBuild.on_btn_" + tower, "wait 0.5" };

	[Fact]
	public void StageOneIsWonAndSavedThenStageTwoOpensAndIsLost()
	{
		// Stage 1 with an archer, a magic tower and an archer beside the road, at speed x2 (1.5).
		string dir = Start.ReturningPlayer();
		string log = Start.Run(dir, ToStageOne.Take(4).Concat(Build("archor", 3)).Concat(Build("magic", 4)).Concat(Build("archor", 5)).Concat(new[] {
			"click Agent.s_listTower Count", "click ScenePlay.on_btn_start_wave true", "click ScenePlay.on_btn_play_speed", "wait 180",
			"click PopupManager.curPopup", "click KgGameLogic.m_curGameLife", "click KgGameLogic.m_cntClearStar", "click KgGameLogic.m_firstRewards Count",
			"click Globals.get_clear_state_star 1", "click Globals.curGold",
			"wait 4", "click PopupWin.on_btn_quit_game", "wait 5", "click Globals.m_level" }).ToArray()).Replace("\r", "");

		Start.InOrder(log, "Agent.s_listTower -> 3", "PopupManager.curPopup -> popupWin (GameObject)");
		// stars from the lives left (star3 = 18, star2 = 10 in the stage data); the first clear pays 150 gold
		int life = Start.Values(log, "KgGameLogic.m_curGameLife").Last(), stars = Start.Values(log, "KgGameLogic.m_cntClearStar").Last();
		Assert.True(life > 0 && stars == (life >= 18 ? 3 : life >= 10 ? 2 : 1), log);
		Start.InOrder(log, "KgGameLogic.m_firstRewards -> 3", "Globals.get_clear_state_star -> " + stars, "Globals.curGold -> 150",
			// back in the lobby the next stage is the one picked
			"Globals.m_level -> 2");

		// A restart keeps the cleared stage; the lobby's last map is stage 2, which its undefended road loses.
		log = Start.Run(dir, "wait 8", "click Globals.get_clear_state_star 1", "click SceneLobby.on_show_map_select_last", "click PopupMapSelect.m_txtStageLevel",
			"click PopupMapSelect.on_btn_play_level", "wait 5", "click ScenePlay.on_btn_start_wave true", "wait 250",
			"click KgGameLogic.m_curGameLife", "click KgGameLogic.s_isGameOver", "click PopupManager.curPopup",
			"key Escape", "click PopupManager.curPopup", "click Globals.get_clear_state_star 2").Replace("\r", "");
		Start.InOrder(log, "Globals.get_clear_state_star -> " + stars, "PopupMapSelect.m_txtStageLevel -> Stage 2");
		Assert.Contains("Loaded Level 2 successed.", log);
		// the back key leaves the result up; nothing is saved for a lost stage
		Start.InOrder(log, "KgGameLogic.m_curGameLife -> 0", "KgGameLogic.s_isGameOver -> True", "PopupManager.curPopup -> popupLose (GameObject)",
			"PopupManager.curPopup -> popupLose (GameObject)", "Globals.get_clear_state_star -> 0");
	}

	[Fact]
	public void EarlyCallPaysGoldAndSpeedPauseResumeAndRestartWork()
	{
		string log = Run(Start.ReturningPlayer(),
			// wave 1's last monster is out at 5.5 s; 2 s later the next wave's 20 s countdown starts
			"wait 12", "click KgGameLogic.get_game_gold", "click KgGameLogic.m_idxCurWave", "click ScenePlay.on_btn_start_wave true", "wait 1.5",
			"click KgGameLogic.get_game_gold", "click ScenePlay.m_waveCount",
			"click ScenePlay.on_btn_play_speed", "click ScenePlay.m_game_speed", "click KgGameLogic.get_game_speed",
			"click ScenePlay.on_btn_play_speed", "click KgGameLogic.get_game_speed",
			// paused, nothing moves on, not even after a speed change: no wave, no new monster, no leak
			"click ScenePlay.on_btn_game_pause", "click PopupManager.curPopup", "click KgGameLogic.is_game_paused",
			"click ScenePlay.on_btn_play_speed", "click ScenePlay.on_btn_play_speed", "click MonProc.s_listMonster Count",
			"wait 120", "click KgGameLogic.m_idxCurWave", "click KgGameLogic.m_curGameLife", "click MonProc.s_listMonster Count",
			"key Escape", "click KgGameLogic.is_game_paused", "wait 20", "click KgGameLogic.m_idxCurWave",
			"click ScenePlay.on_btn_game_pause", "click PopupPause.on_btn_restart", "wait 4",
			"click KgGameLogic.m_idxCurWave", "click KgGameLogic.get_game_gold", "click MonProc.s_listMonster Count");

		// the call came 4.5 s into the 20 s countdown: (int)(0.775 * 3 gold/s * 20 s) = 46
		Start.InOrder(log, "KgGameLogic.get_game_gold -> 260", "KgGameLogic.m_idxCurWave -> 1", "KgGameLogic.get_game_gold -> 306", "ScenePlay.m_waveCount -> 2/5",
			"ScenePlay.m_game_speed -> X2", "KgGameLogic.get_game_speed -> 1.5", "KgGameLogic.get_game_speed -> 1",
			"PopupManager.curPopup -> popupPause (GameObject)", "KgGameLogic.is_game_paused -> True", "KgGameLogic.m_idxCurWave -> 1", "KgGameLogic.m_curGameLife -> 20",
			"KgGameLogic.is_game_paused -> False", "KgGameLogic.m_idxCurWave -> 2");
		int[] monsters = Start.Values(log, "MonProc.s_listMonster");
		Assert.True(monsters[0] == monsters[1], log);
		// the restart builds the stage anew
		int restart = log.LastIndexOf("[scene] play");
		Assert.True(log.IndexOf("Loaded Level 1 successed.", restart) > 0, log);
		Start.InOrder(log.Substring(restart), "KgGameLogic.m_idxCurWave -> 0", "KgGameLogic.get_game_gold -> 260", "MonProc.s_listMonster -> 0");
	}

	[Fact]
	public void InfinityModePlaysItsWavesOnItsOwnMapToTheEnd()
	{
		string log = Start.Run(Start.NewDataDir(), "wait 8", "click SceneLobby.on_btn_infinity_mode", "wait 5", "click KgGameLogic.m_mapCanvas",
			"click ScenePlay.on_btn_start_wave true", "wait 300", "click KgGameLogic.m_idxCurWave", "click KgGameLogic.s_isGameOver", "click PopupManager.curPopup").Replace("\r", "");
		Start.InOrder(log, "KgGameLogic.m_mapCanvas -> CanvasLevel_infinity(Clone) (GameObject)");
		Assert.True(Start.Values(log, "KgGameLogic.m_idxCurWave").Last() > 1, log);
		Assert.Matches(@"\[start\] KgGameLogic.s_isGameOver -> True\n\[start\] PopupManager.curPopup -> popup(Win|Lose) ", log);
	}
}
