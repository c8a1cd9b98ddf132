using UnityEngine;

/// <summary>
/// EU consent popup of the title screen. Players whose stored country is in the EU/EEA see it once,
/// until they accept; "eu_gdpr" is then 1, which also shows the consent button in the options.
/// </summary>
public class PopupGDPR1 : PopupBase
{
    static PopupGDPR1 s_instance = null;
    public static PopupGDPR1 instance()
    {
        if (null == s_instance)
        {
            // Creates its own host object on first use, named after the class.
            GameObject _go = new GameObject();
            _go.name = typeof(PopupGDPR1).Name;
            s_instance = _go.AddComponent(typeof(PopupGDPR1)) as PopupGDPR1;
        }
        return s_instance;
    }

    // Lower-case ISO codes, as SceneStartVelrovo stores "country": the EU, the EEA and the UK.
    static readonly string[] s_euCountries = {
        "at", "be", "bg", "hr", "cy", "cz", "dk", "ee", "fi", "fr", "de", "gr", "hu", "ie",
        "it", "lv", "lt", "lu", "mt", "nl", "pl", "pt", "ro", "sk", "si", "es", "se",
        "is", "li", "no", "gb" };

    bool m_isShow = false;

    public bool isShow
    {
        get { return m_isShow; }
    }

    void Awake()
    {
        s_instance = this;
    }

    void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    /// <summary>
    /// Shows the popup for an EU player who has not accepted yet; anyone else goes on at once.
    /// </summary>
    public void on_check_eu_gdpr()
    {
        string country = PlayerPrefs.GetString("country");
        bool isEU = System.Array.IndexOf(s_euCountries, country) >= 0;
        if (isEU && PlayerPrefs.GetInt("eu_gdpr", 0) == 0)
        {
            m_isShow = true;
            on_show_popup();
        }
        else
        {
            m_isShow = false;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The accept button: remembers the consent and lets the title screen go on.
    /// </summary>
    public void on_btn_accept()
    {
        PlayerPrefs.SetInt("eu_gdpr", 1);
        PlayerPrefs.Save();
        m_isShow = false;
        on_close_popup();
    }
}
