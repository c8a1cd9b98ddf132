/*
 * Shows the actions for one placed tower: sell it, pick one of up to two upgrade targets, and set
 * rally points for barracks towers. init stores the tower and calls refresh_ui, which computes the
 * discounted prices from the upgrade-buff table and greys out or locks buttons by gold, max grade
 * and stage restrictions. Each action button needs two clicks. The first click marks it through
 * m_selectedButton and its "rawCheck" child, and the second click on the same button performs the
 * action. The sell refund is stored by refresh_ui and read later by on_btn_sell, so init must run
 * before selling.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using KG;

public class PopupTowerUpgrade : PopupBase
{
	/// <summary>
	/// Anchor slots for the upgrade buttons: slot 0 centres a single upgrade, and slots 1 and 2
	/// place the two buttons of a branching upgrade, so at least three are expected.
	/// </summary>
	public  Transform[]    m_pos;
    /// <summary>
    /// Indexed in step with m_rawIcon, m_rawLocked, m_txtUpgradePrice and the current tower's
    /// strNextTower, so index i of each array refers to the same upgrade target.
    /// </summary>
    public  Button[]       m_btnUpgrade;
    public  RawImage[]     m_rawIcon;
    public  RawImage[]     m_rawLocked;
    public  Text[]         m_txtUpgradePrice;
    
    // skill
    public  Button[]       m_btnSkill;
    /// <summary>
    /// refresh_ui hides skill buttons 0 to 2 by fixed index in the two-target branch, so at least
    /// three skill buttons must be assigned.
    /// </summary>
    public  RawImage[]     m_rawSkillIcon;
    public  Text[]         m_txtSkillPrice;
    public  Text[]         m_txtSkillUpgradeLevel;

    /// <summary>
    /// Shown only while the selected tower is a barracks-type tower; it leads to
    /// on_btn_reset_stand_by_pos.
    /// </summary>
    public  GameObject     m_changePatrolPos;

	/// <summary>
	/// Range preview that on_btn_upgrade reparents under the tower being inspected; OnDisable and
	/// refresh_ui return it to m_root and hide it.
	/// </summary>
	public  GameObject     m_towerRange;
	public  Transform      m_root;

    public  Button         m_btnSell;
    public  Text           m_txtSellPrice;

    /// <summary>
    /// The tower the popup acts on, set by init and cleared by on_btn_close and
    /// release_selected_tower; every button handler dereferences it.
    /// </summary>
    private Agent          m_selectedTower           = null;
    /// <summary>
    /// Refund for selling, computed in refresh_ui and paid out on the second click of the sell
    /// button.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_sellMoney;
    /// <summary>
    /// The button waiting for a confirming second click. It is shared by the upgrade, sell and
    /// skill buttons, so selecting one clears the check mark on whichever was selected before.
    /// </summary>
    private GameObject     m_selectedButton          = null;

    /// <summary>
    /// Lets the hardware back key close the popup the same way the close button does.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            on_btn_close();
        }
    }

	/// <summary>
	/// Returns the range preview to the popup's own root, so it does not stay a child of a tower's
	/// m_back and is not destroyed along with that tower. It also clears any pending selection, so
	/// a reopened popup starts with no button armed.
	/// </summary>
	void OnDisable()
	{
		m_towerRange.transform.SetParent(m_root, false);

        if (m_selectedButton)
        {
            m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
            m_selectedButton = null;
        }
    }

    /// <summary>
    /// Resets the selection before refreshing, so a click left armed for a previous tower cannot
    /// confirm an action on the new one.
    /// </summary>
    public void init(Agent one)
    {
        m_selectedTower = one;
        m_selectedButton = null;
        refresh_ui(); 
    }

    /// <summary>
    /// Rebuilds the popup for m_selectedTower in three cases decided by strNextTower. When it is
    /// null, both upgrade buttons and all skill buttons are hidden. When it has two entries, both
    /// buttons are shown as a branch. With any other length, only entry 0 is shown, at the centre
    /// slot.
    /// </summary>
    public void refresh_ui()
    {
        // switch
        m_changePatrolPos.SetActive(KgUnit.eTowerType.eTYPE_BARRACK == m_selectedTower.m_towerType);

        // project hide
        m_towerRange.transform.Find("spineArea").GetComponent<Spine.Unity.SkeletonAnimation>().skeleton.SetColor(new Color(0, 0.75f, 0, 1));
        // The preview stays hidden until an upgrade button is clicked once.
        m_towerRange.SetActive(false);

        // tower data parse
        string towerKey = m_selectedTower.m_strDataKey;
        _TowerData towerData = TowerInfoLoader.instance().get_data(towerKey);
        // When there is no data row, the method stops before any button is changed, so the buttons
        // keep whatever state they had from the previous tower.
        if (towerData.id == string.Empty)
        {
            Debug.Log("Error : tower setting error..");
            return;
        }

        // sell
        if (0 == KgGameLogic.instance().m_idxCurWave)
        {
            // Before the first wave, the refund is the buy price reduced by the same "buy_p"
            // discount that applies when buying. Example: nBuyGold 100 with buffs of "10" and "5"
            // gives reduce_p 0.15 and a reduction of (int)(15 + 0.5) = 15, so the refund is 85.
            // After that, the refund is the fixed nSellGold.
            m_sellMoney = towerData.nBuyGold;

            float reduce_p = 0.0f;
            // Price discounts are stored under the weapon name with "Cost" added. Stat buffs in
            // on_btn_upgrade use the plain weapon name instead.
            string buffKey = towerData.info.weapon + "Cost";
            if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(buffKey))
            {
                List<_UpgradeBuff> arrFunc = KgGameLogic.instance().m_dicUpgradeBuff[buffKey];

                for (int j = 0; j < arrFunc.Count; j++)
                {
                    if (true == arrFunc[j].dicStat.ContainsKey("buy_p"))
                    {
                        // The percentage strings are parsed with the invariant culture, so a
                        // decimal point in the data reads the same on every device locale. Several
                        // buffs add up.
                        reduce_p += ((float.Parse(arrFunc[j].dicStat["buy_p"][0], System.Globalization.CultureInfo.InvariantCulture)) * 0.01f);
                    }
                }
                // Adding 0.5 before the int cast rounds the discount to the nearest whole coin
                // instead of truncating it.
                m_sellMoney -= (int)(m_sellMoney * reduce_p + 0.5f);
            }
        }
        else
        {
            m_sellMoney = towerData.nSellGold;
        }
        // Shown with a leading plus sign, for example "+85", because selling adds gold.
        m_txtSellPrice.text = string.Format("+{0}", m_sellMoney);

        if (null == towerData.strNextTower)
        {
            m_btnUpgrade[0].gameObject.SetActive(false);
            m_btnUpgrade[1].gameObject.SetActive(false);

            for (int i = 0; i < m_btnSkill.Length; i++)
            {
                m_btnSkill[i].gameObject.SetActive(false);
            }
        }
        else if(2 == towerData.strNextTower.Length)
        {
            m_btnSkill[0].gameObject.SetActive(false);
            m_btnSkill[1].gameObject.SetActive(false);
            m_btnSkill[2].gameObject.SetActive(false);

            // Each target takes anchor slot i + 1, so the two-target layout uses slots 1 and 2 and
            // leaves slot 0 to the single-target case.
            for (int i = 0; i < 2; i++)
            {
                _TowerData nextTower = TowerInfoLoader.instance().get_data(towerData.strNextTower[i]);

                m_btnUpgrade[i].gameObject.SetActive(true);
                m_btnUpgrade[i].transform.localPosition = m_pos[i + 1].localPosition;

                // price
                CodeStage.AntiCheat.ObscuredTypes.ObscuredInt towerPrice = nextTower.nBuyGold;

                {
                    float reduce_p = 0.0f;
                    string buffKey = nextTower.info.weapon + "Cost";
                    if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(buffKey))
                    {
                        List<_UpgradeBuff> arrFunc = KgGameLogic.instance().m_dicUpgradeBuff[buffKey];

                        for (int j = 0; j < arrFunc.Count; j++)
                        {
                            if (true == arrFunc[j].dicStat.ContainsKey("buy_p"))
                            {
                                reduce_p += ((float.Parse(arrFunc[j].dicStat["buy_p"][0], System.Globalization.CultureInfo.InvariantCulture)) * 0.01f);
                            }
                        }
                        // The same rounded discount is used here as for the refund; on_btn_upgrade
                        // recomputes it at purchase time, so both must stay in sync.
                        towerPrice -= (int)(towerPrice * reduce_p + 0.5f);
                    }
                }

                m_txtUpgradePrice[i].text = towerPrice.ToString();

                // icon
                if (nextTower.strIcon == string.Empty)
                {
                    m_btnUpgrade[i].transform.Find("rawIcon").GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Upgrade", "/03_Icon/");
                }
                else
                {
                    m_btnUpgrade[i].transform.Find("rawIcon").GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", nextTower.strIcon, "/03_Icon/");
                }

                // A target is closed when the current stage lists its key in disableTower; a null
                // list closes nothing.
                bool bOpenNextTower = true;
                if (null != StageInfoLoader.instance().m_stage.disableTower)
                {
                    for (int j = 0; j < StageInfoLoader.instance().m_stage.disableTower.Length; j++)
                    {
                        if (StageInfoLoader.instance().m_stage.disableTower[j] == towerData.strNextTower[i])
                        {
                            bOpenNextTower = false;
                        }
                    }
                }

                // A target above the level's maximum grade, or one closed by the stage, gets the
                // lock overlay whatever the current gold. Otherwise it is only greyed out while
                // gold falls short of the discounted price.
                if ((nextTower.nGrade > KgGameLogic.instance().m_curLevelData.nMaxTowerGrade) || (!bOpenNextTower))
                {
                    m_btnUpgrade[i].interactable = false;
                    m_rawIcon[i].color = Color.gray;
                    m_btnUpgrade[i].transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.gray;
                    m_btnUpgrade[i].transform.Find("Raw_BG").GetComponent<RawImage>().color     = Color.gray;
                    m_rawLocked[i].gameObject.SetActive(true);
                }
                else
                {
                    m_rawLocked[i].gameObject.SetActive(false);

                    if (KgGameLogic.instance().get_game_gold() >= towerPrice)
                    {
                        m_btnUpgrade[i].interactable = true;
                        m_rawIcon[i].color = Color.white;
                        m_btnUpgrade[i].transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.white;
                        m_btnUpgrade[i].transform.Find("Raw_BG").GetComponent<RawImage>().color = Color.white;
                    }
                    else
                    {
                        m_btnUpgrade[i].interactable = false;
                        m_rawIcon[i].color = Color.gray;
                        m_btnUpgrade[i].transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.gray;
                        m_btnUpgrade[i].transform.Find("Raw_BG").GetComponent<RawImage>().color = Color.gray;
                    }
                }
            }
        }
        else
        {
            // The single-target button always uses the generic upgrade icon and ignores
            // nextTower.strIcon.
            m_btnUpgrade[0].transform.Find("rawIcon").GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Upgrade", "/03_Icon/");

            m_btnUpgrade[1].gameObject.SetActive(false);

            _TowerData nextTower = TowerInfoLoader.instance().get_data(towerData.strNextTower[0]);

            m_btnUpgrade[0].gameObject.SetActive(true);
            m_btnUpgrade[0].transform.localPosition = m_pos[0].localPosition;

            // price
            CodeStage.AntiCheat.ObscuredTypes.ObscuredInt towerPrice = nextTower.nBuyGold;

            {
                float reduce_p = 0.0f;
                string buffKey = nextTower.info.weapon + "Cost";
                if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(buffKey))
                {
                    List<_UpgradeBuff> arrFunc = KgGameLogic.instance().m_dicUpgradeBuff[buffKey];

                    for (int j = 0; j < arrFunc.Count; j++)
                    {
                        if (true == arrFunc[j].dicStat.ContainsKey("buy_p"))
                        {
                            reduce_p += ((float.Parse(arrFunc[j].dicStat["buy_p"][0], System.Globalization.CultureInfo.InvariantCulture)) * 0.01f);
                        }
                    }
                    towerPrice -= (int)(towerPrice * reduce_p + 0.5f);
                }
            }

            m_txtUpgradePrice[0].text = towerPrice.ToString();
            m_rawLocked[0].gameObject.SetActive(false);

            bool bOpenNextTower = true;
            if (null != StageInfoLoader.instance().m_stage.disableTower)
            {
                for (int j = 0; j < StageInfoLoader.instance().m_stage.disableTower.Length; j++)
                {
                    if (StageInfoLoader.instance().m_stage.disableTower[j] == towerData.strNextTower[0])
                    {
                        bOpenNextTower = false;
                    }
                }
            }

            // Besides the grade and stage rules, a target whose id equals the literal "CT_3" is
            // always locked in this single-target case.
            if ((nextTower.nGrade > KgGameLogic.instance().m_curLevelData.nMaxTowerGrade) || (!bOpenNextTower) || ("CT_3" == nextTower.id))
            {
                m_btnUpgrade[0].interactable = false;
                m_rawIcon[0].color = Color.gray;
                m_btnUpgrade[0].transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.gray;
                m_btnUpgrade[0].transform.Find("Raw_BG").GetComponent<RawImage>().color     = Color.gray;
                m_rawLocked[0].gameObject.SetActive(true);
            }
            else if (KgGameLogic.instance().get_game_gold() >= towerPrice)
            {
                m_btnUpgrade[0].interactable = true;
                m_rawIcon[0].color = Color.white;
                m_btnUpgrade[0].transform.Find("imgPriceBG").GetComponent<RawImage>().color   = Color.white;
                m_btnUpgrade[0].transform.Find("Raw_BG").GetComponent<RawImage>().color       = Color.white;
            }
            else
            {
                m_btnUpgrade[0].interactable = false;
                m_rawIcon[0].color  = Color.gray;
                m_btnUpgrade[0].transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.gray;
                m_btnUpgrade[0].transform.Find("Raw_BG").GetComponent<RawImage>().color     = Color.gray;
            }

            int i = 0;
            for (; i < m_btnSkill.Length; i++)
            {
                m_btnSkill[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Clears m_selectedTower before asking PopupManager to close, so callers that still need the
    /// tower must copy it into a local variable first, as the upgrade handler does.
    /// </summary>
    public void on_btn_close()
    {
        SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);

        if (m_selectedButton)
        {
            m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
        }
        m_selectedTower   = null;
        PopupManager.instance().on_close_one_popup();
    }

    /// <summary>
    /// On the first click, this marks the button, fills its card with the target's name,
    /// description and stats, and shows the target's range around the tower. On a second click of
    /// the same button, it charges the discounted price and replaces the tower.
    /// </summary>
    public void on_btn_upgrade(int _index)
    {
        SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);

        GameObject curButton = m_btnUpgrade[_index].gameObject;
        if (m_selectedButton != curButton)
        {
            if (m_selectedButton)
            {
                m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
            }

            m_selectedButton = curButton;
            Transform card = m_selectedButton.transform.Find("rawCheck");
            card.gameObject.SetActive(true);

            _TowerData now = TowerInfoLoader.instance().get_data(m_selectedTower.m_strDataKey);
            if (0 == now.id.Length)
                return;

            // upgrade tower
            string towerKey = now.strNextTower[_index];
            _TowerData one = TowerInfoLoader.instance().get_data(towerKey);
            if (0 == one.id.Length)
                return;

            // Only buffs with a negative skill value are applied here; they change the range used
            // both for the preview and for the "CT" radius text.
            _UnitCurStatRate statRateBuff = new _UnitCurStatRate();
            statRateBuff.clear();
            if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(one.info.weapon))
            {
                List<_UpgradeBuff> arrFunc = KgGameLogic.instance().m_dicUpgradeBuff[one.info.weapon];

                for (int j = 0; j < arrFunc.Count; j++)
                {
                    if (arrFunc[j].skill < 0)
                    {
                        statRateBuff.update_buff(arrFunc[j], towerKey);
                    }
                }
            }

            // Range = base + base × fAttackRangeP + fAttackRange. For example, a base of 100 with
            // 0.2 and 10 gives 130.
            float fCurAttackRange = one.info.arrSkills[0].mainTarget.fRx[0];
            fCurAttackRange += ((fCurAttackRange * statRateBuff.fAttackRangeP) + statRateBuff.fAttackRange);
            string strTowerInfo = LocalTextLoader.instance().get_string("tower_" + towerKey + ".info");

            // The first two characters of the target id decide which stats fill the placeholders
            // of the localized info string. The "BT" case reads fighter stats from the row "war"
            // plus the target's grade.
            string towerId = one.id.Substring(0, 2);
            if ("AT" == towerId)
            {
                card.Find("Tower_Ex/TMP_Title").GetComponent<TMPro.TextMeshProUGUI>().text = LocalTextLoader.instance().get_string("tower_" + towerKey + ".name");
                card.Find("Tower_Ex/Desc").GetComponent<Text>().text = LocalTextLoader.instance().get_string("tower_" + towerKey + ".desc");
                card.Find("Tower_Ex/TMP_Info").GetComponent<TMPro.TextMeshProUGUI>().text = string.Format(strTowerInfo, one.stat.fAp[0], one.info.arrSkills[0].fCoolTime);
            }
            else if ("BT" == towerId)
            {
                card.Find("Tower_Ex/TMP_Title").GetComponent<TMPro.TextMeshProUGUI>().text = LocalTextLoader.instance().get_string("tower_" + towerKey + ".name");
                card.Find("Tower_Ex/Desc").GetComponent<Text>().text = LocalTextLoader.instance().get_string("tower_" + towerKey + ".desc");

                _Fighter data = FighterInfoLoader.instance().get_data("war" + one.nGrade);
                card.Find("Tower_Ex/TMP_Info").GetComponent<TMPro.TextMeshProUGUI>().text = string.Format(strTowerInfo, data.stat.fHp[0], data.stat.fAp[0], data.stat.fDp[0]);
            }
            else if ("CT" == towerId)
            {
                card.Find("Tower_Ex/TMP_Title").GetComponent<TMPro.TextMeshProUGUI>().text = LocalTextLoader.instance().get_string("tower_" + towerKey + ".name");
                card.Find("Tower_Ex/Desc").GetComponent<Text>().text = LocalTextLoader.instance().get_string("tower_" + towerKey + ".desc");

                string strRadius = "0";
                // When the first skill has no bullet, the shown radius is the buffed attack range.
                // Otherwise it is the raw "radius" parameter of that bullet's function, without
                // buffs.
                if (null == one.info.arrSkills[0].bullet)
                {
                    strRadius = string.Format("{0}", fCurAttackRange);
                }
                else
                {
                    strRadius = one.info.arrSkills[0].funcs[one.info.arrSkills[0].bullet].param["radius"][0];
                }
                card.Find("Tower_Ex/TMP_Info").GetComponent<TMPro.TextMeshProUGUI>().text = string.Format(strTowerInfo, one.stat.fAp[0], one.info.arrSkills[0].fCoolTime, strRadius);
            }
            else if ("MT" == towerId)
            {
                card.Find("Tower_Ex/TMP_Title").GetComponent<TMPro.TextMeshProUGUI>().text = LocalTextLoader.instance().get_string("tower_" + towerKey + ".name");
                card.Find("Tower_Ex/Desc").GetComponent<Text>().text = LocalTextLoader.instance().get_string("tower_" + towerKey + ".desc");
                card.Find("Tower_Ex/TMP_Info").GetComponent<TMPro.TextMeshProUGUI>().text = string.Format(strTowerInfo, one.stat.fMap[0], one.info.arrSkills[0].fCoolTime);
            }

            m_towerRange.transform.SetParent(m_selectedTower.m_back, false);
            RectTransform dst = (RectTransform)m_towerRange.transform;
            // The preview art is scaled so that a range of 200 maps to scale 1; for example, 130
            // gives 0.65. The z scale is zero.
            dst.localScale = new Vector3(fCurAttackRange / 200.0f, fCurAttackRange / 200.0f, 0);

            // Placed at the tower's "imgArea" child in world space after reparenting, so its local
            // position under m_back does not matter.
            dst.position = m_selectedTower.transform.Find("imgArea").position;
            m_towerRange.SetActive(true);
        }
        else
        {
            m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);

            // The tower is copied before on_btn_close clears m_selectedTower; the popup closes
            // even when the upgrade later fails the gold check.
            Agent oldTower = m_selectedTower;
            on_btn_close();

            
            _TowerData oldData = TowerInfoLoader.instance().get_data(oldTower.m_strDataKey);

            if (0 == oldData.id.Length)
                return;

            _TowerData one = TowerInfoLoader.instance().get_data(oldData.strNextTower[_index]);

            if (0 == one.id.Length)
                return;


            // The price is recomputed here rather than read from refresh_ui, so the amount charged
            // matches the current buffs. A grey, non-interactable button cannot get here, but the
            // gold is still checked again.
            CodeStage.AntiCheat.ObscuredTypes.ObscuredInt towerPrice = one.nBuyGold;
            float reduce_p = 0.0f;
            string buffKey = one.info.weapon + "Cost";
            if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(buffKey))
            {
                List<_UpgradeBuff> arrFunc = KgGameLogic.instance().m_dicUpgradeBuff[buffKey];

                for (int j = 0; j < arrFunc.Count; j++)
                {
                    if (true == arrFunc[j].dicStat.ContainsKey("buy_p"))
                    {
                        reduce_p += ((float.Parse(arrFunc[j].dicStat["buy_p"][0], System.Globalization.CultureInfo.InvariantCulture)) * 0.01f);
                    }
                }
                towerPrice -= (int)(towerPrice * reduce_p + 0.5f);
            }

            if (KgGameLogic.instance().get_game_gold() >= towerPrice)
            {
                KgGameLogic.instance().update_gold(KgGameLogic.instance().get_game_gold() - towerPrice);

                // The site button, rally position, world position and site id are read before the
                // old tower is deactivated. build_tower receives them, together with the old
                // tower, to place the replacement in the same slot.
                Button tmpSite = oldTower.m_btnSite;
                Vector3 vStandby = oldTower.m_vStandByPos;
                Vector3 vPos = oldTower.transform.position;
                int site_id = oldTower.get_id_site();

                oldTower.gameObject.SetActive(false);
                KgGameLogic.instance().build_tower(one.id, vPos, vStandby, tmpSite, site_id, oldTower);
                oldTower.StopAllCoroutines();
                // Unity's Destroy only takes effect at the end of the frame, so build_tower above
                // could still read the old tower's components.
                Destroy(oldTower.gameObject);
            }
        }
    }


    /// <summary>
    /// The second click frees the build site, showing its "Par_Site" effect if present. It then
    /// destroys the tower and adds the refund stored by refresh_ui. The click sound differs between
    /// the two clicks.
    /// </summary>
    public void on_btn_sell()
    {
        GameObject curButton = m_btnSell.gameObject;
        if (m_selectedButton != curButton)
        {
            if (m_selectedButton)
            {
                m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
            }

            
            m_selectedButton = curButton;
            m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(true);

            SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);
        }
        else
        {
            m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);

            // back
            SoundPool.instance().play_sound("ingame_tower_sell", null, 1.0f);
            m_selectedTower.m_btnSite.enabled = true;
            Transform blink = m_selectedTower.m_btnSite.transform.Find("Par_Site");
            if (blink != null)
            {
                blink.gameObject.SetActive(true);
            }
            m_selectedTower.StopAllCoroutines();
            Destroy(m_selectedTower.gameObject);
            KgGameLogic.instance().update_gold(KgGameLogic.instance().get_game_gold() + m_sellMoney);
            on_btn_close();
        }
    }

    public void on_btn_reset_stand_by_pos()
    {
        SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);

        if (m_selectedButton)
        {
            m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
        }
        // The popup closes first and the touch mode changes 0.1 s later, so the tap that pressed
        // this button is not taken as the new rally point.
        PopupManager.instance().on_close_one_popup();
        Invoke("wait_input_new_standbypos", 0.1f);
    }

    public void on_btn_skill_upgrade_3()
    {
        on_btn_skill_upgrade(3);
    }
    public void on_btn_skill_upgrade_2()
    {
        on_btn_skill_upgrade(2);
    }
    public void on_btn_skill_upgrade_1()
    {
        on_btn_skill_upgrade(1);
    }
    /// <summary>
    /// skill_id runs from 1 to 3, matching the three public wrappers, and selects
    /// m_btnSkill[skill_id - 1]. On the second click, the upgrade is refused silently when the
    /// tower has fewer open skills than skill_id, the skill is at its maximum level, or gold is
    /// short.
    /// </summary>
    private void on_btn_skill_upgrade(int skill_id)
    {
        SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);

        int skillIndex = skill_id - 1;
        GameObject curButton = m_btnSkill[skillIndex].gameObject;
        if (m_selectedButton != curButton)
        {
            if (m_selectedButton)
            {
                m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
            }

            m_selectedButton = curButton;
            Transform card = m_selectedButton.transform.Find("rawCheck");
            card.gameObject.SetActive(true);

            _TowerData towerData = TowerInfoLoader.instance().get_data(m_selectedTower.m_strDataKey);
            if (0 == towerData.id.Length)
                return;
        }
        else
        {
            m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);

            // upgrade tower
            Agent oldTower = m_selectedTower;
            _TowerData towerData = TowerInfoLoader.instance().get_data(oldTower.m_strDataKey);
            if (0 == towerData.id.Length || oldTower.m_unitInfo.arrOpenSkillLevel.Length < skill_id)
                return;

            // arrOpenSkill maps the button slot to an index in arrSkills. For example, skill_id 2
            // reads slot 1, and if that holds 4, the level and price come from arrSkills[4].
            int openIndex = oldTower.m_unitInfo.arrOpenSkill[skillIndex];
            int curLevel = oldTower.m_unitInfo.arrOpenSkillLevel[skillIndex];

            if (towerData.info.arrSkills[openIndex].maxLevel <= curLevel)
                return;

            // apply skill level
            int nUpPrice = towerData.info.arrSkills[openIndex].price;
            if (KgGameLogic.instance().get_game_gold() < nUpPrice)
                return;
            KgGameLogic.instance().update_gold(KgGameLogic.instance().get_game_gold() - nUpPrice);

            oldTower.m_unitInfo.arrOpenSkillLevel[skillIndex]++;
            // The new level is written both to the per-slot counter and to the skill entry, and
            // add_passive_skill then applies it to the tower.
            oldTower.m_unitInfo.arrSkills[openIndex].level = oldTower.m_unitInfo.arrOpenSkillLevel[skillIndex];
            oldTower.add_passive_skill(openIndex);

            m_selectedTower.on_cancel_reset_stand_by_pos();
            on_btn_close();
        }
    }

    /// <summary>
    /// Called by Invoke from on_btn_reset_stand_by_pos; it puts the game into rally-point touch
    /// mode and lets the tower show its rally-point prompt.
    /// </summary>
    void    wait_input_new_standbypos()
    {
        KgGameLogic.instance().set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS);
        m_selectedTower.on_ready_reset_stand_by_pos();
    }

    public void on_btn_cancel_reset_stand_by_pos()
    {
        SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);
        KgGameLogic.instance().set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
            m_selectedTower.on_cancel_reset_stand_by_pos();
    }

    /// <summary>
    /// Used from outside the popup to let go of the tower. Any pending touch mode, such as a
    /// rally-point wait, is cancelled first so the next tap is not taken for the released tower.
    /// </summary>
    public  void    release_selected_tower()
    {
        if(m_selectedTower)
        {
            if (KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE != KgGameLogic.instance().get_touch_mode())
            {
                KgGameLogic.instance().on_touch_cancel();
            }

            m_selectedTower.on_cancel_reset_stand_by_pos();
            m_selectedTower = null;
        }
    }
}
