/*
 * Runs the build popup for one tower site with a two-tap flow. The first tap on a tower button
 * places a preview tower, shows that button's check mark and fills its info text. A second tap on
 * the same button charges the discounted price, closes the popup and builds the tower. The
 * selection, preview and check mark are static, so they outlive a single popup instance until
 * release_selected_tower clears them on close or disable. init must run before any tower button is
 * used, because the handlers and refresh_ui depend on the site it stores.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

public class PopupTowerBuild : PopupBase
{
    /// <summary>
    /// Current selection, shared by every instance of the popup. eTYPE_NONE means no tower is being
    /// previewed.
    /// </summary>
    private static KgUnit.eTowerType s_selectedTower = KgUnit.eTowerType.eTYPE_NONE;
    /// <summary>
    /// Returns true only when _tower is already selected, which is how a handler tells a confirming
    /// second tap from a first tap. Otherwise it stores _tower and returns false. Passing
    /// eTYPE_NONE while nothing is selected also returns true.
    /// </summary>
    public static bool set_selected_tower(KgUnit.eTowerType _tower)
    {
        if (PopupTowerBuild.s_selectedTower == _tower)
            return true;

        PopupTowerBuild.s_selectedTower = _tower;
        return false;
    }

    /// <summary>
    /// Clearing the selection here means the next tower tap counts as a first tap again. The null
    /// checks let this run repeatedly, from both on_btn_close and OnDisable, without error.
    /// </summary>
    public static void release_selected_tower()
    {
        set_selected_tower(KgUnit.eTowerType.eTYPE_NONE);
        if(null != s_dummyTower)
        {
            KgUnit unit = s_dummyTower.GetComponent<KgUnit>();
            unit.release();

            s_dummyTower = null;
        }

        if(null != s_objCheck)
        {
            s_objCheck.SetActive(false);
            s_objCheck = null;
        }
    }

    /// <summary>
    /// Preview unit returned by simulate_tower. It is released through its KgUnit component before
    /// being replaced or dropped.
    /// </summary>
    static GameObject s_dummyTower = null;
    /// <summary>
    /// Check-mark object of the button currently being previewed. It is hidden and forgotten when
    /// the selection changes.
    /// </summary>
    static GameObject s_objCheck = null;

    public Transform m_btnArcher;
    public Transform m_btnBarrack;
    public Transform m_btnCannon;
    public Transform m_btnMagic;

    public TextMeshProUGUI m_textArcherInfo;
    public TextMeshProUGUI m_textBarrackInfo;
    public TextMeshProUGUI m_textCannonInfo;
    public TextMeshProUGUI m_textMagicInfo;

    /// <summary>
    /// Both fields are set by init and passed to simulate_tower and build_tower. m_idSite stays -1
    /// until init runs.
    /// </summary>
    Button m_btnSite = null;
    int m_idSite = -1;

    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // The Escape key takes the same path as the close button, including the click sound.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            on_btn_close();
        }

    }

    /// <summary>
    /// Hiding the popup by any route drops the preview and selection. Otherwise a stale selection
    /// would make the next first tap buy straight away.
    /// </summary>
    void OnDisable()
    {
        release_selected_tower();
    }

    /// <summary>
    /// objBtnSite must carry a Button component; its transform position is where previews and
    /// towers are placed.
    /// </summary>
    public void init(GameObject objBtnSite, int idSite)
    {
        m_btnSite = objBtnSite.GetComponent<Button>();
        m_idSite = idSite;
        this.refresh_ui();
    }

    /// <summary>
    /// Each button is paired with its tower data key and the upgrade-buff key that discounts it.
    /// </summary>
    public void refresh_ui()
    {
        enable_button(m_btnArcher, "AT_1", "ArcherCost");
        enable_button(m_btnBarrack, "BT_1", "BarrackCost");
        enable_button(m_btnCannon, "CT_1", "CannonCost");
        enable_button(m_btnMagic, "MT_1", "MagicCost");
    }

    public void on_btn_close()
    {
        SoundPool.instance().play_sound("ui_memu_click2");

        // The popup is closed before its static state is released.
        PopupManager.instance().on_close_one_popup();

        release_selected_tower();
    }

    public void on_btn_barrack()
    {
        // The old preview is cleared before the selection is checked. Switching towers therefore
        // leaves only one preview and one check mark visible, and a confirming tap also removes
        // the preview before building.
        if (null != s_dummyTower)
        {
            KgUnit unit = s_dummyTower.GetComponent<KgUnit>();
            unit.release();

            s_dummyTower = null;
        }

        if (null != s_objCheck)
        {
            s_objCheck.SetActive(false);
            s_objCheck = null;
        }

        // True means barrack was already selected, so this tap confirms the purchase.
        if (set_selected_tower(KgUnit.eTowerType.eTYPE_BARRACK))
        {
            // The cost starts at the tower's nBuyGold and is reduced by every BarrackCost buff
            // that has a buy_p stat.
            ObscuredInt fCost = TowerInfoLoader.instance().get_data("BT_1").nBuyGold;
            float decreaseCost = 0;

            if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("BarrackCost"))
            {
                List<_UpgradeBuff> list = KgGameLogic.instance().m_dicUpgradeBuff["BarrackCost"];
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].dicStat.ContainsKey("buy_p") == true)
                    {
                        // Only the first value of each buy_p entry counts, read as a percentage.
                        // Parsing with the invariant culture keeps a decimal point valid whatever
                        // the device locale.
                        decreaseCost += float.Parse(list[i].dicStat["buy_p"][0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
                    }
                }
                // The discount is rounded to the nearest whole gold and then subtracted. For
                // example, a cost of 100 with buffs of 10 and 5 gives 0.15, and 100 × 0.15 + 0.5
                // truncates to 15, so the price is 85.
                fCost = (int)fCost - (int)(((int)fCost * decreaseCost) + 0.5f);
            }
            // If gold is short, nothing happens and barrack stays selected, so each further tap
            // retries the purchase.
            if (KgGameLogic.instance().get_game_gold() >= fCost)
            {
                // Gold is deducted before closing and building. The popup's m_btnSite and m_idSite
                // are still set when build_tower runs after on_btn_close.
                KgGameLogic.instance().update_gold((int)KgGameLogic.instance().get_game_gold() - fCost);

                this.on_btn_close();

                KgGameLogic.instance().build_tower("BT_1", m_btnSite.transform.position, m_btnSite, m_idSite);
            }
        }
        else
        {
            // First tap: a preview tower is placed at the site.
            s_dummyTower = KgGameLogic.instance().simulate_tower("BT_1", m_btnSite.transform.position, m_btnSite, m_idSite);

            // The popup's hierarchy must contain this path, since gameObject is read from the
            // result of Find.
            s_objCheck = base.transform.Find("imgBG/btnBuildBT/rawCheck").gameObject;
            s_objCheck.SetActive(true);

            // The barrack text is filled from the "war1" fighter's first-level hp, ap and dp, in
            // that order, as format arguments 0 to 2.
            _Fighter info = FighterInfoLoader.instance().get_data("war1");
            string text = LocalTextLoader.instance().get_string("tower_BT_1.info");
            m_textBarrackInfo.text = string.Format(text, info.stat.fHp[ 0 ], info.stat.fAp[ 0 ], info.stat.fDp[ 0 ]);
        }
    }

    public void on_btn_cannon()
    {
        if (null != s_dummyTower)
        {
            KgUnit unit = s_dummyTower.GetComponent<KgUnit>();
            unit.release();

            s_dummyTower = null;
        }

        if (null != s_objCheck)
        {
            s_objCheck.SetActive(false);
            s_objCheck = null;
        }

        // Same purchase flow as barrack, using CT_1 and the CannonCost buffs.
        if (set_selected_tower(KgUnit.eTowerType.eTYPE_CANNON))
        {
            ObscuredInt fCost = TowerInfoLoader.instance().get_data("CT_1").nBuyGold;
            float decreaseCost = 0;

            if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("CannonCost"))
            {
                List<_UpgradeBuff> list = KgGameLogic.instance().m_dicUpgradeBuff["CannonCost"];
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].dicStat.ContainsKey("buy_p") == true)
                    {
                        decreaseCost += float.Parse(list[i].dicStat["buy_p"][0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
                    }
                }
                fCost = (int)fCost - (int)(((int)fCost * decreaseCost) + 0.5f);
            }
            if (KgGameLogic.instance().get_game_gold() >= fCost)
            {
                KgGameLogic.instance().update_gold((int)KgGameLogic.instance().get_game_gold() - fCost);

                this.on_btn_close();

                KgGameLogic.instance().build_tower("CT_1", m_btnSite.transform.position, m_btnSite, m_idSite);
            }
        }
        else
        {
            s_dummyTower = KgGameLogic.instance().simulate_tower("CT_1", m_btnSite.transform.position, m_btnSite, m_idSite);

            s_objCheck = base.transform.Find("imgBG/btnBuildCT/rawCheck").gameObject;
            s_objCheck.SetActive(true);

            _TowerData info = TowerInfoLoader.instance().get_data("CT_1");
            string text = LocalTextLoader.instance().get_string("tower_CT_1.info");
            // Arguments: first-level attack, the first skill's cooldown, and the first radius
            // value of that skill's bullet function.
            m_textCannonInfo.text = string.Format(text, info.stat.fAp[0], info.info.arrSkills[0].fCoolTime, info.info.arrSkills[ 0 ].funcs[info.info.arrSkills[ 0 ].bullet].param["radius"][ 0 ]);
        }
    }

    public void on_btn_archor()
    {
        if (null != s_dummyTower)
        {
            KgUnit unit = s_dummyTower.GetComponent<KgUnit>();
            unit.release();

            s_dummyTower = null;
        }

        if (null != s_objCheck)
        {
            s_objCheck.SetActive(false);
            s_objCheck = null;
        }

        // Same flow for AT_1 and the ArcherCost buffs.
        if (set_selected_tower(KgUnit.eTowerType.eTYPE_ARCHER))
        {
            ObscuredInt fCost = TowerInfoLoader.instance().get_data("AT_1").nBuyGold;
            float decreaseCost = 0;

            if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("ArcherCost"))
            {
                List<_UpgradeBuff> list = KgGameLogic.instance().m_dicUpgradeBuff["ArcherCost"];
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].dicStat.ContainsKey("buy_p") == true)
                    {
                        decreaseCost += float.Parse(list[i].dicStat["buy_p"][0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
                    }
                }
                fCost = (int)fCost - (int)(((int)fCost * decreaseCost) + 0.5f);
            }
            if (KgGameLogic.instance().get_game_gold() >= fCost)
            {
                KgGameLogic.instance().update_gold((int)KgGameLogic.instance().get_game_gold() - fCost);

                // Here the tower is built before the popup closes, which is the reverse of the
                // other three handlers.
                KgGameLogic.instance().build_tower("AT_1", m_btnSite.transform.position, m_btnSite, m_idSite);

                this.on_btn_close();
            }
        }
        else
        {
            s_dummyTower = KgGameLogic.instance().simulate_tower("AT_1", m_btnSite.transform.position, m_btnSite, m_idSite);

            s_objCheck = base.transform.Find("imgBG/btnBuildAT/rawCheck").gameObject;
            s_objCheck.SetActive(true);

            _TowerData info = TowerInfoLoader.instance().get_data("AT_1");
            string text = LocalTextLoader.instance().get_string("tower_AT_1.info");
            // Archer text takes two arguments: first-level attack and the first skill's cooldown.
            m_textArcherInfo.text = string.Format(text, info.stat.fAp[0], info.info.arrSkills[ 0 ].fCoolTime );
        }
    }

    public void on_btn_magic()
    {
        if (null != s_dummyTower)
        {
            KgUnit unit = s_dummyTower.GetComponent<KgUnit>();
            unit.release();

            s_dummyTower = null;
        }

        if (null != s_objCheck)
        {
            s_objCheck.SetActive(false);
            s_objCheck = null;
        }

        // Same flow for MT_1 and the MagicCost buffs.
        if (set_selected_tower(KgUnit.eTowerType.eTYPE_MAGIC))
        {
            ObscuredInt fCost = TowerInfoLoader.instance().get_data("MT_1").nBuyGold;
            float decreaseCost = 0;

            if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("MagicCost"))
            {
                List<_UpgradeBuff> list = KgGameLogic.instance().m_dicUpgradeBuff["MagicCost"];
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].dicStat.ContainsKey("buy_p") == true)
                    {
                        decreaseCost += float.Parse(list[i].dicStat["buy_p"][0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
                    }
                }
                fCost = (int)fCost - (int)(((int)fCost * decreaseCost) + 0.5f);
            }
            if (KgGameLogic.instance().get_game_gold() >= fCost)
            {
                KgGameLogic.instance().update_gold((int)KgGameLogic.instance().get_game_gold() - fCost);

                this.on_btn_close();

                KgGameLogic.instance().build_tower("MT_1", m_btnSite.transform.position, m_btnSite, m_idSite);
            }
        }
        else
        {
            s_dummyTower = KgGameLogic.instance().simulate_tower("MT_1", m_btnSite.transform.position, m_btnSite, m_idSite);

            s_objCheck = base.transform.Find("imgBG/btnBuildMT/rawCheck").gameObject;
            s_objCheck.SetActive(true);

            _TowerData info = TowerInfoLoader.instance().get_data("MT_1");
            string text = LocalTextLoader.instance().get_string("tower_MT_1.info");
            // Magic text uses fMap instead of fAp for its first argument.
            m_textMagicInfo.text = string.Format(text, info.stat.fMap[0], info.info.arrSkills[0].fCoolTime);
        }
    }

    /// <summary>
    /// Repeats the handlers' discount calculation, so the displayed price matches what a confirming
    /// tap charges.
    /// </summary>
    void enable_button(Transform _btn, string _name, string _tag)
    {
        ObscuredInt fCost = TowerInfoLoader.instance().get_data(_name).nBuyGold;
        float decreaseCost = 0;

        if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(_tag))
        {
            List<_UpgradeBuff> list = KgGameLogic.instance().m_dicUpgradeBuff[_tag];
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].dicStat.ContainsKey("buy_p") == true)
                {
                    decreaseCost += float.Parse(list[i].dicStat["buy_p"][0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
                }
            }
            fCost = (int)fCost - (int)(((int)fCost * decreaseCost) + 0.5f);
        }
        Text txtPrice = _btn.Find("txtPrice").GetComponent<Text>();
        
        // The price is shown as a whole number after any discount.
        txtPrice.text = string.Format("{0}", (int)fCost);
        
        bool bNotLockTower = true;
        // A null disableTower list means no tower is locked in this stage.
        if (StageInfoLoader.instance().m_stage.disableTower != null)
        {
            for (int i = 0; i < StageInfoLoader.instance().m_stage.disableTower.Length; ++i)
            {
                // A tower is locked when its data key, such as AT_1, appears in the stage's
                // disableTower list.
                if (StageInfoLoader.instance().m_stage.disableTower[i] == _name)
                {
                    bNotLockTower = false;
                    break;
                }
            }
        }

        Button btn_button = _btn.GetComponent<Button>();
        // Locked and unaffordable buttons both become grey and non-interactable. Affordability is
        // judged against the gold held when refresh_ui runs.
        if (bNotLockTower == true && KgGameLogic.instance().get_game_gold() >= (int)fCost)
        {
            btn_button.interactable = true;
            _btn.GetComponent<Image>().color = Color.white;
            _btn.Find("imgIcon").GetComponent<Image>().color = Color.white;
            _btn.Find("imgPriceBG").GetComponent<Image>().color = Color.white;
            _btn.Find("Raw_BG").GetComponent<Image>().color = Color.white;
        }
        else
        {
            btn_button.interactable = false;
            _btn.GetComponent<Image>().color = Color.gray;
            _btn.Find("imgIcon").GetComponent<Image>().color = Color.gray;
            _btn.Find("imgPriceBG").GetComponent<Image>().color = Color.gray;
            _btn.Find("Raw_BG").GetComponent<Image>().color = Color.gray;
        }

        // Only the stage lock shows the lock icon. A button that is merely unaffordable is greyed
        // without it.
        _btn.Find("rawLock").gameObject.SetActive(!bNotLockTower);
    }
}
