/*
 * Runs the splash scene. Awake sets the frame rate, a 1280-wide resolution and the DataManager
 * instance. Start signs in to Google Play Games with saved games enabled, plays the logo
 * animation, stops both particle systems and loads the lobby after about 3.75 seconds. The sign-in
 * callback seeds DataManager's random state the first time it runs.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using AnimationState = Spine.AnimationState;

public class SceneLogo : MonoBehaviour
{
	public ParticleSystem S_Par;
	public ParticleSystem L_Par;

	public SkeletonGraphic m_spineCI;

	// Public member variables.
	public SpriteRenderer m_srFader;

	void Awake()
	{
		Application.targetFrameRate = Globals.instance().APP_FPS;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		int newHeight = 1280 * Screen.height / Screen.width;
		Screen.SetResolution(1280, newHeight, true);

		DataManager.instance();
	}

	IEnumerator Start()
	{
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.Activate();
		// Sign-in finishes asynchronously in OnAuthenticateHandler, separate from the timed lobby
		// load below.
		Social.localUser.Authenticate(OnAuthenticateHandler);

		StartCoroutine(co_ci_play());
		if (S_Par.isPlaying)
		{
			S_Par.Stop();
		}
		yield return new WaitForSeconds(0.50f);
		if (L_Par.isPlaying)
		{
			L_Par.Stop();
		}
		// Together with the earlier 0.5 s wait, the logo shows for 3.75 s before the lobby loads.
		yield return new WaitForSeconds(3.25f);
		cb_load_next_scene();
	}

	IEnumerator co_ci_play()
	{
		m_spineCI.AnimationState.SetAnimation(0, "idle2_2", false);
		yield return null;
	}

	void cb_load_next_scene()
	{
		LoadScene.instance().on_lobby_scene();
	}

	void OnAuthenticateHandler(bool result, string errorMessage)
	{

		if (result)
		{
			Debug.Log("pgs logined~");
		}
		else
		{
			Debug.Log("pgs login failed! : " + errorMessage);
		}

		// Whether sign-in succeeds or fails, new seeds are drawn only while randomS and randomK
		// are both zero; the generator is then initialized with them and secureKey is drawn from
		// it.
		if (DataManager.instance().m_secureData.randomS == 0 && DataManager.instance().m_secureData.randomK == 0)
		{
			DataManager.instance().m_secureData.randomS = Random.Range(1001, 65535);
			DataManager.instance().m_secureData.randomM = (uint)Random.Range(1001, 32767);
			DataManager.instance().m_secureData.randomK = (uint)Random.Range(1001, 65535);
			DataManager.instance().m_rand.init(DataManager.instance().m_secureData.randomS, DataManager.instance().m_secureData.randomM, DataManager.instance().m_secureData.randomK, 1000000);
			DataManager.instance().m_secureData.secureKey = DataManager.instance().m_rand.rand();
		}
	}
}
