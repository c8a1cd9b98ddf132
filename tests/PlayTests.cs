using System.Linq;
using Xunit;

/// Job 6: KgGameLogic plays a stage on its level map: waves of monsters walk their paths, leaks cost lives,
/// an early call pays gold, speed and pause work, and the stage ends in a win or a loss by the game's rules.
public class PlayTests
{
	/// From the lobby: stage 1's gate, its popup, start; then the first wave is called.
	static readonly string[] ToStageOne = { "wait 8", "click MenuMission.on_go_chapter 1", "click MenuMapGate.on_btn_show_map_select",
		"click PopupMapSelect.on_btn_play_level", "wait 5", "click ScenePlay.on_btn_start_wave true" };

	static string Run(string dataDir, params string[] steps) => Start.Run(dataDir, ToStageOne.Concat(steps).ToArray()).Replace("\r", "");

	[Fact]
	public void LosingAllLivesLosesAndLeavesTheStageUncleared()
	{
		// No towers: the monsters that get past the heroes take the 20 lives.
		string dir = Start.NewDataDir();
		string log = Run(dir, "wait 30", "click KgGameLogic.m_curGameLife", "click MonProc.s_listMonster Count", "wait 200",
			"click KgGameLogic.m_curGameLife", "click KgGameLogic.s_isGameOver", "click PopupManager.curPopup", "click ScenePlay.m_stageLife",
			// the back key leaves the result up
			"key Escape", "click PopupManager.curPopup");
		Assert.Contains("[start] KgGameLogic.m_curGameLife -> 20\n[start] MonProc.s_listMonster -> 4\n", log);
		Assert.Contains("[start] KgGameLogic.m_curGameLife -> 0\n[start] KgGameLogic.s_isGameOver -> True\n[start] PopupManager.curPopup -> popupLose (GameObject)\n"
			+ "[start] ScenePlay.m_stageLife -> 0\n[start] PopupManager.curPopup -> popupLose (GameObject)", log);

		log = Start.Run(dir, "wait 8", "click Globals.get_clear_state_star 1").Replace("\r", "");
		Assert.EndsWith("[start] Globals.get_clear_state_star -> 0", log.TrimEnd());
	}

	[Fact]
	public void EarlyCallPaysGoldAndSpeedPauseResumeAndRestartWork()
	{
		string log = Run(Start.NewDataDir(),
			// wave 1's last monster is out at 5.5 s; 2 s later the next wave's 20 s countdown starts
			"wait 12", "click KgGameLogic.get_game_gold", "click KgGameLogic.m_idxCurWave", "click ScenePlay.on_btn_start_wave true", "wait 1.5",
			"click KgGameLogic.get_game_gold", "click ScenePlay.m_waveCount",
			"click ScenePlay.on_btn_play_speed", "click ScenePlay.m_game_speed", "click KgGameLogic.get_game_speed",
			"click ScenePlay.on_btn_play_speed", "click KgGameLogic.get_game_speed",
			// paused, nothing moves on: no wave, no leak
			"click ScenePlay.on_btn_game_pause", "click PopupManager.curPopup", "click KgGameLogic.is_game_paused",
			"wait 120", "click KgGameLogic.m_idxCurWave", "click KgGameLogic.m_curGameLife",
			"key Escape", "click KgGameLogic.is_game_paused", "wait 20", "click KgGameLogic.m_idxCurWave",
			"click ScenePlay.on_btn_game_pause", "click PopupPause.on_btn_restart", "wait 4",
			"click KgGameLogic.m_idxCurWave", "click KgGameLogic.get_game_gold", "click MonProc.s_listMonster Count");

		// the call came 4.5 s into the 20 s countdown: (int)(0.775 * 3 gold/s * 20 s) = 46
		Assert.Contains("[start] KgGameLogic.get_game_gold -> 260\n[start] KgGameLogic.m_idxCurWave -> 1\n", log);
		Assert.Contains("[start] KgGameLogic.get_game_gold -> 306\n[start] ScenePlay.m_waveCount -> 2/5\n", log);
		Assert.Contains("[start] ScenePlay.m_game_speed -> X2\n[start] KgGameLogic.get_game_speed -> 1.5\n[start] KgGameLogic.get_game_speed -> 1\n", log);
		Assert.Contains("[start] PopupManager.curPopup -> popupPause (GameObject)\n[start] KgGameLogic.is_game_paused -> True\n"
			+ "[start] KgGameLogic.m_idxCurWave -> 1\n[start] KgGameLogic.m_curGameLife -> 20\n[start] KgGameLogic.is_game_paused -> False\n"
			+ "[start] KgGameLogic.m_idxCurWave -> 2\n", log);
		// the restart builds the stage anew
		int restart = log.LastIndexOf("[scene] play");
		Assert.True(log.IndexOf("Loaded Level 1 successed.", restart) > 0, log);
		Assert.EndsWith("[start] KgGameLogic.m_idxCurWave -> 0\n[start] KgGameLogic.get_game_gold -> 260\n[start] MonProc.s_listMonster -> 0", log.TrimEnd());
	}
}
