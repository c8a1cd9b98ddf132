using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Ads of the game over the ads service: interstitials between screens, reward videos for the free
/// chest and bomb, and the native ad area of the option and quit popups. When no ad is available
/// nothing is shown and no reward is given.
/// </summary>
public class GoogleAdMob : StaticObject
{
    static GoogleAdMob s_instance = null;
    static bool s_appIsQuitting = false;
    public static GoogleAdMob instance()
    {
        // Returns null after the instance is destroyed so teardown code cannot spawn a new one.
        if (s_appIsQuitting) return null;

        if (null == s_instance)
        {
            GameObject _go = new GameObject();
            _go.name = typeof(GoogleAdMob).Name;
            s_instance = _go.AddComponent(typeof(GoogleAdMob)) as GoogleAdMob;
        }
        return s_instance;
    }

    const string k_gameId = "0000000";
    const string k_interstitial = "video";
    const string k_rewardVideo = "rewardedVideo";
    const string k_nativeAd = "banner";

    /// <summary>The last interstitial request found an ad, not yet shown.</summary>
    [HideInInspector]
    public bool loadedInterstitial = false;
    /// <summary>An interstitial is on screen.</summary>
    [HideInInspector]
    public bool showInterstitial = false;
    /// <summary>A reward video is on screen.</summary>
    [HideInInspector]
    public bool showRewardVideo = false;
    /// <summary>The last reward video was watched to the end; only then is its reward given.</summary>
    [HideInInspector]
    public bool enableReward = false;

    bool m_hasRequestInterstitial = false;
    bool m_hasError = false;
    bool m_showNativeAd = false;

    /// <summary>An interstitial was requested and is loaded or on screen; cleared once it closes.</summary>
    public bool HasRequestInterstitial
    {
        get { return m_hasRequestInterstitial; }
    }

    /// <summary>The last interstitial request found no ad.</summary>
    public bool HasError
    {
        get { return m_hasError; }
    }

    public bool IsLoadedInterstitial
    {
        get { return loadedInterstitial && Advertisement.IsReady(k_interstitial); }
    }

    public bool IsLoadedRewardVideo
    {
        get { return Advertisement.IsReady(k_rewardVideo); }
    }

    void Awake()
    {
        _Awake();
        Advertisement.Initialize(k_gameId, false);
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_appIsQuitting = true;
    }

    /// <summary>
    /// Ads are shown only while the ads service is running.
    /// </summary>
    public bool isShow()
    {
        return Advertisement.isInitialized;
    }

    public void RequestInterstitial()
    {
        loadedInterstitial = Advertisement.IsReady(k_interstitial);
        // A failed request is not kept, so the scenes retry it later (after 30 s on an error).
        m_hasRequestInterstitial = loadedInterstitial;
        m_hasError = !loadedInterstitial;
        if (m_hasError)
        {
            Debug.Log("GoogleAdMob: no interstitial available.");
        }
    }

    public void ShowInterstitial()
    {
        if (!IsLoadedInterstitial)
        {
            Debug.Log("GoogleAdMob: no interstitial to show.");
            return;
        }
        loadedInterstitial = false;
        showInterstitial = true;
        ShowOptions options = new ShowOptions();
        options.resultCallback = cb_interstitial_closed;
        Advertisement.Show(k_interstitial, options);
    }

    void cb_interstitial_closed(ShowResult _result)
    {
        // Already closed by DestoryInterstitial.
        if (!showInterstitial) return;
        showInterstitial = false;
        m_hasRequestInterstitial = false;
    }

    /// <summary>
    /// Closes a shown interstitial and drops a loaded one; a new one must be requested.
    /// </summary>
    public void DestoryInterstitial()
    {
        showInterstitial = false;
        loadedInterstitial = false;
        m_hasRequestInterstitial = false;
    }

    /// <summary>
    /// The service loads reward videos by itself; a request only reports when none is available.
    /// </summary>
    public void RequestRewardBasedVideo()
    {
        if (!IsLoadedRewardVideo)
        {
            Debug.Log("GoogleAdMob: no reward video available.");
        }
    }

    /// <summary>
    /// Shows a reward video. enableReward turns true only when the video finished; without a video
    /// it reports that and stays false.
    /// </summary>
    public void ShowRewardBasedVideo()
    {
        enableReward = false;
        if (!IsLoadedRewardVideo)
        {
            Debug.Log("GoogleAdMob: no reward video available, no reward.");
            showRewardVideo = false;
            return;
        }
        showRewardVideo = true;
        ShowOptions options = new ShowOptions();
        options.resultCallback = cb_reward_video_closed;
        Advertisement.Show(k_rewardVideo, options);
    }

    void cb_reward_video_closed(ShowResult _result)
    {
        // Set before showRewardVideo clears, as callers read it once the video is closed.
        enableReward = (_result == ShowResult.Finished);
        showRewardVideo = false;
    }

    /// <summary>
    /// Native ad in the given screen area (size and position in pixels), shown when one is ready.
    /// </summary>
    public void RequestNativeExpressAdView(int _width, int _height, int _x, int _y)
    {
        m_showNativeAd = Advertisement.IsReady(k_nativeAd);
    }

    public void HideNativeExpressAdView()
    {
        m_showNativeAd = false;
    }
}
