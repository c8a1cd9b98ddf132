using Xunit;

public class CameraTests
{
	[Fact]
	public void PinchZoomsThePlayMapWithinItsBounds()
	{
		// 128 px more between the fingers is 0.2 more scale; past 1.5 or under 0.8 the scale stays at the bound.
		string log = Start.Run(Start.NewDataDir(), "wait 8", "click SceneManager.LoadScene play", "wait 4",
			"pinch 640 360 200 328", "click KgGameLogic.m_sceneRoot localScale",
			"pinch 640 360 200 900", "click KgGameLogic.m_sceneRoot localScale",
			"pinch 640 360 900 100", "click KgGameLogic.m_sceneRoot localScale");
		System.IO.File.WriteAllText("/tmp/j1819/cam.log", log); Assert.Contains("[start] KgGameLogic.m_sceneRoot -> (1.2, 1.2, 1.0)\n[start] KgGameLogic.m_sceneRoot -> (1.5, 1.5, 1.0)\n"
			+ "[start] KgGameLogic.m_sceneRoot -> (0.8, 0.8, 1.0)", log.Replace("\r", ""));
	}
}
