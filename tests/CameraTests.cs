using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class CameraTests
{
	[Fact]
	public void PinchZoomsThePlayMapWithinItsBoundsAndADragMovesIt()
	{
		const string map = "click KgGameLogic.m_sceneRoot localScale", at = "click KgGameLogic.m_sceneRoot localPosition";
		string log = Start.Run(Start.ReturningPlayer(), "wait 8", "click SceneLobby.on_show_map_selected 1", "click PopupMapSelect.on_btn_play_level", "wait 6",
			"pinch 640 360 200 328", map, "pinch 640 360 200 900", map,
			"click ScenePlay.menu_callback ScenePlay/sceneRoot/CanvasLevel_1(Clone)/btnSites/btnSite5", "wait 1", at, "drag 700 300 600 350", at,
			"click ScenePlay.on_btn_close_all", "pinch 640 360 900 100", map, at);
		float[][] v = Regex.Matches(log, @"\[start\] KgGameLogic\.m_sceneRoot -> \((.*)\)")
			.Select(m => m.Groups[1].Value.Split(", ").Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray()).ToArray();
		Assert.True(v.Length == 6, log);
		// 128 px more between the fingers is 0.2 more zoom; the zoom stays within 0.8..1.5.
		Assert.Equal(new[] { 1.2f, 1.5f, 0.8f }, new[] { v[0][0], v[1][0], v[4][0] });
		// With the build popup open, the drag of (-100, +50) moves the map by its Moved steps but the first (the 6 px threshold).
		Assert.Equal(-93.3f, v[3][0] - v[2][0], 0.1f);
		Assert.Equal(46.7f, v[3][1] - v[2][1], 0.1f);
		// At 0.8 the map's limits are 0: it is held at the centre.
		Assert.Equal(0f, v[5][0] * v[5][0] + v[5][1] * v[5][1], 0.01f);
	}

	[Fact]
	public void ADragWithNoPopupOpenMovesTheMapWithinItsBounds()
	{
		const string at = "click KgGameLogic.m_sceneRoot localPosition";
		string log = Start.Run(Start.ReturningPlayer(), "wait 8", "click SceneLobby.on_show_map_selected 1", "click PopupMapSelect.on_btn_play_level", "wait 6",
			at, "drag 900 500 700 300", at, "drag 300 100 1200 700", at);
		// At zoom 1 the map (1600x1280) stands off the screen's centre by at most 160 and 280: (-200, -200) moves it left,
		// its top edge, at the screen's, holds it from going down; (+900, +600) stops where its left and bottom edges meet the screen's.
		Start.InOrder(log, "KgGameLogic.m_sceneRoot -> (160.0, -280.0, 0.0)", "KgGameLogic.m_sceneRoot -> (-40.0, -280.0, 0.0)",
			"KgGameLogic.m_sceneRoot -> (160.0, 280.0, 0.0)");
	}
}
