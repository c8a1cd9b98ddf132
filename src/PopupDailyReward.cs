/*
 * Runs two reward calendars: a first-seven-days track claimable once per calendar day, and a daily
 * streak that restarts when a day is missed. Dates are kept as yyyyMMdd integers, which compare in
 * date order, so < and > mean earlier and later days. OnEnable rebuilds the day state from
 * DataManager's base data each time the popup opens, then both refresh methods rebuild their slot
 * lists. A slot button calls the matching claim handler, which checks index and day, saves the new
 * count, grants the package's rewards, shows them in popupItemInfo and refreshes that list.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PopupDailyReward : PopupBase
{
    public Transform m_first7DaysItems;
    public Transform m_dailyRewradItems;
    public GameObject m_spineFinger;
    public GameObject m_spineFinger7;

    /// <summary>
    /// Number of first-seven rewards claimed; it is also the index of the next slot to claim.
    /// </summary>
    private ObscuredInt m_first7DaysRewardCount = 0;
    /// <summary>
    /// Day of the last first-seven claim; a claim is allowed only while this is before today.
    /// </summary>
    private ObscuredInt m_first7DaysTimeS = 0;
    private System.DateTime m_curTime;
    private ObscuredInt m_curTimeS = 0;
    private System.DateTime m_dailyTime;
    /// <summary>
    /// Number of rewards claimed in the current daily streak.
    /// </summary>
    private ObscuredInt m_dailyRewardCount = 0;
    /// <summary>
    /// Day on which the next daily reward falls due: streak start plus 1 plus the count.
    /// </summary>
    private ObscuredInt m_dailyTimeNextS = 0;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Recomputes today each time the popup opens, so reopening it after midnight sees the new day.
    /// </summary>
    void OnEnable()
    {
        m_curTime = System.DateTime.Now;
        m_curTimeS = int.Parse(m_curTime.ToString("yyyyMMdd"));
        System.DateTime _tempTime = m_curTime.AddDays(1);
        // Tomorrow, used to tell a streak already claimed today from a broken one.
        ObscuredInt _tempTimeS = int.Parse(_tempTime.ToString("yyyyMMdd"));
        // check first7
        m_first7DaysRewardCount = DataManager.instance().m_baseData.first7;

        m_first7DaysTimeS = DataManager.instance().m_baseData.first7Time;
        // A stored 0 means no claim yet; treating the last claim as yesterday makes slot 0
        // claimable today. This default is not saved.
        if (m_first7DaysTimeS == 0)
        {
            System.DateTime _tempTime1D = m_curTime.AddDays(-1);
            m_first7DaysTimeS = int.Parse(_tempTime1D.ToString("yyyyMMdd"));
        }

        // daily check
        ObscuredInt _dailyTime;
        m_dailyRewardCount = DataManager.instance().m_baseData.daily;
        _dailyTime = DataManager.instance().m_baseData.dailyTime;
        // On first use the streak start is set to yesterday and saved, so the first daily reward
        // falls due today.
        if (_dailyTime == 0)
        {
            _dailyTime = int.Parse(m_curTime.AddDays(-1).ToString("yyyyMMdd"));
            DataManager.instance().m_baseData.dailyTime = _dailyTime;
            DataManager.instance().m_baseData.daily = m_dailyRewardCount;
            DataManager.instance().save_user_data1();
        }
        string strDailyTime = _dailyTime.ToString();
        // Splits the stored yyyyMMdd integer into year, month and day so calendar arithmetic can
        // be done on it.
        m_dailyTime = new System.DateTime(int.Parse(strDailyTime.Substring(0, 4)), int.Parse(strDailyTime.Substring(4, 2)), int.Parse(strDailyTime.Substring(6)));
        // Streak start S with count 2 means rewards fell due on S+1 and S+2, so the next is due on
        // S+3.
        System.DateTime _tempTime_DailyReward = m_dailyTime.AddDays(1 + m_dailyRewardCount);
        m_dailyTimeNextS = int.Parse(_tempTime_DailyReward.ToString("yyyyMMdd"));
        // A due day of today (claimable) or tomorrow (already claimed today) keeps the streak; any
        // other day means a day was missed or the clock moved, so the count drops to 0 with
        // yesterday as the new start, making slot 0 due today.
        if (m_dailyTimeNextS != m_curTimeS && m_dailyTimeNextS != _tempTimeS)
        {
            m_dailyRewardCount = 0;
            m_dailyTime = m_curTime.AddDays(-1);
            _dailyTime = int.Parse(m_dailyTime.ToString("yyyyMMdd"));
            DataManager.instance().m_baseData.dailyTime = _dailyTime;
            DataManager.instance().m_baseData.daily = m_dailyRewardCount;
            DataManager.instance().save_user_data1();

            _tempTime_DailyReward = m_dailyTime.AddDays(+1);
            m_dailyTimeNextS = int.Parse(_tempTime_DailyReward.ToString("yyyyMMdd"));
        }

        refresh_first7_list();
        refresh_daily_list();
    }

    /// <summary>
    /// Index 1 opens the first-seven view; any other value opens the daily view.
    /// </summary>
    public void update_ui(int index)
    {
        if (index == 1)
        {
            Globals.instance().on_open_first7();
        }
        else
        {
            Globals.instance().on_open_daily();
        }
    }

    public void on_btn_get_first7_reward(ObscuredInt _index)
    {
        // Only the slot equal to the claimed count is accepted, so a click on any other slot does
        // nothing.
        if (m_first7DaysRewardCount != _index)
        {
            return;
        }
        m_first7DaysRewardCount++;

        // At most one first-seven claim per calendar day: the new count and today's date are saved
        // before the reward is granted.
        if (m_first7DaysTimeS < m_curTimeS)
        {
            DataManager.instance().m_baseData.first7Time = m_curTimeS;
            DataManager.instance().m_baseData.first7 = m_first7DaysRewardCount;
            DataManager.instance().save_user_data1();
            m_first7DaysTimeS = m_curTimeS;
        }
        else
        {
            return;
        }

        // The raised count n selects entry n-1, which is the slot index that was clicked.
        _ItemInfo oPkg = ItemInfoLoader.instance().m_items["Gacha7"][(int)m_first7DaysRewardCount - 1];
        List<ItemUserData> list = oPkg.get_reward();
        DataManager.instance().m_userData.add_item(list);
        DataManager.instance().save_etc();
        string title = string.Format(LocalTextLoader.instance().get_string("ui_first7day_name"), oPkg.id);
        // One formatted line per reward joined with ",\n" except after the last, then wrapped in
        // the received text.
        string desc = string.Empty;
        for (int j = 0; j < list.Count; j++)
        {
            int cnt = (int)list[j].cnt;
            string name = LocalTextLoader.instance().get_item_name(list[j].id.ToString(), list[j].type);
            if (j == list.Count-1)
            {
                desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, cnt);
            }
            else
            {
                desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, cnt) + ",\n";
            }
            
        }
        desc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), desc);

        PopupManager.instance().on_add_popup("popupItemInfo");
        PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, oPkg.strPicFile);

        refresh_first7_list();
    }
    public void on_btn_get_daily_reward(ObscuredInt _index)
    {
        if (m_dailyRewardCount != _index)
        {
            return;
        }
        m_dailyRewardCount++;

        // Granted only when due today; the due day then moves on, e.g. start S and new count 3
        // give S+4, which is tomorrow, so the list shows today's slot as claimed.
        if (m_dailyTimeNextS == m_curTimeS)
        {
            DataManager.instance().m_baseData.daily = m_dailyRewardCount;
            DataManager.instance().save_user_data1();
            System.DateTime _tempTime_DailyReward = m_dailyTime.AddDays(1 + m_dailyRewardCount);
            m_dailyTimeNextS = int.Parse(_tempTime_DailyReward.ToString("yyyyMMdd"));
        }
        else
        {
            return;
        }
        // Claim n grants entry n-1 of the "GachaDaily" list.
        _ItemInfo oPkg = ItemInfoLoader.instance().m_items["GachaDaily"][(int)m_dailyRewardCount - 1];
        List<ItemUserData> list = oPkg.get_reward();
        DataManager.instance().m_userData.add_item(list);
        DataManager.instance().save_etc();
        string title = string.Format(LocalTextLoader.instance().get_string("ui_first7day_name"), oPkg.id);
        string desc = string.Empty;
        for (int j = 0; j < list.Count; j++)
        {
            int cnt = (int)list[j].cnt;
            string name = LocalTextLoader.instance().get_item_name(list[j].id.ToString(), list[j].type);
            if (j == list.Count - 1)
            {
                desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, cnt);
            }
            else
            {
                desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, cnt) + ",\n";
            }

        }
        desc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), desc);

        PopupManager.instance().on_add_popup("popupItemInfo");
        PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, oPkg.strPicFile);

        refresh_daily_list();
    }

    /// <summary>
    /// Rebuilds each first-seven slot from the "Gacha7" list; child i of m_first7DaysItems is
    /// matched to entry i by position, so the root needs a child for each entry. Every button is
    /// cleared and disabled first, so only the slot chosen below ends up with a listener.
    /// </summary>
    void refresh_first7_list()
    {
        m_spineFinger7.SetActive(false);
        // select
        Transform root = m_first7DaysItems;
        for (int i = 0; i < ItemInfoLoader.instance().m_items["Gacha7"].Count; i++)
        {
            _ItemInfo oPkg = ItemInfoLoader.instance().m_items["Gacha7"][i];
            // Entries with id 0 are skipped and their slots are left untouched.
            if (oPkg.id == 0) continue;

            Menu7DaysItem item = root.GetChild(i).GetComponent<Menu7DaysItem>();
            if (null == item)
            {
                continue;
            }
            // Icons are looked up under /03_Item/ first, then /Picture/.
            item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", oPkg.strPicFile, "/03_Item/");
            if (item.m_icon.texture == null)
            {
                item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", oPkg.strPicFile, "/Picture/");
            }
            item.m_title.text = string.Format(LocalTextLoader.instance().get_string("ui_first7day_name"), oPkg.id);
            // The description shows the first reward's count, or 1 when the package has no
            // rewards.
            int cntReward = 1;
            List<ItemUserData> list = oPkg.get_reward();
            if (list.Count > 0)
            {
                cntReward = (int)list[0].cnt;
            }
            item.m_desc.text = string.Format(LocalTextLoader.instance().get_string("Gacha7" + oPkg.id + ".desc"), cntReward);
            UnityEngine.UI.Button _button = item.m_icon.transform.parent.GetComponent<UnityEngine.UI.Button>();
            if(_button)
            {
                _button.onClick.RemoveAllListeners();
                _button.interactable = false;
            }
            item.m_select.SetActive(false);
            // Already claimed today: the slot just claimed (count-1) is highlighted and clickable,
            // but the handler turns it down because its index differs from the count.
            if (m_first7DaysTimeS == m_curTimeS)
            {
                if (m_first7DaysRewardCount - 1 == i)
                {
                    item.m_select.SetActive(true);

                    // button interactive
                    #region set_button

                    if (_button)
                    {
                        _button.interactable = true;
                        // Copies i so each listener keeps its own slot index; a for-loop variable
                        // is shared by all closures made in the loop.
                        int index = i;
                        _button.onClick.AddListener(delegate { on_btn_get_first7_reward(index); });
                    }

                    #endregion
                }
            }
            else if (m_first7DaysTimeS < m_curTimeS)
            {
                // Not yet claimed today: the next slot, whose index equals the count, is
                // highlighted and clickable.
                if (m_first7DaysRewardCount == i)
                {
                    item.m_select.SetActive(true);

                    // button interactive
                    #region set_button

                    if (_button)
                    {
                        _button.interactable = true;
                        int index = i;
                        _button.onClick.AddListener(delegate { on_btn_get_first7_reward(index); });
                    }

                    #endregion
                }
            }
            
            // The next slot is uncovered and gets the finger only while it can be claimed today;
            // earlier slots are covered and checked, later ones covered and unchecked.
            if (m_first7DaysRewardCount == i)
            {
                if (m_first7DaysTimeS < m_curTimeS)
                {
                    item.m_cover.SetActive(false);
                    item.m_check.SetActive(false);
                    // The finger is moved and shown only while the first-seven panel is active.
                    if (m_first7DaysItems.gameObject.activeSelf)
                    {
                        m_spineFinger7.transform.position = item.m_icon.transform.position;
                        m_spineFinger7.SetActive(true);
                    }
                }
                else
                {
                    item.m_cover.SetActive(true);
                    item.m_check.SetActive(false); 
                }
            }
            else if (i < m_first7DaysRewardCount)
            {
                item.m_cover.SetActive(true);
                item.m_check.SetActive(true); 
            }
            else
            {
                item.m_cover.SetActive(true);
                item.m_check.SetActive(false); 
            }
        }
    }

    /// <summary>
    /// Same scheme for the "GachaDaily" slots, keyed on the due day instead of the last claim day;
    /// MenuDailyReward components are matched by child position.
    /// </summary>
    void refresh_daily_list()
    {
        m_spineFinger.SetActive(false);
        Transform root = m_dailyRewradItems;
        for (int i = 0; i < ItemInfoLoader.instance().m_items["GachaDaily"].Count; i++)
        {
            _ItemInfo oPkg = ItemInfoLoader.instance().m_items["GachaDaily"][i];
            if (oPkg.id == 0) continue;

            MenuDailyReward item = root.GetChild(i).GetComponent<MenuDailyReward>();
            if (null == item)
            {
                continue;
            }
            item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", oPkg.strPicFile, "/03_Item/");
            if (item.m_icon.texture == null)
            {
                item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", oPkg.strPicFile, "/Picture/");
            }
            item.m_title.text = string.Format(LocalTextLoader.instance().get_string("ui_daily_reward_name"), oPkg.id);

            UnityEngine.UI.Button _button = item.m_icon.transform.parent.GetComponent<UnityEngine.UI.Button>();
            if (_button)
            {
                _button.onClick.RemoveAllListeners();
                _button.interactable = false;
            }
            item.m_select.SetActive(false);
            // Due today: the slot at index count can be claimed.
            if (m_dailyTimeNextS == m_curTimeS)
            {
                if (m_dailyRewardCount == i)
                {
                    item.m_select.SetActive(true);

                    // button interactive
                    #region set_button

                    if (_button)
                    {
                        _button.interactable = true;
                        int index = i;
                        _button.onClick.AddListener(delegate { on_btn_get_daily_reward(index); });

                    }

                    #endregion
                }
            }
            else if (m_dailyTimeNextS > m_curTimeS)
            {
                // Due on a later day, meaning today is already claimed: the last claimed slot,
                // count-1, is highlighted.
                if (m_dailyRewardCount - 1 == i)
                {
                    item.m_select.SetActive(true);

                    // button interactive
                    #region set_button

                    if (_button)
                    {
                        _button.interactable = true;
                        int index = i;
                        _button.onClick.AddListener(delegate { on_btn_get_daily_reward(index); });

                    }

                    #endregion
                }
            }
            // Every icon is dimmed to half alpha first; only the slot claimable today is set back
            // to full white below.
            item.m_icon.color = new Color(1, 1, 1, 0.5f);
            if (m_dailyRewardCount == i)
            {
                if (m_dailyTimeNextS == m_curTimeS)
                {
                    item.m_icon.color = Color.white;
                    item.m_check.SetActive(false);
                    if (m_dailyRewradItems.gameObject.activeSelf)
                    {
                        m_spineFinger.transform.position = item.m_icon.transform.position;
                        m_spineFinger.SetActive(true);
                    }
                }
                else
                {
                    item.m_check.SetActive(false);
                }
            }
            else if (i < m_dailyRewardCount)
            {
                item.m_check.SetActive(true);
            }
            else
            {
                item.m_check.SetActive(false);
            }
        }
    }
}
