/*
 * Runs the lobby screen. Awake registers the static instance, chooses a canvas scaling mode from
 * the aspect ratio and renders at a height of 720. Start passes the currency labels to Globals,
 * restores purchases and then, after short waits, refreshes the UI and checks the rating prompt.
 * update_ui sets up two EventPeriodTime timers, which a once-per-second coroutine polls to grant
 * shop rewards, and grants the first7 and daily bonuses by comparing yyyyMMdd integers. Update
 * handles the back key and keeps interstitial ad requests scheduled, and the remaining public
 * methods are button handlers for Play Games, popups, the trophy chest and an ad-gated free chest.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;
using Spine.Unity;

using CodeStage.AntiCheat.ObscuredTypes;

public class SceneLobby : MonoBehaviour
{
    public TextMeshProUGUI m_txtCurGem;
    public TextMeshProUGUI m_txtCurGold;
    public TextMeshProUGUI m_txtCurStar;

    public Text m_txtCurTrophy;
    public Button m_btnTrophy;
    public SkeletonGraphic m_spineTrophy;

    public RectTransform m_canvasMap;

    public MenuMission m_menuMission;
    public PopupManager m_popupManager;
    public PopupMapSelect m_popupMapSelect;
    public PopupStarRating m_popupStarRating;
    public PopupQuit m_popupQuit;

    public Canvas[] m_canvasAreaRoots;

    public Transform m_menuOption;
    public Transform m_menuUpgrade;
    public Transform m_menuHeroRoom;
    public Transform m_menuBook;
    public Transform m_menuQuest;
    public Transform m_menuShop;

    public Transform m_menuFreeChest;
    public Button m_btnFreeChest;
    public TextMeshProUGUI m_txtFreeChestTime;
    public TextMeshProUGUI m_txtFreeChestTime2;

    [HideInInspector]
    public EventPeriodTime m_freeChestTime;
    [HideInInspector]
    public EventPeriodTime m_freeBombTime;

    [HideInInspector]
    public ObscuredInt m_silverChestCount;
    /// <summary>
    /// 0 when the Expand scaling mode was chosen in Awake, and 1 for MatchWidthOrHeight.
    /// </summary>
    [HideInInspector]
    public int m_screenMode = 0;

    /// <summary>
    /// Screen height scaled to a width of 1280, using integer division. For example, 2340x1080
    /// gives 1382400/2340 = 590.
    /// </summary>
    [HideInInspector]
    public int m_screenNH = 720;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so instance() returns null outside that lifetime.
    /// </summary>
    static SceneLobby s_instance = null;

    /// <summary>
    /// Set while a cb_check_ads call is pending so that Update, which runs every frame, schedules
    /// only one call at a time. cb_check_ads clears it.
    /// </summary>
    bool m_isAdsLoading = false;
    bool m_skipRequestRewardVideo = true;

    public static SceneLobby instance() { return s_instance; }

    void Awake()
    {
        s_instance = this;
        
        Application.targetFrameRate = Globals.instance().APP_FPS;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        int nH = (1280 * Screen.height) / Screen.width;
        m_screenNH = nH;

        // A value below 720 means the screen is wider than the 1280x720 reference. In that case
        // all three canvases use Expand, and taller screens match width or height instead.
        if (nH < 720)
        {
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            GameObject.Find("CanvasPopup").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            GameObject.Find("CanvasTutorial").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;

            m_screenMode = 0;
        }
        else
        {
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            GameObject.Find("CanvasPopup").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            GameObject.Find("CanvasTutorial").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;

            m_screenMode = 1;
        }

        // Width that keeps the aspect ratio at a height of 720. For example, 2340x1080 gives
        // 720*2340/1080 = 1560, so the game renders at 1560x720 and the map canvas is sized to
        // match.
        int nW = (720 * Screen.width) / Screen.height;

        Screen.SetResolution(nW, 720, true);
        m_canvasMap.sizeDelta = new Vector2(nW, 720);

        // Touching the DataManager singleton here makes its first access happen in Awake, before
        // this object's Start.
        DataManager.instance();
    }

    IEnumerator Start()
    {
        GoogleAdMob.instance();
        
        int defaultValue = EventSystem.current.pixelDragThreshold;
        // Scales the drag threshold by dpi relative to 160. For example, a default of 10 at 480
        // dpi becomes 30. Max keeps the default when Screen.dpi is low or reports 0.
        EventSystem.current.pixelDragThreshold = Mathf.Max(defaultValue, (int)(defaultValue * Screen.dpi / 160.0f));
        
        // Globals keeps these label references so code with access to Globals can write new
        // amounts to them.
        Globals.instance().m_txtCurGem = m_txtCurGem;
        Globals.instance().m_txtCurGold = m_txtCurGold;
        Globals.instance().m_txtCurStar = m_txtCurStar;

        Globals.instance().m_txtCurTrophy = m_txtCurTrophy;

        // The "n0" format adds group separators and no decimals, so 12345 shows as "12,345" under
        // an English culture.
        m_txtCurGem.text = Globals.instance().curGems.ToString("n0");
        m_txtCurGold.text = Globals.instance().curGold.ToString("n0");
        m_txtCurStar.text = Globals.instance().curStar.ToString("n0");
        
        Transform TLeftBottom = GameObject.Find("Canvas/LeftBottom").transform;
        TLeftBottom.localPosition += new Vector3(-38, 0);

        // Waits one frame before the IAP setup and purchase restore.
        yield return null;
        
        IapManager.instance();
        ItemInfoLoader.instance().set_iap_info();
        IapManager.instance().RestorePurchases();

        // The Android menu image is always shown and the iOS one hidden.
        TLeftBottom.Find("Image_MenuAndroid").gameObject.SetActive(true);
        TLeftBottom.Find("Image_MenuIOS").gameObject.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        update_ui();

        yield return new WaitForSeconds(0.5f);

        m_popupStarRating.check_rating();
    }

    /// <summary>
    /// With _reset, the mission menu is reinitialised and jumps to chapter level/5+1 using integer
    /// division, so level 12 opens chapter 3.
    /// </summary>
    public void update_ui(bool _reset = false)
    {
        if (_reset)
        {
            m_menuMission.init_mission();
            m_menuMission.on_go_chapter((int)Globals.instance().m_level / 5 + 1);
        }

        refresh_world_map();

        update_trophy();

        if (m_freeChestTime == null)
        {
            m_freeChestTime = BundleManager.instance().instantiate_resource<EventPeriodTime>("common", "eventTime", "/Prefabs/");
        }

        // The free chest timer runs for 2 hours (7200 seconds) under the key "FreeBox" and writes
        // to a label. The bomb timer below runs for 1 hour under "FreeBomb" and has no label. init
        // runs on every update_ui call, whether the timer is new or reused.
        m_freeChestTime.init((ObscuredFloat)(2.0f * 3600.0f), "FreeBox", m_txtFreeChestTime, LocalTextLoader.instance().get_string("ui_ready_free"));
        m_freeChestTime.set_text2(m_txtFreeChestTime2);

        if (m_freeBombTime == null)
        {
            m_freeBombTime = BundleManager.instance().instantiate_resource<EventPeriodTime>("common", "eventTime", "/Prefabs/");
        }

        m_freeBombTime.init((ObscuredFloat)(1.0f * 3600.0f), "FreeBomb", null, string.Empty);

        // Each update_ui call starts another polling loop, and this method does not stop earlier
        // ones.
        StartCoroutine(co_check_chest());

        DateTime tNow = DateTime.Now;

        // Dates are stored as yyyyMMdd integers. Because year, month and day run from most to
        // least significant, integer comparison orders calendar days correctly.
        ObscuredInt nToday = int.Parse(tNow.ToString("yyyyMMdd"));
        ObscuredInt nFirst7Time = DataManager.instance().m_baseData.first7Time;

        // The bonus is granted when the stored day is earlier than today, which includes a stored
        // value of 0.
        if (nFirst7Time < nToday)
        {
            Globals.instance().on_add_first7();
        }

        ObscuredInt nDaily = DataManager.instance().m_baseData.daily;
        ObscuredInt nDailyTime = DataManager.instance().m_baseData.dailyTime;
        DateTime tDaily;

        // With no stored date, the target day is today plus daily days, so it matches only when
        // daily is 0. Otherwise the stored yyyyMMdd is split into year, month and the remaining
        // day digits, and the reward day is 1+daily days later. For example, daily 2 means three
        // days after the stored date.
        if (nDailyTime == 0)
        {
            tDaily = tNow.AddDays(nDaily);
        }
        else
        {
            string tmp = nDailyTime.ToString();

            tDaily = new DateTime(int.Parse(tmp.Substring(0, 4)), int.Parse(tmp.Substring(4, 2)), int.Parse(tmp.Substring(6)));
            tDaily = tDaily.AddDays(1 + nDaily);
        }

        ObscuredInt nDailyDate = int.Parse(tDaily.ToString("yyyyMMdd"));

        if (nDailyDate == nToday)
        {
            Globals.instance().on_add_daily();
        }
    }

    /// <summary>
    /// Checks both timers once per second. When a timer is done, the matching shop reward is added
    /// and set_done is called, so each finish is granted once. The loop ends only when the
    /// coroutine is stopped, for example when this object is destroyed.
    /// </summary>
    IEnumerator co_check_chest()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);

            if (m_freeChestTime.is_done())
            {
                Globals.instance().on_add_shop_chest();
                m_freeChestTime.set_done();
            }

            if (m_freeBombTime.is_done())
            {
                Globals.instance().on_add_shop_ingame();
                m_freeBombTime.set_done();
            }
        }
    }

    void Update()
    {
        // The back key acts on the first case that matches: it closes a showing interstitial,
        // closes the quit popup, closes the top popup, or otherwise opens the quit popup.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (GoogleAdMob.instance().showInterstitial)
            {
                GoogleAdMob.instance().DestoryInterstitial();
            }
            else if (m_popupQuit.isActiveAndEnabled)
            {
                m_popupQuit.on_close_popup();
            }
            else if (m_popupManager.is_show_popup())
            {
                m_popupManager.on_close_one_popup(false);
            }
            else
            {
                m_popupQuit.on_show_popup();
            }
        }

        if (m_btnFreeChest && m_freeChestTime)
        {
        }

        // Once no interstitial request exists, a single cb_check_ads call is scheduled, with a
        // short 3 second delay when there is no error.
        if (!m_isAdsLoading && !GoogleAdMob.instance().HasRequestInterstitial)
        {
            m_isAdsLoading = true;

            if (GoogleAdMob.instance().HasError)
            {
                // 광고 로드 에러는 30초 뒤에 다시 시도 해본다.
                Invoke("cb_check_ads", 30);
            }
            else
            {
                Invoke("cb_check_ads", 3);
            }            
        }
    }

    void cb_request_reward_vedio()
    {
    }

    /// <summary>
    /// Clears the pending flag so Update can schedule again, and requests an interstitial only if
    /// none has been requested and none is showing.
    /// </summary>
    void cb_check_ads()
    {
        m_isAdsLoading = false;

        if (!GoogleAdMob.instance().HasRequestInterstitial
            && !GoogleAdMob.instance().showInterstitial)
        {
            GoogleAdMob.instance().RequestInterstitial();
        }
    }

    void OnDestroy()
    {
        s_instance = null;
    }

    /// <summary>
    /// Closes the top popup, points the map selector at the last played map, and then pushes it
    /// onto the popup stack.
    /// </summary>
    public void on_show_map_select_last()
    {
        PopupManager.instance().on_close_one_popup(false);

        m_popupMapSelect.on_btn_show(Globals.instance().get_last_map_id());
        PopupManager.instance().on_add_popup(m_popupMapSelect.gameObject);
    }
    
    public void on_show_map_selected(int _mapId)
    {
        PopupManager.instance().on_close_one_popup(false);

        m_popupMapSelect.on_btn_show(_mapId);
        PopupManager.instance().on_add_popup(m_popupMapSelect.gameObject);
    }

    /// <summary>
    /// Quits only when the confirmed popup is named "popupAskQuit".
    /// </summary>
    void on_popup_closed_ok()
    {
        if (PopupOkCancel.instance().getName() == "popupAskQuit")
        {
            Application.Quit();
        }
    }

    void OnAuthenticateHandler(bool result, string errorMessage)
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
    }

    /// <summary>
    /// Configures and activates Play Games, with saved games enabled, only while the local user is
    /// not yet authenticated. The result arrives in OnAuthenticateHandler.
    /// </summary>
    public void on_btn_gpgs()
    {
        if (Social.Active.localUser.authenticated)
        {
            return;
        }

        var config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();

        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();

        Social.localUser.Authenticate(OnAuthenticateHandler);
    }

    public void on_btn_google_achievement()
    {
        Social.ShowAchievementsUI();
    }

    public void on_btn_google_leaderboard()
    {
        Social.ShowLeaderboardUI();
    }

    public void on_btn_more_game()
    {
        m_popupManager.on_show_popup_single("popupMoreGame");
    }

    public void on_btn_game_quit()
    {
        m_popupQuit.on_show_popup();
    }

    public void on_btn_infinity_mode()
    {
        // The mode must be set before the play scene loads.
        Globals.instance().m_mode = "infinity";
        LoadScene.instance().on_play_scene();
    }

    /// <summary>
    /// The chest tier depends on how many trophy chests have been opened: 0 to 2 gives box 4, 3 to
    /// 5 gives box 5, and 6 or more gives box 6. For example, a count of 4 selects box 5. curPopup
    /// is read right after on_show_popup_single, which relies on that call making the chest popup
    /// current.
    /// </summary>
    public void on_btn_trophy_chest()
    {
        m_popupManager.on_show_popup_single("popupOpenChest");

        int _box = -1;

        if (Globals.instance().curTrophyOpenCount < 3)
        {
            _box = 4;
        }
        else if (Globals.instance().curTrophyOpenCount < 6)
        {
            _box = 5;
        }
        else
        {
            _box = 6;
        }

        m_popupManager.curPopup.GetComponent<PopupOpenChest>().on_start(_box, delegate (List<ItemUserData> _rewards)
        {
            // On completion the rewards are saved, 5 trophies are spent and the open count rises,
            // which moves later chests to higher tiers. update_trophy then refreshes the counter
            // and the button.
            DataManager.instance().m_userData.add_item(_rewards);
            DataManager.instance().save_etc();

            Globals.instance().curTrophy -= 5;
            Globals.instance().curTrophyOpenCount += 1;

            update_trophy();
        });
    }

    /// <summary>
    /// The FreeChest entry is stored as a string, and a missing entry counts as "0". A value of 0
    /// shows a reward video first, while any other value opens chest 0 directly with no completion
    /// callback.
    /// </summary>
    public void on_btn_free_chest()
    {
        string nData = "0";

        if (DataManager.instance().m_userData.m_seure.ContainsKey("FreeChest"))
        {
            nData = (string)DataManager.instance().m_userData.m_seure["FreeChest"];
        }

        int nValue = int.Parse(nData);

        if (nValue == 0)
        {
            StartCoroutine(co_show_reward_video_free_chest());
        }
        else
        {
            PopupManager.instance().on_add_popup("popupOpenChest");

            PopupOpenChest comp = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
            if (comp)
            {
                comp.on_start(0, null);
            }
        }
    }

    /// <summary>
    /// Requests a reward video if none is loaded and waits up to 2 seconds for it. On timeout it
    /// shows a failure ticker, closes the popup after 1 second and resets
    /// PopupShop.m_isOpenFreeChest. Otherwise it waits until the video stops showing, pauses 0.5
    /// seconds, and opens the chest only if the reward was earned.
    /// </summary>
    IEnumerator co_show_reward_video_free_chest()
    {
        if (!GoogleAdMob.instance().IsLoadedRewardVideo)
        {
            GoogleAdMob.instance().RequestRewardBasedVideo();
        }

        float duration = 2.0f;
        while (!GoogleAdMob.instance().IsLoadedRewardVideo)
        {
            yield return null;

            duration -= Time.deltaTime;

            if (duration < 0)
            {
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ads_failed"));
                PopupManager.instance().Invoke("close_one_popup", 1.0f);
                PopupShop.m_isOpenFreeChest = false;

                yield break;
            }
        }

        GoogleAdMob.instance().ShowRewardBasedVideo();

        while (GoogleAdMob.instance().showRewardVideo)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        if (GoogleAdMob.instance().enableReward)
        {
            // Setting the flag to "1" makes later on_btn_free_chest calls skip the video and open
            // the chest directly.
            DataManager.instance().m_userData.m_seure["FreeChest"] = "1";
            DataManager.instance().save_etc_data3();

            PopupManager.instance().on_add_popup("popupOpenChest");

            PopupOpenChest comp = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
            if (comp)
            {
                comp.on_start(0, null);
            }
        }

        yield return null;
    }

    public void on_btn_test()
    {
    }

    /// <summary>
    /// Shows the count out of 5. Below 5, the animation track is cleared, the skeleton returns to
    /// its setup pose and the button is disabled. At 5 or more, "idle" loops and the button is
    /// enabled, matching the 5 trophies spent per chest.
    /// </summary>
    public void update_trophy()
    {
        m_txtCurTrophy.text = Globals.instance().curTrophy + "/5";

        if (Globals.instance().curTrophy < 5)
        {
            m_spineTrophy.AnimationState.ClearTrack(0);
            m_spineTrophy.Skeleton.SetToSetupPose();

            m_btnTrophy.interactable = false;
        }
        else
        {
            m_spineTrophy.AnimationState.SetAnimation(0, "idle", true);
            m_btnTrophy.interactable = true;
        }
    }

    private void refresh_world_map()
    {
    }
}
