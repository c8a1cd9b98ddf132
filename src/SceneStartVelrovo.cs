/*
 * Runs the start screen. Awake fixes the render width at 1280, keeps the screen's aspect ratio and
 * sizes the orthographic camera to match. The Start coroutine then shows a spinning gauge, runs
 * the terms popup on a first run, caches the country code and waits for PopupGDPR1's check before
 * it shows a pulsing touch prompt. The touch handler loads tower and fighter data and opens stage
 * 1 of the play scene after a first run, or the lobby otherwise. _CloudLoadData pairs a saved name
 * with a callback that takes bytes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;
using CodeStage.AntiCheat.Storage;



public struct _CloudLoadData
{
    public string savedName;
    public UnityEngine.Events.UnityAction<byte[]> callback;

    public _CloudLoadData(string _name, UnityEngine.Events.UnityAction<byte[]> _callback)
    {
        savedName = _name;
        callback = _callback;
    }
}

public class SceneStartVelrovo : MonoBehaviour
{
	public RawImage m_loadingImage;
	public GameObject m_gauge;
	public Transform m_bar;
	public Text m_txtVersion;

	public Button m_touch;
    public Text m_txtTouch;

	public PopupAcceptTerms m_popupAcceptTerms;
    public GameObject m_popupCrossPromotion;
    public RawImage m_rawCrossPromotion;
    public PopupMoreGame m_popupMoreGame;

	private bool m_play;
	private int m_newHeight = 720;
    private bool m_wait = true;
    private string m_crossPromotionID = string.Empty;

    void Awake()
    {
        Application.targetFrameRate = Globals.instance().APP_FPS;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Integer math keeps the aspect ratio at a width of 1280; for example, a 1080x1920 screen
		// gives 1280*1920/1080 = 2275.
		m_newHeight = 1280 * Screen.height / Screen.width;
		Screen.SetResolution(1280, m_newHeight, true);
		// An orthographic size of half the height makes the camera show m_newHeight world units
		// vertically.
		int orthographicSize = m_newHeight / 2;
		Camera.main.orthographicSize = orthographicSize;
        
		DataManager.instance();
    }

	IEnumerator Start()
	{
		RectTransform rtImage = m_loadingImage.GetComponent<RectTransform>();

		// Scales the loading image up, keeping its aspect ratio, until it fills 80% of the new
		// height; at height 2275 the target is 1820, so an 800x600 image becomes about 2427x1820.
		if (m_newHeight * 0.8f > rtImage.sizeDelta.y) {
			float width = rtImage.sizeDelta.x * (m_newHeight * 0.8f) / rtImage.sizeDelta.y;
			rtImage.sizeDelta = new UnityEngine.Vector2 (width, m_newHeight * 0.8f);
		}
				
		m_gauge.gameObject.SetActive(true);
		// Spins endlessly, one full turn per second.
		m_bar.DORotate(new Vector3(0, 0, 360), 1f , RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Incremental);
		m_txtVersion.text = "Ver " + CurrentBundleVersion.version;

		yield return null;

		if (Globals.instance().firstRun == true) 
        {
            if (Application.systemLanguage == SystemLanguage.Korean)
            {
			    PopupManager.instance().on_add_popup("popupAcceptTerms");
                while(m_popupAcceptTerms.accepted == false)
                {
                    yield return null;
                }

                PopupManager.instance().on_close_one_popup(false);
            }

            // m_play is set only in this first-run branch, after any terms popup is accepted, and
            // on_load_next_scene reads it to pick play over the lobby.
            m_play = true; // especially, Don't change this code position

            Globals.instance().firstRun = false;
		}

        // The lookup result is cached in lowercase, and an empty result is stored as "empty" so
        // this branch does not run again on later launches.
        if (PlayerPrefs.GetString("country") == string.Empty)
        {
            string cc = Helper.get_country_code();
            if (cc == string.Empty)
            {
                cc = "empty";
            }
            
            PlayerPrefs.SetString("country", cc.ToLower());
        }

        PopupGDPR1.instance().on_check_eu_gdpr();
        // Holds the rest of Start until that popup reports it is no longer shown.
        while(PopupGDPR1.instance().isShow == true)
        {
            yield return null;
        }

        m_gauge.gameObject.SetActive(false);
        m_touch.gameObject.SetActive(true);
        // The touch prompt fades between full and half alpha without end.
        m_txtTouch.DOFade(0.5f, 0.5f).SetLoops(-1, LoopType.Yoyo);
	}

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The back key only closes the cross-promotion popup, and only when it is open.
            if (m_popupCrossPromotion.activeSelf == true)
            {
                m_popupCrossPromotion.SetActive(false);
            }
        }
    }

    /**
     * Handles the authentication callback.
     * This is called when Authentication is completed (successful or failed)
     */
    private void OnAuthenticateHandler(bool result, string errorMessage)
    {
        if (result)
        {
            Debug.Log("pgs logined~");

            if (DataManager.instance().m_secureData.name != Social.localUser.userName)
            {
            }
        }
        else
        {
            Debug.Log("pgs login failed! : " + errorMessage);
        }

        // Cleared after both success and failure.
        m_wait = false;
    }
	
	public void on_load_next_scene()
	{
		m_touch.gameObject.SetActive(false);

        // Both loaders run before either scene starts loading.
        TowerInfoLoader.instance().load();
        FighterInfoLoader.instance().load();

        if (m_play)
        {
            Globals.instance().m_level = 1;
            // The level is reset to 1, and its stage is requested, before the play scene loads.
            BundleManager.instance().load_stage("stage/stage" + Globals.instance().m_level);
            SceneManager.LoadSceneAsync("play");
        }
        else
        {
            SceneManager.LoadSceneAsync("lobbyVelrovo");
        }
	}

    public void on_btn_close_cross_promotion()
    {
        m_popupCrossPromotion.SetActive(false);
    }

    public void on_btn_go_cross_promotion()
    {
        Application.OpenURL(string.Concat("market://details?id=", m_crossPromotionID));
        m_popupCrossPromotion.SetActive(false);
    }
}
