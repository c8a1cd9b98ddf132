/*
 * Sets up the title screen. Awake picks each canvas scaler's match mode from the screen aspect and
 * sets a 1280-wide resolution. Start scales the drag threshold by screen density, gives the
 * currency labels to Globals and fills them. The buttons go to the lobby through LoadScene or
 * start the first story sequence, and on_popup_closed_ok quits the app when the closing popup is
 * the quit prompt. _TouchEvent bundles a finger id, a position and a touch phase.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public struct _TouchEvent
{
	public int fingerId;
	public Vector3 pos;
	public TouchPhase touchPhase;

	public _TouchEvent(int _fingerId, Vector3 _pos, TouchPhase type)
	{
		fingerId = _fingerId;
		pos = _pos;
		touchPhase = type;
	}
}

public class SceneStart : MonoBehaviour
{
	// Public member variables.
	public TextMeshProUGUI m_txtCurGem;
	public TextMeshProUGUI m_txtCurGold;
	public TextMeshProUGUI m_txtCurStar;

	public Button m_startMain;

	void Awake()
	{
		Application.targetFrameRate = Globals.instance().APP_FPS;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		// Screens wider than 16:9 give a height under 720 and use Expand; for example, 2340x1080
		// gives 590. Other screens match width or height.
		int newHeight = (int)(1280f * Screen.height / Screen.width);
		if (newHeight < 720)
		{
			GameObject.Find("Canvas").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
			GameObject.Find("CanvasPopup").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
			GameObject.Find("CanvasTutorial").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
		}
		else
		{
			GameObject.Find("Canvas").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
			GameObject.Find("CanvasPopup").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
			GameObject.Find("CanvasTutorial").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
		}
		Screen.SetResolution(1280, newHeight, true);
	}

	// Use this for initialization
	void Start()
	{
		int threshold = EventSystem.current.pixelDragThreshold;
		// At 160 dpi the threshold is unchanged, and at 480 dpi a threshold of 10 becomes 30; it
		// never drops below the original.
		EventSystem.current.pixelDragThreshold = Mathf.Max(threshold, (int)(threshold * Screen.dpi / 160f));
		 
		// Globals keeps references to these labels as well as the current values.
		Globals.instance().m_txtCurGem = m_txtCurGem;
		Globals.instance().m_txtCurGold = m_txtCurGold;
		Globals.instance().m_txtCurStar = m_txtCurStar;

		// The n0 format adds group separators and drops decimals, so 12345 shows as 12,345 in an
		// English culture.
		m_txtCurGem.text = Globals.instance().curGems.ToString("n0");
		m_txtCurGold.text = Globals.instance().curGold.ToString("n0");
		m_txtCurStar.text = Globals.instance().curStar.ToString("n0");
	}


	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
		}
	}


	void on_popup_closed_ok()
	{
		if (PopupOkCancel.instance().getName() == "popupAskQuit")
		{
			Application.Quit();
		}
	}

	public void on_btn_lobby()
	{
		LoadScene.instance().set_next_scene("lobby", 1.25f, "loading");
	}

	public void on_btn_story_1()
	{
		StartCoroutine(co_story_1());
	}

	IEnumerator co_story_1()
	{
		// After 3.5 s, hides the title and the castle audio if they are found, starts story 1 with
		// the lobby music and moves the tutorial to STORY_1.
		yield return new WaitForSeconds(3.50f);

		GameObject title = GameObject.Find("Canvas/Main_01/Kings_Title");
		if (title)
		{
			title.SetActive(false);
		}
		GameObject sound = GameObject.Find("Canvas/Main_02/Audio_Castle");
		if (sound)
		{
			sound.SetActive(false);
		}
		StoryTelling.instance().init(1, "BGM/bgm_lobby_1");

		TutorialProc.instance().next(TutorialProc.STEP.STORY_1);
	}
}
