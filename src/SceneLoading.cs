/*
 * Shows the loading screen between scenes. Awake fixes a 1280-wide resolution and collects the
 * localized tip strings. Start picks a random background and tip, loads tower and fighter data,
 * and asks BundleManager to load the next scene's bundles. After at least m_minDelay seconds, and
 * once the bundles report loaded, it passes LoadScene's async operation to co_start_loading, which
 * drives the gauge. co_loading_text meanwhile cycles the dotted message forever.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class SceneLoading : MonoBehaviour
{
	public string[] m_imagePaths;

	// Public member variables.
	public RawImage m_loadingImage;

	public TextMeshProUGUI m_text;

	public LoadingGauge m_loadingGauge;

	public float m_minDelay = 1.00f;

	List<string> m_ments = new List<string>();

	int m_newHeight = 720;

	void Awake()
	{
		Application.targetFrameRate = Globals.instance().APP_FPS;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Keeps the screen aspect at a width of 1280, and the orthographic size is half that
		// height so the camera spans it. For 1920x1080 this gives a height of 720 and a size of
		// 360.
		m_newHeight = 1280 * Screen.height / Screen.width;
		Screen.SetResolution(1280, m_newHeight, true);

		int newHeight = m_newHeight / 2;
		Camera.main.orthographicSize = newHeight;

		if (m_ments.Count == 0)
		{
			int max = 1;
			string ment = LocalTextLoader.instance().get_string("loading_ment_1");
			// Reads loading_ment_1, loading_ment_2 and so on, stopping at the first key whose text
			// is empty.
			while (ment != string.Empty)
			{
				m_ments.Add(ment);

				max++;
				ment = LocalTextLoader.instance().get_string("loading_ment_" + max);
			}
		}
	}

	IEnumerator Start()
	{
		m_loadingGauge.init();

		// Integer Random.Range excludes 100, so values 1 to 99 are folded onto the images by
		// modulo; m_imagePaths must not be empty.
		int index = Random.Range(1, 100) % m_imagePaths.Length;
		m_loadingImage.texture = Resources.Load<Texture>("s_loading/Images/" + m_imagePaths[index]);
		m_loadingImage.SetNativeSize();


		RectTransform rtImage = m_loadingImage.GetComponent<RectTransform>();
		// An image shorter than 80% of the screen height is scaled up to that height, keeping its
		// aspect ratio.
		if (m_newHeight*0.8f > rtImage.sizeDelta.y)
		{
			float newWidth = rtImage.sizeDelta.x * (m_newHeight * 0.8f) / rtImage.sizeDelta.y;
			rtImage.sizeDelta = new Vector2(newWidth, m_newHeight * 0.8f);
		}
		
		// The same modulo pick applies to the tips, so at least one loading_ment string must
		// exist.
		index = Random.Range(1, 100) % m_ments.Count;
		m_text.text = m_ments[index];

		TowerInfoLoader.instance().load();
		FighterInfoLoader.instance().load();

		BundleManager.instance().load_scene(LoadScene.m_nextScene);

		yield return new WaitForSeconds(m_minDelay);

		while (!BundleManager.instance().m_isLoaded)
		{
			yield return null;
		}

		StartCoroutine(co_start_loading(LoadScene.instance().done()));
		StartCoroutine(co_loading_text());
	}

	public IEnumerator co_start_loading(AsyncOperation _asyncOperation)
	{
		// Prevent the scene from activating until we say so!
		_asyncOperation.allowSceneActivation = false;

		// Unity's async load stops at 0.9 while activation is held back, so the gauge tops out
		// near 90% before the scene activates.
		while (_asyncOperation.progress < 0.9f)
		{
			// Set the loading bar fill amount to that of the scene loading progress.
			m_loadingGauge.set_amount(_asyncOperation.progress);
			yield return true;
		}

		m_loadingGauge.set_amount(_asyncOperation.progress);

		// Now that the scene has loaded we can let it go through after the timer has elapsed.
		_asyncOperation.allowSceneActivation = true;
	}

	IEnumerator co_loading_text()
	{
		while (true)
		{
			yield return new WaitForSeconds(1.00f);
			m_loadingGauge.m_ment.text = "loading.";
			yield return new WaitForSeconds(1.00f);
			m_loadingGauge.m_ment.text = "loading..";
			yield return new WaitForSeconds(1.00f);
			m_loadingGauge.m_ment.text = "loading...";
		}
	}
}
