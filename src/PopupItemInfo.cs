/*
 * Shows a reward or item popup with a title, description and icon, placed at a caller's position
 * or centred on its parent. Closing goes through PopupManager, either at once or after trying to
 * show an interstitial ad through GoogleAdMob, with time limits on both the wait for loading and
 * the wait while it shows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PopupItemInfo : PopupBase
{
    public TextMeshProUGUI m_title;
    public Text m_description;
    public RawImage m_icon;
    public Transform m_root;

    private bool m_withAds;

    void Awake()
    {
    }

    // Start is called before the first frame update
    IEnumerator Start()
    {
        yield return null;
    }

    public void OnEnable()
    {
        
    }

    public void OnDisable()
    {
        
    }

    /// <summary>
    /// A _caller moves m_root to the caller's world position; without one it is centred. The icon
    /// is looked up under /03_Item/, then /Picture/.
    /// </summary>
    public void set_key(string _title, string _desc, string _icon, Transform _caller = null, bool _withAds = false)
    {
        m_title.text = _title;
        m_description.text = _desc;

        if (_caller)
        {
            m_root.position = _caller.position;
        }
        else
        {
            m_root.localPosition = Vector3.zero;
        }
        m_withAds = _withAds;
        m_icon.texture = BundleManager.instance().load_resource<Texture>("image", _icon, "/03_Item/");
        if (m_icon.texture == null)
        {
            m_icon.texture = BundleManager.instance().load_resource<Texture>("image", _icon, "/Picture/");
        }
    }

    public void on_btn_close()
    {
        if (m_withAds)
        {
            StartCoroutine(co_show_ads());
        }
        else
        {
            PopupManager.instance().on_close_one_popup();
        }
    }
    IEnumerator co_show_ads()
    {
        float duration = 2.0f;
        // Waits about 2 seconds at most for an interstitial to load; if none loads, the popup
        // closes without an ad.
        while (GoogleAdMob.instance().loadedInterstitial == false)
        {
            yield return null;
            duration -= Time.deltaTime;
            if (duration < 0)
            {
                PopupManager.instance().on_close_one_popup();
                yield break;
            }
        }
        yield return null;
        GoogleAdMob.instance().ShowInterstitial();
        duration = 5.0f;
        // After the ad is shown, waits while it reports showing, for about 5 seconds at most, then
        // closes the popup in either case.
        while (GoogleAdMob.instance().showInterstitial == true)
        {
            if (duration <= 0)
            {
                break;
            }
            yield return null;
            duration -= Time.deltaTime;
        }
        PopupManager.instance().on_close_one_popup();
        
    }
}
