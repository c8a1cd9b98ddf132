/*
 * Runs an upgrade screen with two modes, tower and unit, chosen by m_isTower. Each mode has
 * MenuUpgradeUnit rows whose skill buttons feed one detail panel. Start waits a frame, then
 * init_ui fills the material counters and the rows and selects a first skill. on_btn_select_skill
 * records the pick for each mode and draws the panel's cost and buff text. The upgrade buttons
 * spend gold plus an item or stars, store the new level and call update_ui. update_ui refreshes
 * the counters and, when forced or when the mode changed, redraws rows and panel a frame later in
 * co_update_ui.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopupUpgradeRoom : PopupBase
{
    public TextMeshProUGUI m_textStar;
    public TextMeshProUGUI m_textGold;
    public TextMeshProUGUI m_textGems;
    /// <summary>
    /// Decides which panel, row set and stored selection every refresh and selection uses. Start
    /// sets it to true, and update_ui compares it with m_isPrevTower.
    /// </summary>
    public bool m_isTower { get; set; }
    /// <summary>
    /// Keys into UpgradeInfoLoader's tower table, read by index for each entry of m_upgradeTowers.
    /// It must be at least as long as m_upgradeTowers.
    /// </summary>
    public string[] m_towers;

    public MenuUpgradeUnit[] m_upgradeTowers;

    /// <summary>
    /// Keys into UpgradeInfoLoader's unit table, read by index for each entry of m_upgradeUnits. It
    /// must be at least as long as m_upgradeUnits.
    /// </summary>
    public string[] m_units;

    public MenuUpgradeUnit[] m_upgradeUnits;

    public TextMeshProUGUI m_towerSkillName;
    public RawImage m_towerSkillIcon;
    public GameObject m_towerSkillBGEff;
    public SkeletonGraphic m_towerUpgradeEff;
    public TextMeshProUGUI m_towerSkillDesc;
    public TextMeshProUGUI m_towerSkillBuff;
    public GameObject m_towerCash;
    public RawImage m_towerCashIcon;
    public TextMeshProUGUI m_towerSkillCash;
    public GameObject m_towerGold;
    public RawImage m_towerGoldIcon;
    public TextMeshProUGUI m_towerSkillGold;
    public Button m_towerUpgrade;

    public TextMeshProUGUI m_unitSkillName;
    public RawImage m_unitSkillIcon;
    public GameObject m_unitSkillBGEff;
    public SkeletonGraphic m_unitUpgradeEff;
    public TextMeshProUGUI m_unitSkillDesc;
    public TextMeshProUGUI m_unitSkillBuff;
    public GameObject m_unitCash;
    public RawImage m_unitCashIcon;
    public TextMeshProUGUI m_unitSkillCash;
    public GameObject m_unitGold;
    public RawImage m_unitGoldIcon;
    public TextMeshProUGUI m_unitSkillGold;
    public Button m_unitUpgrade;
    public GameObject m_unitBody;

    public Button m_btnNeedItem;
    public RawImage m_needItemIcon;
    public TextMeshProUGUI m_needItemCount;
    public Button m_btnNeedItem2;
    public RawImage m_needItem2Icon;
    public TextMeshProUGUI m_needItem2Count;

    public Button m_btnNeedItem3;
    public RawImage m_needItem3Icon;
    public TextMeshProUGUI m_needItem3Count;

    public Button m_btnNeedItem4;
    public RawImage m_needItem4Icon;
    public TextMeshProUGUI m_needItem4Count;

    #region private
    /// <summary>
    /// The skill whose panel is on screen. m_selectedTowerSkill and m_selectedUnitSkill keep the
    /// last pick of each mode, so co_update_ui can restore it on a mode switch.
    /// </summary>
    MenuUpgradeSkill m_selectedSkill;
    MenuUpgradeSkill m_selectedTowerSkill;
    MenuUpgradeSkill m_selectedUnitSkill;

    protected static int[] s_expGapPerLevel = new int[] { 100, 200, 300, 500, 800, 1000, 1500, 2000, 2500 };
    /// <summary>
    /// Running total of the gap table: 100, then 100 + 200 = 300, then 300 + 300 = 600, and so on
    /// up to 8900.
    /// </summary>
    protected static int[] s_expPerLevel = new int[] { 100, 300, 600, 1100, 1900, 2900, 4400, 6400, 8900 };

    /// <summary>
    /// Mode last drawn by update_ui. It starts as tower to match Start, so an unforced update_ui in
    /// tower mode refreshes only the counters.
    /// </summary>
    bool m_isPrevTower = true;
    #endregion private

    protected void Awake()
    {
    }

    protected IEnumerator Start()
    {
        // The mode is set before the one-frame wait, so a selection made during that frame goes
        // through the tower branch. init_ui runs only on the next frame.
        m_isTower = true;
        
        yield return null;

        init_ui();
    }

    public void OnEnable()
    {
        // On the first enable nothing is selected yet, so this is skipped. On later enables the
        // current panel is redrawn, so its costs and button state match current gold, stars and
        // items.
        if (m_selectedSkill)
        {
            if (m_isTower)
            {
                update_tower_skill_info();
            }
            else
            {
                update_unit_skill_info();
            }
        }
    }

    public void OnDisable()
    {
    }

    public void init_ui()
    {
        // Draws the four material counters, ids 1 to 4 of type Material, each with its icon and
        // the player's count. Both update_ui overloads repeat this block.
        _ItemInfo _info = ItemInfoLoader.instance().find_item_by_id(1, "Material");
        m_needItemIcon.texture = BundleManager.instance().load_resource<Texture>
            (("image"), _info.strPicFile, "/03_Item/");

        ItemUserData _data = DataManager.instance().m_userData.find_item(1, "Material", true);
        m_needItemCount.text = _data.cnt.ToString();

        _info = ItemInfoLoader.instance().find_item_by_id(2, "Material");
        m_needItem2Icon.texture = BundleManager.instance().load_resource<Texture>
            (("image"), _info.strPicFile, "/03_Item/");

        _data = DataManager.instance().m_userData.find_item(2, "Material", true);
        m_needItem2Count.text = _data.cnt.ToString();

        _info = ItemInfoLoader.instance().find_item_by_id(3, "Material");
        m_needItem3Icon.texture = BundleManager.instance().load_resource<Texture>
            (("image"), _info.strPicFile, "/03_Item/");

        _data = DataManager.instance().m_userData.find_item(3, "Material", true);
        m_needItem3Count.text = _data.cnt.ToString();

        _info = ItemInfoLoader.instance().find_item_by_id(4, "Material");
        m_needItem4Icon.texture = BundleManager.instance().load_resource<Texture>
            (("image"), _info.strPicFile, "/03_Item/");

        _data = DataManager.instance().m_userData.find_item(4, "Material", true);
        m_needItem4Count.text = _data.cnt.ToString();

        // Units are set up before towers. m_isTower is already true, so both first picks go
        // through the tower branch of on_btn_select_skill, and the tower pick, made last, stays
        // selected. m_selectedUnitSkill stays null until a unit skill is picked, so co_update_ui
        // falls back to the first unit slot.
        init_unit();
        init_tower();
    }

    void init_tower()
    {
        for (int i = 0; i < m_upgradeTowers.Length; ++i)
        {
            m_upgradeTowers[i].init_info(UpgradeInfoLoader.instance().m_upgradeTower[m_towers[i]]);
        }

        // Selects the first further slot of the first row, not its base slot.
        on_btn_select_skill(m_upgradeTowers[0].m_upgradeSkills[0]);
    }

    void init_unit()
    {
        for (int i = 0; i < m_upgradeUnits.Length; ++i)
        {
            m_upgradeUnits[i].init_info(UpgradeInfoLoader.instance().m_upgradeUnit[m_units[i]]);
        }

        on_btn_select_skill(m_upgradeUnits[0].m_upgradeSkills[0]);
    }

    // 타워 스킬 업그레이드 
    public void on_btn_tower_upgrade()
    {
        if (m_selectedSkill == null)
        {
            return;
        }

        bool _success = false;
        // The cost is read from levels[m_level], the entry for the next level.
        // update_tower_skill_info disables the button once m_level reaches levels.Count, which
        // keeps this index in range for presses on the button.
        int curlevel = m_selectedSkill.m_level;

        _UpgradeLevel data = m_selectedSkill.m_upgradeSkill.levels[curlevel];
        // Skill id 0 is paid with gold plus the first entry of needItems, if there is one. Every
        // other id is paid with gold plus data.gateStone taken from curStar.
        if (m_selectedSkill.m_upgradeSkill.id == 0)
        {
            bool _hasItem = true;
            if (data.needItems.Count > 0)
            {
                _UpgradeNeedItem item = data.needItems[0];
                ItemUserData _data = DataManager.instance().m_userData.find_item(item.id, item.type, true);
                // The item is removed only when both the count and the gold are enough. That is
                // the same test that sets _success below, so a failed attempt takes nothing.
                if (_data.cnt < item.amount)
                {
                    _hasItem = false;
                }
                else if (data.money <= Globals.instance().curGold)
                {
                    DataManager.instance().m_userData.delete_item(_data, (int)item.amount);
                }
            }

            _success = _hasItem && (data.money <= Globals.instance().curGold);

            if (_success)
            {
                // The old amount is captured before subtracting so the label can tween from it.
                // Example: curGold 1200 and money 500 leave 700, and the label counts from 1200
                // down to 700 over 0.3 seconds.
                int gold = (int)Globals.instance().curGold;
                Globals.instance().curGold -= data.money;
                Helper.tween_number(m_textGold, gold, (int)Globals.instance().curGold, 0.3f);
            }
        }
        else
        {
            // Example: gateStone 3 and money 500, with curStar 5 and curGold 1200, succeed and
            // leave 2 stars and 700 gold. With curStar 2, nothing is spent.
            _success = (data.gateStone <= Globals.instance().curStar) &&
                       (data.money <= Globals.instance().curGold);

            if (_success)
            {
                int star = (int)Globals.instance().curStar;
                Globals.instance().curStar -= data.gateStone;

                int gold = (int)Globals.instance().curGold;
                Globals.instance().curGold -= data.money;
                Helper.tween_number(m_textGold, gold, (int)Globals.instance().curGold, 0.3f);
                Helper.tween_number(m_textStar, star, (int)Globals.instance().curStar, 0.3f);
            }
        }

        // A paid upgrade stores the new level and saves it; the panel refresh below reads it back
        // through the skill buttons.
        if (_success)
        {
            DataManager.instance().add_upgrade_user_data(m_selectedSkill.m_upgradeSkill.id, m_selectedSkill.m_type, curlevel + 1);
            DataManager.instance().save_etc_data6();
            m_towerUpgradeEff.AnimationState.SetAnimation(0, "play", false);
        }

        // Forced, so rows and panel are redrawn even though the mode has not changed. _success
        // turns on the panel's background effect.
        update_ui(true, _success);
    }

    // 유닛 스킬 업그레이드
    public void on_btn_unit_upgrade()
    {
        if (m_selectedSkill == null)
        {
            return;
        }

        bool _success = false;
        // Same payment rules and order as on_btn_tower_upgrade: cost from levels[m_level], item
        // path for id 0, stars for other ids. Only the effect animation targets the unit panel.
        int curlevel = m_selectedSkill.m_level;

        _UpgradeLevel data = m_selectedSkill.m_upgradeSkill.levels[curlevel];
        if (m_selectedSkill.m_upgradeSkill.id == 0)
        {
            bool _hasItem = true;
            if (data.needItems.Count > 0)
            {
                _UpgradeNeedItem item = data.needItems[0];
                ItemUserData _data = DataManager.instance().m_userData.find_item(item.id, item.type, true);
                if (_data.cnt < item.amount)
                {
                    _hasItem = false;
                }
                else if (data.money <= Globals.instance().curGold)
                {
                    DataManager.instance().m_userData.delete_item(_data, (int)item.amount);
                }
            }

            _success = _hasItem && (data.money <= Globals.instance().curGold);

            if (_success)
            {
                int gold = (int)Globals.instance().curGold;
                Globals.instance().curGold -= data.money;
                Helper.tween_number(m_textGold, gold, (int)Globals.instance().curGold, 0.3f);
            }
        }
        else
        {
            _success = (data.gateStone <= Globals.instance().curStar) &&
                       (data.money <= Globals.instance().curGold);

            if (_success)
            {
                int star = (int)Globals.instance().curStar;
                Globals.instance().curStar -= data.gateStone;

                int gold = (int)Globals.instance().curGold;
                Globals.instance().curGold -= data.money;
                Helper.tween_number(m_textGold, gold, (int)Globals.instance().curGold, 0.3f);
                Helper.tween_number(m_textStar, star, (int)Globals.instance().curStar, 0.3f);
            }
        }

        if (_success)
        {
            DataManager.instance().add_upgrade_user_data(m_selectedSkill.m_upgradeSkill.id, m_selectedSkill.m_type, curlevel + 1);
            DataManager.instance().save_etc_data6();
            m_unitUpgradeEff.AnimationState.SetAnimation(0, "play", false);
        }

        // Forced redraw. After the one-frame wait, the unit rows read back the level just stored.
        update_ui(true, _success);
    }


    // 타워 or 유닛 토글버튼 클릭시 호출
    public void on_btn_select_type(Toggle _toggle)
    {
    }

    // 스킬 정보창에 스킬 정보 표시
    public void on_btn_select_skill(MenuUpgradeSkill _upgradeSkill)
    {
        // The previous pick is unselected first, whichever mode it came from.
        if (m_selectedSkill)
        {
            m_selectedSkill.on_unselected();
        }

        m_selectedSkill = _upgradeSkill;

        // The pick is also stored for its mode, so co_update_ui can restore it when the player
        // returns to that mode.
        if (m_isTower)
        {
            m_selectedTowerSkill = _upgradeSkill;
            update_tower_skill_info();
        }
        else
        {
            m_selectedUnitSkill = _upgradeSkill;
            update_unit_skill_info();
        }

        m_selectedSkill.on_selected();
    }

    // 타워 스킬 정보창 수정
    private void update_tower_skill_info(bool _effOn = false)
    {
        m_towerSkillBGEff.SetActive(_effOn);

        int curlevel = m_selectedSkill.m_level;
        // Localized keys are built from type and id. For type T and skill id 2, the panel reads
        // T_Skill2.name, T_Skill2.desc and T_Skill2.buff.
        string _skillText = m_selectedSkill.m_type + "_Skill" + m_selectedSkill.m_upgradeSkill.id;

        m_towerSkillName.text = LocalTextLoader.instance().get_string(_skillText + ".name");
        m_towerSkillDesc.text = LocalTextLoader.instance().get_string(_skillText + ".desc");

        m_towerSkillIcon.texture = BundleManager.instance().load_resource<Texture>
            (("image"), m_selectedSkill.m_upgradeSkill.icon, "/03_Skill/");

        // m_level counts the upgrades done, so a value below levels.Count still has a next step
        // whose cost is shown. At levels.Count the skill is maxed and the else branch runs.
        if (m_selectedSkill.m_upgradeSkill.levels.Count > curlevel)
        {
            m_towerCash.SetActive(true);
            m_towerGold.SetActive(true);

            // Rich text: the current value in small gray text above the next value in normal text.
            string _fstring = "<size=16><color=#808080>{0}</color></size>\n{1}";

            _UpgradeLevel _level = m_selectedSkill.m_upgradeSkill.levels[curlevel];
            if (_level.value != string.Empty)
            {
                float _prevValue = 0f;
                if (curlevel > 0)
                {
                    // Values are stored as strings and parsed with the invariant culture, so a
                    // decimal point reads the same under any device locale. Example: at m_level 2,
                    // with values "10" and "15" for levels 1 and 2 and a buff format "+{0}%", the
                    // panel shows +10% in gray above +15%. At m_level 0 the gray value is 0.
                    _prevValue = float.Parse(m_selectedSkill.m_upgradeSkill.levels[curlevel - 1].value, System.Globalization.CultureInfo.InvariantCulture);
                }

                float _curValue = float.Parse(_level.value, System.Globalization.CultureInfo.InvariantCulture);

                var _desc = LocalTextLoader.instance().get_string(_skillText + ".buff");
                m_towerSkillBuff.text = string.Format(_fstring, string.Format(_desc, _prevValue), string.Format(_desc, _curValue));
            }
            else
            {
                m_towerSkillBuff.text = string.Empty;
            }

            // Skill id 0 shows the item cost path, and every other id shows gate stones checked
            // against curStar, matching the split in on_btn_tower_upgrade.
            if (m_selectedSkill.m_upgradeSkill.id == 0)
            {
                bool _hasItem = true;
                if (_level.needItems.Count > 0)
                {
                    _UpgradeNeedItem item = _level.needItems[0];
                    _ItemInfo _info = ItemInfoLoader.instance().find_item_by_id(item.id, item.type);

                    m_towerCashIcon.texture = BundleManager.instance().load_resource<Texture>(("image"), _info.strPicFile, "/03_Item/");
                    // Material icons are sized 64 by 64. Other item types and the gate stone are
                    // sized 51 by 60.
                    if (item.type == "Material")
                    {
                        m_towerCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(64, 64);
                    }
                    else
                    {
                        m_towerCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(51, 60);
                    }
                    m_towerSkillCash.text = item.amount.ToString();

                    ItemUserData _data = DataManager.instance().m_userData.find_item(item.id, item.type, true);
                    if (_data.cnt < item.amount)
                    {
                        _hasItem = false;
                    }
                }
                else
                {
                    // With no required item, the cost slot shows the gate stone icon with a cost
                    // of 0.
                    m_towerCashIcon.texture = BundleManager.instance().load_resource<Texture>(("image"), "Icon_GateStone", "/03_Item/");
                    m_towerCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(51, 60);
                    m_towerSkillCash.text = "0";
                }

                m_towerSkillGold.text = _level.money.ToString();

                // Same test that on_btn_tower_upgrade uses for _success with skill id 0, so as of
                // this redraw the button is enabled exactly when the upgrade would be paid.
                m_towerUpgrade.interactable = _hasItem &&
                    (_level.money <= Globals.instance().curGold);
            }
            else
            {
                m_towerCashIcon.texture = BundleManager.instance().load_resource<Texture>(("image"), "Icon_GateStone", "/03_Item/");
                m_towerCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(51, 60);
                m_towerSkillCash.text = _level.gateStone.ToString();
                m_towerSkillGold.text = _level.money.ToString();

                // Same star and gold test as the upgrade's else branch.
                m_towerUpgrade.interactable = (_level.gateStone <= Globals.instance().curStar) &&
                                              (_level.money <= Globals.instance().curGold);
            }
        }
        else
        {
            m_towerCash.SetActive(false);
            m_towerGold.SetActive(false);

            // Maxed skill: only the final level's value is shown, with no gray previous value, and
            // the button is disabled.
            _UpgradeLevel _level = m_selectedSkill.m_upgradeSkill.levels[m_selectedSkill.m_upgradeSkill.levels.Count - 1];
            if (_level.value != string.Empty)
            {
                float _curValue = float.Parse(_level.value, System.Globalization.CultureInfo.InvariantCulture);

                var _desc = LocalTextLoader.instance().get_string(_skillText + ".buff");
                m_towerSkillBuff.text = string.Format(_desc, _curValue);
            }
            else
            {
                m_towerSkillBuff.text = string.Empty;
            }

            m_towerUpgrade.interactable = false;
        }

        // The tint follows interactable, which each path above sets.
        if (m_towerUpgrade.interactable)
        {
            m_towerUpgrade.GetComponent<Image>().color = Color.white;
        }
        else
        {
            m_towerUpgrade.GetComponent<Image>().color = Color.gray;
        }
    }

    // 유닛 스킬 정보창 수정
    private void update_unit_skill_info(bool _effOn = false)
    {
        m_unitSkillBGEff.SetActive(_effOn);

        // Same layout and rules as update_tower_skill_info, written to the unit panel fields. The
        // only difference is the gray value at m_level 0.
        int curlevel = m_selectedSkill.m_level;
        string _skillText = m_selectedSkill.m_type + "_Skill" + m_selectedSkill.m_upgradeSkill.id;

        m_unitSkillName.text = LocalTextLoader.instance().get_string(_skillText + ".name");
        m_unitSkillDesc.text = LocalTextLoader.instance().get_string(_skillText + ".desc");

        m_unitSkillIcon.texture = BundleManager.instance().load_resource<Texture>
            (("image"), m_selectedSkill.m_upgradeSkill.icon, "/03_Skill/");

        if (m_selectedSkill.m_upgradeSkill.levels.Count > curlevel)
        {
            m_unitCash.SetActive(true);
            m_unitGold.SetActive(true);

            string _fstring = "<size=16><color=#808080>{0}</color></size>\n{1}";

            _UpgradeLevel _level = m_selectedSkill.m_upgradeSkill.levels[curlevel];
            if (_level.value != string.Empty)
            {
                float _prevValue = 0f;
                if (curlevel > 0)
                {
                    _prevValue = float.Parse(m_selectedSkill.m_upgradeSkill.levels[curlevel - 1].value, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    // At m_level 0 the gray value comes from the level's prev field instead of 0.
                    _prevValue = _level.prev;
                }

                float _curValue = float.Parse(_level.value, System.Globalization.CultureInfo.InvariantCulture);

                var _desc = LocalTextLoader.instance().get_string(_skillText + ".buff");
                m_unitSkillBuff.text = string.Format(_fstring, string.Format(_desc, _prevValue), string.Format(_desc, _curValue));
            }
            else
            {
                m_unitSkillBuff.text = string.Empty;
            }

            if (m_selectedSkill.m_upgradeSkill.id == 0)
            {
                bool _hasItem = true;
                if (_level.needItems.Count > 0)
                {
                    _UpgradeNeedItem item = _level.needItems[0];
                    _ItemInfo _info = ItemInfoLoader.instance().find_item_by_id(item.id, item.type);

                    m_unitCashIcon.texture = BundleManager.instance().load_resource<Texture>(("image"), _info.strPicFile, "/03_Item/");
                    if (item.type == "Material")
                    {
                        m_unitCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(64, 64);
                    }
                    else
                    {
                        m_unitCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(51, 60);
                    }
                    m_unitSkillCash.text = item.amount.ToString();

                    ItemUserData _data = DataManager.instance().m_userData.find_item(item.id, item.type, true);
                    if (_data.cnt < item.amount)
                    {
                        _hasItem = false;
                    }
                }
                else
                {
                    m_unitCashIcon.texture = BundleManager.instance().load_resource<Texture>(("image"), "Icon_GateStone", "/03_Item/");
                    m_unitCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(51, 60);
                    m_unitSkillCash.text = "0";
                }

                m_unitSkillGold.text = _level.money.ToString();

                m_unitUpgrade.interactable = _hasItem &&
                    (_level.money <= Globals.instance().curGold);
            }
            else
            {
                m_unitCashIcon.texture = BundleManager.instance().load_resource<Texture>(("image"), "Icon_GateStone", "/03_Item/");
                m_unitCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(51, 60);
                m_unitSkillCash.text = _level.gateStone.ToString();
                m_unitSkillGold.text = _level.money.ToString();

                m_unitUpgrade.interactable = (_level.gateStone <= Globals.instance().curStar) &&
                                             (_level.money <= Globals.instance().curGold);
            }
        }
        else
        {
            m_unitCash.SetActive(false);
            m_unitGold.SetActive(false);

            _UpgradeLevel _level = m_selectedSkill.m_upgradeSkill.levels[m_selectedSkill.m_upgradeSkill.levels.Count - 1];
            if (_level.value != string.Empty)
            {
                float _curValue = float.Parse(_level.value, System.Globalization.CultureInfo.InvariantCulture);

                var _desc = LocalTextLoader.instance().get_string(_skillText + ".buff");
                m_unitSkillBuff.text = string.Format(_desc, _curValue);
            }
            else
            {
                m_unitSkillBuff.text = string.Empty;
            }

            m_unitUpgrade.interactable = false;
        }

        if (m_unitUpgrade.interactable)
        {
            m_unitUpgrade.GetComponent<Image>().color = Color.white;
        }
        else
        {
            m_unitUpgrade.GetComponent<Image>().color = Color.gray;
        }
    }

    /// <summary>
    /// Both overloads refresh the four material counters on every call, because upgrades can
    /// consume material. Rows and panel are rebuilt only when forced or when m_isTower differs from
    /// the mode last drawn.
    /// </summary>
    public void update_ui(bool _byForce = false)
    {
        {
            _ItemInfo _info = ItemInfoLoader.instance().find_item_by_id(1, "Material");
            m_needItemIcon.texture = BundleManager.instance().load_resource<Texture>
                (("image"), _info.strPicFile, "/03_Item/");

            ItemUserData _data = DataManager.instance().m_userData.find_item(1, "Material", true);
            m_needItemCount.text = _data.cnt.ToString();

            _info = ItemInfoLoader.instance().find_item_by_id(2, "Material");
            m_needItem2Icon.texture = BundleManager.instance().load_resource<Texture>
                (("image"), _info.strPicFile, "/03_Item/");

            _data = DataManager.instance().m_userData.find_item(2, "Material", true);
            m_needItem2Count.text = _data.cnt.ToString();

            _info = ItemInfoLoader.instance().find_item_by_id(3, "Material");
            m_needItem3Icon.texture = BundleManager.instance().load_resource<Texture>
                (("image"), _info.strPicFile, "/03_Item/");

            _data = DataManager.instance().m_userData.find_item(3, "Material", true);
            m_needItem3Count.text = _data.cnt.ToString();

            _info = ItemInfoLoader.instance().find_item_by_id(4, "Material");
            m_needItem4Icon.texture = BundleManager.instance().load_resource<Texture>
                (("image"), _info.strPicFile, "/03_Item/");

            _data = DataManager.instance().m_userData.find_item(4, "Material", true);
            m_needItem4Count.text = _data.cnt.ToString();
        }

        if (!_byForce && m_isPrevTower == m_isTower)
        {
            return;
        }
        m_isPrevTower = m_isTower;
        StartCoroutine(co_update_ui());
    }

    /// <summary>
    /// The upgrade buttons call this two-argument form. It differs from the other overload only in
    /// passing _effOn on to co_update_ui.
    /// </summary>
    public void update_ui(bool _byForce = false, bool _effOn = false)
    {
        {
            _ItemInfo _info = ItemInfoLoader.instance().find_item_by_id(1, "Material");
            m_needItemIcon.texture = BundleManager.instance().load_resource<Texture>
                (("image"), _info.strPicFile, "/03_Item/");

            ItemUserData _data = DataManager.instance().m_userData.find_item(1, "Material", true);
            m_needItemCount.text = _data.cnt.ToString();

            _info = ItemInfoLoader.instance().find_item_by_id(2, "Material");
            m_needItem2Icon.texture = BundleManager.instance().load_resource<Texture>
                (("image"), _info.strPicFile, "/03_Item/");

            _data = DataManager.instance().m_userData.find_item(2, "Material", true);
            m_needItem2Count.text = _data.cnt.ToString();

            _info = ItemInfoLoader.instance().find_item_by_id(3, "Material");
            m_needItem3Icon.texture = BundleManager.instance().load_resource<Texture>
                (("image"), _info.strPicFile, "/03_Item/");

            _data = DataManager.instance().m_userData.find_item(3, "Material", true);
            m_needItem3Count.text = _data.cnt.ToString();

            _info = ItemInfoLoader.instance().find_item_by_id(4, "Material");
            m_needItem4Icon.texture = BundleManager.instance().load_resource<Texture>
                (("image"), _info.strPicFile, "/03_Item/");

            _data = DataManager.instance().m_userData.find_item(4, "Material", true);
            m_needItem4Count.text = _data.cnt.ToString();
        }

        if (!_byForce && m_isPrevTower == m_isTower)
        {
            return;
        }
        m_isPrevTower = m_isTower;
        StartCoroutine(co_update_ui(_effOn));
    }

    IEnumerator co_update_ui(bool _effOn = false)
    {
        // Waits one frame, then redraws every row of the current mode before restoring its
        // selection.
        yield return null;

        if (m_isTower)
        {
            for (int i = 0; i < m_upgradeTowers.Length; ++i)
            {
                m_upgradeTowers[i].update_ui();
            }

            // Restores this mode's last pick. When there is none, it falls back to the first
            // further slot of the first row.
            m_selectedSkill = m_selectedTowerSkill;
            if (m_selectedSkill == null)
            {
                m_selectedSkill = m_upgradeTowers[0].m_upgradeSkills[0];
            }

            m_selectedSkill.on_selected();
            // _effOn is true after a paid upgrade, which shows the panel's background effect.
            update_tower_skill_info(_effOn);
        }
        else
        {
            for (int i = 0; i < m_upgradeUnits.Length; ++i)
            {
                m_upgradeUnits[i].update_ui();
            }

            m_selectedSkill = m_selectedUnitSkill;
            if (m_selectedSkill == null)
            {
                m_selectedSkill = m_upgradeUnits[0].m_upgradeSkills[0];
            }

            m_selectedSkill.on_selected();
            update_unit_skill_info(_effOn);
        }
    }
}
