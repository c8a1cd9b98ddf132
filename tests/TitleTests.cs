/*
 * Drives the start's title scenes. One run loads the start scene, reads a new player's gem and
 * gold counts, and steps story 1's dialogue with next until its panel is hidden. The other runs
 * the Velrovo start twice on one data folder with the country set to "de". The first run must hold
 * at the GDPR popup and then play a stage; the second must skip the popup and open the lobby.
 */
using System;
using Xunit;

public class TitleTests
{
	[Fact]
	public void StartShowsTheCountsAndStory1AdvancesWithNext()
	{
		string log = Start.Run(Start.NewDataDir(), "click SceneManager.LoadScene start", "wait 0.5",
			"click SceneStart.m_txtCurGem", "click SceneStart.m_txtCurGold",
			"click SceneStart.on_btn_story_1", "wait 4.5", "click StoryTelling.m_name", "click StoryTelling.m_ment", "click TutorialProc.getCurStep",
			"click StoryTelling.on_btn_next", "wait 1", "click StoryTelling.m_ment",
			"click StoryTelling.on_btn_next", "wait 1", "click StoryTelling.m_name", "click StoryTelling.m_ment",
			"click StoryTelling.on_btn_next", "wait 0.5", "click StoryTelling.m_main activeSelf").Replace("\r", "");
		Assert.Contains("[start] SceneStart.m_txtCurGem -> 100,100,100\n[start] SceneStart.m_txtCurGold -> 0\n", log);
		Assert.Contains("[start] StoryTelling.m_name -> Guide\n[start] StoryTelling.m_ment -> The monsters have crossed the mountains!\n"
			+ "[start] TutorialProc.getCurStep -> STORY_1\n[start] StoryTelling.m_ment -> Build towers along the road and call your heroes.\n"
			+ "[start] StoryTelling.m_name -> Galian\n[start] StoryTelling.m_ment -> Leave it to me. Not one of them will pass!\n"
			+ "[start] StoryTelling.m_main -> False", log);
	}

	[Fact]
	public void VelrovoHoldsAtTheGdprPopupOnceThenPlaysFirstAndLaterOpensTheLobby()
	{
		string dir = Start.NewDataDir();
		string[] script = { "click SceneManager.LoadScene startVelrovo", "wait 1", "click PopupGDPR1.isShow", "click SceneStartVelrovo.m_gauge activeSelf",
			"click PopupGDPR1.on_btn_accept", "wait 0.5", "click SceneStartVelrovo.m_gauge activeSelf", "click SceneStartVelrovo.on_load_next_scene", "wait 0.5" };
		// The country goes in through an environment variable set before both runs and cleared in
		// finally, so later tests in the process never see it.
		Environment.SetEnvironmentVariable("GAME_COUNTRY", "de");
		string first, second;
		// Both runs share one folder, so the second reads the acceptance and first-run state that
		// the first one saved.
		try { first = Start.Run(dir, script).Replace("\r", ""); second = Start.Run(dir, script).Replace("\r", ""); }
		finally { Environment.SetEnvironmentVariable("GAME_COUNTRY", null); }
		// The gauge stays shown while the popup waits and is hidden once the popup is accepted.
		Assert.Contains("[start] PopupGDPR1.isShow -> True\n[start] SceneStartVelrovo.m_gauge -> True\n[start] SceneStartVelrovo.m_gauge -> False\n", first);
		Assert.Contains("[scene] play", first);
		// Accepted and past the first run: no popup, and the lobby instead of stage 1.
		Assert.Contains("[start] PopupGDPR1.isShow -> False\n[start] SceneStartVelrovo.m_gauge -> False\n", second);
		Assert.Contains("[scene] lobbyVelrovo", second);
		Assert.DoesNotContain("[scene] play", second);
	}
}
