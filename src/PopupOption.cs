/*
 * Options popup that mirrors the global music and sound flags into two toggles, gates the cloud
 * save and load buttons on the cloud service's state, and fills a help tip list from localized
 * strings. OnEnable does the syncing each time the popup opens and requests a native ad sized to
 * m_nativeExpressAdArea, which OnDisable hides again. Toggle handlers flip the flags in Globals
 * and tint the icons white for on and black for off. The m_bSkip flag keeps the handlers from
 * acting while OnEnable writes the toggles. Language and help panels open through on_show_child
 * and close through on_close_child.
 */
using OMR;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupOption : PopupBase
{
	public Transform m_root;
	public Toggle m_btnToggleSound;
	public Toggle m_btnToggleMusic;
	public Button m_btnCloudSave;
	public Button m_btnCloudLoad;
	public GameObject m_waiting;
    public GameObject m_cover;

    public GameObject m_coupon;
	public GameObject m_btnGdpr;
	
	public Text m_id;
	public Text m_version;
	public GameObject m_popupLanguage;
	public GameObject m_popupHelp;
	public DynamicScrollView m_tipList;
	public RectTransform m_nativeExpressAdArea;
	/// <summary>
	/// True only while OnEnable writes the toggles; while it is set, both toggle handlers return at
	/// once.
	/// </summary>
	bool m_bSkip = false;
    /// <summary>
    /// Language the tip list was last built for; it stays -1 until the first OnEnable, so
    /// on_btn_help can tell when the list needs rebuilding.
    /// </summary>
    int m_curLanguage = -1;

    // Use this for initialization
    void Start()
    {
        if (m_coupon)
        {
            m_coupon.SetActive(true);
        }
    }

    void OnEnable()
    {
		if (SceneLobby.instance() && m_btnGdpr)
		{
			// The GDPR button is shown only in the lobby scene, and only when the stored eu_gdpr
			// flag is nonzero.
			m_btnGdpr.SetActive(PlayerPrefs.GetInt("eu_gdpr", 0)==0 ? false : true);
		}

		// Setting Toggle.isOn raises onValueChanged when the value changes; without this guard the
		// handlers would flip the Globals flags back.
		m_bSkip = true;
		m_btnToggleMusic.isOn = Globals.instance().musicOn;
		RawImage image = m_btnToggleMusic.transform.Find("Icon_Music").GetComponent<RawImage>();
		if (m_btnToggleMusic.isOn)
			image.color = Color.white;
		else
			image.color = Color.black;
		m_btnToggleSound.isOn = Globals.instance().soundOn;
		image = m_btnToggleSound.transform.Find("Icon_Sound").GetComponent<RawImage>();
		if (m_btnToggleSound.isOn)
			image.color = Color.white;
		else
			image.color = Color.black;
		m_bSkip = false;

		// Position and size are truncated to whole pixels before the request; OnDisable hides the
		// ad again.
		GoogleAdMob.instance().RequestNativeExpressAdView((int)m_nativeExpressAdArea.rect.width, (int)m_nativeExpressAdArea.rect.height, (int)m_nativeExpressAdArea.position.x, (int)m_nativeExpressAdArea.position.y);

		if (m_btnCloudSave != null && m_btnCloudLoad != null)
		{
			check_cloud_button();
		}

		// 버젼
		m_version.text = "Version: " + CurrentBundleVersion.version;
		
		// ID
		m_id.text = "ID: " + DataManager.instance().m_secureData.name;

		m_curLanguage = Globals.instance().selectedLanguage;
		refresh_tip_list();
	}

	/// <summary>
	/// Both cloud buttons are enabled only when the service exists, is authenticated and is not
	/// busy. While an operation runs, the waiting indicator and cover are shown, and a coroutine
	/// re-runs this check once the operation ends.
	/// </summary>
	void check_cloud_button()
	{
		bool bActive = false;
		if (GpgsCloud.instance() != null)
		{
			bActive = GpgsCloud.instance().Authenticated;
		}

		if (GpgsCloud.instance() != null && GpgsCloud.instance().Working)
		{
			m_waiting.SetActive(true);
			m_cover.SetActive(true);
			StartCoroutine(co_check_cloud_working());
			bActive = false;
		}
		else
		{
			m_waiting.SetActive(false);
			m_cover.SetActive(false);
		}

		m_btnCloudSave.interactable = bActive;
		m_btnCloudLoad.interactable = bActive;
		var img = m_btnCloudSave.transform.Find("Raw_Icon").GetComponent<RawImage>();
		if (bActive)
			img.color = Color.white;
		else
			img.color = Color.black;

        img = m_btnCloudLoad.transform.Find("Raw_Icon").GetComponent<RawImage>();
		if (bActive)
			img.color = Color.white;
		else
			img.color = Color.black;
	}

	IEnumerator co_check_cloud_working()
	{
		// Polls once per frame and repeats until Working turns false.
		while(GpgsCloud.instance().Working)
		{
			yield return null;
		}
		// Once the operation has finished, the buttons are re-evaluated and the ID text is read
		// again.
		check_cloud_button();

		// ID
		m_id.text = "ID: " + DataManager.instance().m_secureData.name;
	}

    void OnDisable()
    {
		if (GoogleAdMob.instance())
		{
			GoogleAdMob.instance().HideNativeExpressAdView();
		}
	}

    public void on_btn_show_option()
    {
        this.gameObject.SetActive(true);
    }

    public void on_btn_close_option()
    {
        this.gameObject.SetActive(false);
    }

    public void on_btn_toggle_music(bool value)
    {
		if (m_bSkip)
			return;
        // The stored flag is flipped rather than set from value, so the toggle and the flag must
        // start in step, which OnEnable ensures.
        Globals.instance().musicOn = !Globals.instance().musicOn;
		RawImage image = m_btnToggleMusic.transform.Find("Icon_Music").GetComponent<RawImage>();
		if (m_btnToggleMusic.isOn)
			image.color = Color.white;
		else
			image.color = Color.black;
		// Music plays from the AudioSource on the main camera, which is started or stopped to
		// match the new flag.
		if (Globals.instance().musicOn)
            Camera.main.GetComponent<AudioSource>().Play();
        else
            Camera.main.GetComponent<AudioSource>().Stop();
    }

    public void on_btn_toggle_sound(bool value)
    {
		if (m_bSkip)
			return;
		Globals.instance().soundOn = !Globals.instance().soundOn;
		RawImage image = m_btnToggleSound.transform.Find("Icon_Sound").GetComponent<RawImage>();
		if (m_btnToggleSound.isOn)
			image.color = Color.white;
		else
			image.color = Color.black;
		if (SoundPool.instance())
            SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);
    }

    public void on_btn_show_language()
    {
        on_show_child(m_popupLanguage);
    }

    public void on_btn_hide_language()
    {
        on_close_child();
    }

    public void on_btn_set_language()
    {
        on_close_child();
    }

    public void on_btn_help()
    {
        // The tip strings are localized, so the list is rebuilt only if the language has changed
        // since the list was last built.
        if (m_curLanguage != Globals.instance().selectedLanguage)
        {
            refresh_tip_list();
            m_curLanguage = Globals.instance().selectedLanguage;
        }
        
        on_show_child(m_popupHelp);
    }

	public void on_btn_gpgs_cloud_save()
	{
		DataManager.instance().save_to_cloud();
		// Running the check right after the save locks the buttons and shows the cover if the save
		// has set Working.
		check_cloud_button();
	}

	public void on_btn_gpgs_cloud_load()
	{
		// The load runs only from the confirm delegate of the warning popup, and the buttons are
		// re-checked after it.
		PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("ui_warning_cloud_load"), this.gameObject, true, "waringLoad", delegate {
			DataManager.instance().load_from_cloud();
			check_cloud_button();
		}, null, m_root);
	}

	public void on_btn_google_achievement()
	{
		Social.ShowAchievementsUI();
	}

	public void on_btn_google_leaderboard()
	{
		Social.ShowLeaderboardUI();
	}

	public void on_btn_service_center()
	{
		if (Globals.instance().selectedLanguage == (int)eLanguage.EL_KOREAN)
			Application.OpenURL("https://support.example/hc/ko");
		else
			Application.OpenURL("https://support.example/hc/en-us");
	}

	public void on_btn_service_reward()
	{
	}

	public void on_btn_facebook()
	{
        Application.OpenURL("https://social.example/playen");
	}

    public void on_btn_coupon()
    {
    }

	public void on_btn_eu_gdpr()
	{
		PopupManager.instance().on_add_popup("popupGDPR2");
	}

	/// <summary>
	/// Reads the localized keys loading_ment_1, loading_ment_2 and so on until get_string returns
	/// an empty string. For example, if keys 1 to 3 exist, three tips are listed and m_noOfItems
	/// becomes 3.
	/// </summary>
	void refresh_tip_list(int _position = 0)
	{
        if (null == m_tipList)
        {
            return;
        }

        List<string> str_list = new List<string>();
		int index = 1;
		string str = LocalTextLoader.instance().get_string("loading_ment_" + index);
		while (str != string.Empty)
        {
			str_list.Add(str);
			index++;
			str = LocalTextLoader.instance().get_string("loading_ment_" + index);
        }

        m_tipList.m_noOfItems = str_list.Count;
        // The loop below expects initialize_list to have created at least one child under the
        // scroll content for each item; otherwise GetChild throws.
        m_tipList.initialize_list(true);
        Transform content_root = m_tipList.m_scrollContent.transform;
        for (int i=0; i<str_list.Count; ++i)
        {
            ScrollViewItem item = content_root.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == item)
            {
                continue;
            }

            // Children without a ScrollViewItem are skipped but still use up their index, so child
            // i always receives tip i.
            item.m_index = i;
            Text desc = item.transform.Find("Text").GetComponent<Text>();
            if (null != desc)
            {
                desc.text = str_list[i];
            }
        }
    }

    public void on_btn_show_ads()
    {
        SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);
        StartCoroutine(co_show_ads_test());
    }

    /**
    * 광고 데모를 위한 테스트 루틴으로 실제 사용은 적합하지 않습니다.
    * 광고를 처음 보여줄 때 지연이 발생할 수 있으므로
    * 사전에 리퀘스트해놓는 것을 추천 드립니다.
    */
    IEnumerator co_show_ads_test()
    {
        // Nothing happens unless ads are enabled and an interstitial is already loaded. In that
        // case it waits 0.4 seconds, shows the ad, and polls each frame until showInterstitial
        // clears.
        if(GoogleAdMob.instance().isShow())
        {
            if (!GoogleAdMob.instance().IsLoadedInterstitial)
            {
                yield break;
            }
            else
            {
                yield return new WaitForSeconds(0.4f);
                GoogleAdMob.instance().ShowInterstitial();
                while (GoogleAdMob.instance().showInterstitial == true)
                {
                    yield return null;
                }
            }
        }
    }

    public void on_btn_hide_ads()
    {
        SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);
        GoogleAdMob.instance().DestoryInterstitial();
    }
}
