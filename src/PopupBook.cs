/*
 * Shows a catalogue popup with two panels: a monster list with a detail view, and a tower list
 * with a detail view. Each panel keeps a 1-based current index. List clicks move the selection
 * marker from the old card to the new one, store the new index, and then rebuild the detail view
 * from the loaders' data. Unity calls OnEnable before Start on first activation. Start builds the
 * tower avatar and fills both lists, and later enables only refresh the text and stats for the
 * indices already stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class PopupBook : PopupBase
{
    public RawImage m_rawMonsterBG;
    public SkeletonGraphic m_spineMonster;
    public Text m_monsterName;
    public Text m_monsterDescription;
    public Text m_monsterLife;
    public Transform m_iconBarrack;
    public Transform m_iconArcher;
    public Transform m_iconCannon;
    public Transform m_iconMagic;
    public GameObject[] m_monsterStars;
    public Text m_monsterHp;
    public Text m_monsterAttack;
    public GameObject m_monsterBow;
    public Text m_monsterAttackBow;
    public Text m_monsterDefence;
    public Text m_monsterMagicDefence;
    public Text m_monsterMobility;
    public DynamicScrollView m_monsterList;
    public Transform m_towerAvatar;
    public Text m_towerName;
    public Text m_towerDescription;
    public Text m_towerLevel;
    public Text m_towerInfo;
    public Transform m_iconBarrackTower;
    public Transform m_iconArcherTower;
    public Transform m_iconCannonTower;
    public Transform m_iconMagicTower;
    public Transform m_towerList;

    /// <summary>
    /// 1-based index of the shown monster; list cards hold the 0-based m_index, so callers add one.
    /// </summary>
    private Toggle m_curMonster = null;
    private int m_curMonsterIndex = 1;
    /// <summary>
    /// Animation names that the monster button can play at random, rebuilt by update_monster for
    /// each monster.
    /// </summary>
    private List<string> m_listmonsterMotion = new List<string>();
    /// <summary>
    /// 1-based index of the shown tower; update_tower_ui compares against it to decide whether the
    /// avatar must be rebuilt.
    /// </summary>
    private int m_curTowerIndex = 1;
    private int m_type = 1;

    void Start()
    {
        // Assumes the tower list has at least one child.
        Transform item = m_towerList.GetChild(0);
        if (item)
        {
            TowerCard tc = item.GetComponent<TowerCard>();
            tc.m_select.gameObject.SetActive(true);
        }
        // Passing true forces the first avatar to be built, since nothing has been instantiated
        // under m_towerAvatar yet.
        refresh_tower_list();
        update_tower(true);
        refresh_monster_list();
    }

    public void OnEnable()
    {
        // Scrolls the tower list back to the top each time the popup opens.
        m_towerList.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;

        update_monster_ui();
        // Passes false, so the existing avatar is kept and only the labels and stats are
        // refreshed.
        update_tower_ui();
        refresh_monster_list();
    }

    public void OnDisable()
    {
    }

    public void on_click_monster_list(ScrollViewItem item)
    {
        if (null == item) return;

        // Clears the marker on the previously selected card by its position in the scroll content,
        // which matches the 1-based monster index minus one.
        Transform Item = m_monsterList.m_scrollContent.transform.GetChild(m_curMonsterIndex - 1);
        if (Item)
        {
            Transform Select = Item.Find("Image_Card/Image_Select");
            if (Select)
            {
                Select.gameObject.SetActive(false);
            }
        }

        int index = item.m_index + 1;
        Transform Select2 = item.transform.Find("Image_Card/Image_Select");
        // The marker is not shown for monsters whose get_showMonsterInfo value is "0", but the
        // detail view still switches to them.
        if (Select2 && Globals.instance().get_showMonsterInfo("mon" + index) != "0")
        {
            Select2.gameObject.SetActive(true);
        }
        update_monster_ui(item.m_index + 1);
    }

    public void on_btn_monster_clicked()
    {
        int rand = UnityEngine.Random.Range(0, m_listmonsterMotion.Count-1);
        m_spineMonster.AnimationState.SetAnimation(0, m_listmonsterMotion[rand], false);
        // Queues a looping idle animation after the one-shot motion, so the monster settles back
        // once the motion ends.
        m_spineMonster.AnimationState.AddAnimation(0, "idle", true, 0.0f);
    }

    public void on_click_tower_list(TowerCard item)
    {
        if (item == null)
        {
            return;
        }

        // The previous tower card is found by its child position, which is the 1-based index minus
        // one.
        Transform Item = m_towerList.GetChild(m_curTowerIndex - 1);
        if (Item)
        {
            TowerCard tc = Item.GetComponent<TowerCard>();
            tc.m_select.gameObject.SetActive(false);
        }
        item.m_select.gameObject.SetActive(true);
        update_tower_ui(item.m_index + 1);
    }

    void update_monster_ui(int _index)
    {
        m_curMonsterIndex = _index;
        update_monster();
        update_monster_info();
    }

    void update_monster_ui()
    {
        update_monster();
        update_monster_info();
    }

    void update_monster()
    {
        int _index = m_curMonsterIndex;

        string castName = "mon" + _index;
        string sprite = string.Format("M{0:D2}", _index);

        // The skeleton asset name is the zero-padded index, for example index 7 loads "M07".
        m_spineMonster.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", sprite, "/Monster/");
        m_spineMonster.Initialize(true);
        // Monster 18 is drawn 100 units lower; every other monster is centred.
        if (_index == 18)
        {
            m_spineMonster.transform.localPosition = new Vector3(0, -100);
        }
        else
        {
            m_spineMonster.transform.localPosition = Vector3.zero;
        }

        m_listmonsterMotion.Clear();
        var aniList = m_spineMonster.SkeletonData.Animations;
        for (int i = 0; i < aniList.Count; ++i)
        {
            var ani = aniList.Items[i];

            // Idle, death and revive animations are excluded, so a click only plays the other
            // motions.
            if (ani.Name != "idle" && ani.Name != "death" && ani.Name != "death_end" && ani.Name != "death_idle" && ani.Name != "revive")
            {
                m_listmonsterMotion.Add(ani.Name);
            }
        }

        m_spineMonster.AnimationState.SetAnimation(0, "idle", true);
        m_monsterName.text = LocalTextLoader.instance().get_string(castName + ".name");
        m_monsterDescription.text = LocalTextLoader.instance().get_string(castName + ".desc");
    }

    void update_monster_info()
    {
        int _index = m_curMonsterIndex;
        string castName = "mon" + _index;
        _Fighter _fighter = FighterInfoLoader.instance().get_data(castName);

        _UnitStat _stat = new _UnitStat();
        // Fills _stat from the fighter's growth data; every stat below reads entry 0 of its array.
        _fighter.add_growth_data(ref _stat, 0, 1);

        m_monsterLife.text = "x" + Convert.ToString(_fighter.nLife);

        // All four tower icons are dimmed to half opacity, then the one named by weak_tower is
        // raised to full. Any value other than Barrack, Archer or Cannon lights the magic icon,
        // and a missing key leaves all four dimmed.
        Helper.set_cascade_opacity(m_iconBarrack, 0.5f);
        Helper.set_cascade_opacity(m_iconArcher, 0.5f);
        Helper.set_cascade_opacity(m_iconCannon, 0.5f);
        Helper.set_cascade_opacity(m_iconMagic, 0.5f);

        if (_fighter.info.dicInfo.ContainsKey("weak_tower"))
        {
            if (_fighter.info.dicInfo["weak_tower"] == "Barrack")
            {
                Helper.set_cascade_opacity(m_iconBarrack, 1.0f);
            }
            else if (_fighter.info.dicInfo["weak_tower"] == "Archer")
            {
                Helper.set_cascade_opacity(m_iconArcher, 1.0f);
            }
            else if (_fighter.info.dicInfo["weak_tower"] == "Cannon")
            {
                Helper.set_cascade_opacity(m_iconCannon, 1.0f);
            }
            else
            {
                Helper.set_cascade_opacity(m_iconMagic, 1.0f);
            }
        }

        int nIndex = 0;
        // Index 0 is clamped to the array's last index.
        if (nIndex >= _stat.fHp.Length) nIndex = _stat.fHp.Length - 1;
        int nHp = (int)_stat.fHp[nIndex];
        m_monsterHp.text = nHp.ToString();

        // Shows a magic-attack range when fMapMax exists; otherwise it falls back to the physical
        // fAp/fApMax range.
        if (_stat.fMapMax != null)
        {
            nIndex = 0;
            if (nIndex >= _stat.fMap.Length) nIndex = _stat.fMap.Length - 1;
            int nMin = (int)_stat.fMap[nIndex];
            int nMax = (int)_stat.fMapMax[nIndex];
            m_monsterAttack.text = nMin.ToString() + "~" + nMax.ToString();
        }
        else
        {
            nIndex = 0;
            if (nIndex >= _stat.fMap.Length) nIndex = _stat.fMap.Length - 1;
            int nMin = (int)_stat.fAp[nIndex];
            int nMax = (int)_stat.fApMax[nIndex];
            m_monsterAttack.text = nMin.ToString() + "~" + nMax.ToString();
        }

        // The bow row appears only when the second skill uses an "Arrow" weapon and has a func
        // entry keyed by its bullet. The range is the parsed ap and ap_max params plus the first
        // "ap" growth value. For example, "10", "14" and growth 3 display "13~17".
        if (_fighter.info.arrSkills.Length > 1)
        {
            if (_fighter.info.arrSkills[1].weapon == "Arrow")
            {
                if (_fighter.info.arrSkills[1].funcs.ContainsKey(_fighter.info.arrSkills[1].bullet))
                {
                    _FuncParam funcParam = _fighter.info.arrSkills[1].funcs[_fighter.info.arrSkills[1].bullet];

                    int powerIndex = 0;
                    if (_fighter.info.arrSkills[1].growth.ContainsKey("ap"))
                    {
                        powerIndex = (int)(_fighter.info.arrSkills[1].growth["ap"][0]);
                    }

                    int nArrowMin = int.Parse(funcParam.param["ap"][0]) + powerIndex;
                    int nArrowMax = int.Parse(funcParam.param["ap_max"][0]) + powerIndex;


                    m_monsterAttackBow.text = nArrowMin.ToString() + "~" + nArrowMax.ToString();
                    m_monsterBow.SetActive(true);
                }
                else
                {
                    m_monsterBow.SetActive(false);
                }
            }
            else
            {
                m_monsterBow.SetActive(false);
            }
        }
        else
        {
            m_monsterBow.SetActive(false);
        }

        nIndex = 0;
        if (nIndex >= _stat.fDp.Length) nIndex = _stat.fDp.Length - 1;
        // Converts a raw defence value to a damage-reduction percentage: 100 - 10000/(100 + dp).
        // For example, dp 0 gives 0%, dp 100 gives 50% and dp 300 gives 75%, truncated to an int.
        int nDefence = (int)(100 - (10000.0f / (100 + _stat.fDp[nIndex])));
        m_monsterDefence.text = nDefence + "%";

        nIndex = 0;
        if (nIndex >= _stat.fMdp.Length) nIndex = _stat.fMdp.Length - 1;
        nDefence = (int)(100 - (10000.0f / (100 + _stat.fMdp[nIndex])));
        m_monsterMagicDefence.text = nDefence + "%";

        nIndex = 0;
        if (nIndex >= _stat.fSpeed.Length) nIndex = _stat.fSpeed.Length - 1;
        int nMobility = (int)_stat.fSpeed[nIndex];
        m_monsterMobility.text = nMobility.ToString();
    }

    void refresh_monster_list()
    {
        // The list is fixed at 26 monster cards.
        m_monsterList.m_noOfItems = 26;
        m_monsterList.initialize_list(true);

        Transform list = m_monsterList.m_scrollContent.transform;
        for (int i = 0; i < list.childCount; i++)
        {
            ScrollViewItem comp = list.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == comp)
            {
                continue;
            }
            int _monIndex = i + 1;
            // Stores the 0-based position, which on_click_monster_list turns back into the 1-based
            // monster index.
            comp.m_index = i;
            Transform Select = comp.transform.Find("Image_Card/Image_Select");
            if (null != Select)
            {
                if (Globals.instance().get_showMonsterInfo("mon" + _monIndex) == "0")
                {
                    Select.gameObject.SetActive(false);
                }
                else
                {
                    // Only the currently selected monster's card shows the marker, and not if its
                    // get_showMonsterInfo value is "0".
                    Select.gameObject.SetActive(m_curMonsterIndex == _monIndex);
                }
            }

            Transform Item = comp.transform.Find("Image_Card");
            if (null != Item)
            {
                ItemCard ItemComp = Item.GetComponent<ItemCard>();
                if (ItemComp)
                {
                    ItemComp.init(_monIndex, "Monster");
                }
            }
        }
    }

    void update_tower_ui(int _index)
    {
        // Rebuilding the avatar is skipped when the same tower is clicked again.
        bool _delete = (m_curTowerIndex != _index);
        m_curTowerIndex = _index;
        update_tower(_delete);
    }

    void update_tower_ui()
    {
        update_tower(false);
    }

    void update_tower(bool _delete)
    {
        int _index = m_curTowerIndex;
        _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(_index, "Tower");

        if (_delete)
        {
            // Destroy is deferred to the end of the frame, so the children stay in place while
            // this loop walks childCount.
            for (int i = 0; i < m_towerAvatar.childCount; i++)
            {
                Destroy(m_towerAvatar.GetChild(i).gameObject);
            }

            // The tower prefab name is "S" followed by the item's "tower" stat.
            GameObject obj = BundleManager.instance().instantiate_resource<GameObject>("tower", "S" + itemInfo.dicStat["tower"]);
            obj.transform.SetParent(m_towerAvatar, false);
            obj.transform.localPosition = new Vector3(0, 0);
            obj.SetActive(true);
        }

        string tower = itemInfo.dicStat["tower"];
        _TowerData _towerdata = TowerInfoLoader.instance().get_data(tower);
        m_towerLevel.text = "Lv." + _towerdata.nTier;
        m_towerName.text = LocalTextLoader.instance().get_string("tower_" + tower + ".name");
        m_towerDescription.text = LocalTextLoader.instance().get_string("tower_" + tower + ".desc");

        _UnitStat _stat = _towerdata.stat;
        Helper.set_cascade_opacity(m_iconBarrackTower, 0.5f);
        Helper.set_cascade_opacity(m_iconArcherTower, 0.5f);
        Helper.set_cascade_opacity(m_iconCannonTower, 0.5f);
        Helper.set_cascade_opacity(m_iconMagicTower, 0.5f);

        if (_towerdata.info.weapon == "Barrack")
        {
            Helper.set_cascade_opacity(m_iconBarrackTower, 1.0f);
        }
        else if (_towerdata.info.weapon == "Archer")
        {
            Helper.set_cascade_opacity(m_iconArcherTower, 1.0f);
        }
        else if (_towerdata.info.weapon == "Cannon")
        {
            Helper.set_cascade_opacity(m_iconCannonTower, 1.0f);
        }
        else
        {
            Helper.set_cascade_opacity(m_iconMagicTower, 1.0f);
        }

        string _info = LocalTextLoader.instance().get_string("tower_" + tower + ".info");

        // The first two letters of the tower id choose which stats fill the localized info format.
        // AT and MT pass attack and cooldown. BT passes HP, attack and defence of the "war"
        // fighter for the tower's grade. CT adds a range. Any other prefix leaves the previous
        // text.
        string towerToString = tower.Substring(0, 2);
        if (towerToString == "AT")
        {
            m_towerInfo.text = string.Format(_info, _towerdata.stat.fAp[0], _towerdata.info.arrSkills[0].fCoolTime);
        }
        else if (towerToString == "BT")
        {
            _Fighter _fighter = FighterInfoLoader.instance().get_data("war" + _towerdata.nGrade);
            m_towerInfo.text = string.Format(_info, _fighter.stat.fHp[0], _fighter.stat.fAp[0], _fighter.stat.fDp[0]);
        }
        else if (towerToString == "CT")
        {
            // CT range comes from the main target's fRx when the skill has no bullet; otherwise it
            // is the bullet func's "radius" parameter string.
            string nRange = "0";
            if (_towerdata.info.arrSkills[0].bullet == null)
            {
                float fRate = _towerdata.info.arrSkills[0].mainTarget.fRx[0];
                nRange = fRate.ToString();
            }
            else
            {
                nRange = _towerdata.info.arrSkills[0].funcs[_towerdata.info.arrSkills[0].bullet].param["radius"][0];
            }
            m_towerInfo.text = string.Format(_info, _towerdata.stat.fAp[0], _towerdata.info.arrSkills[0].fCoolTime, nRange);
        }
        else if (towerToString == "MT")
        {
            m_towerInfo.text = string.Format(_info, _towerdata.stat.fMap[0], _towerdata.info.arrSkills[0].fCoolTime);
        }
    }

    void refresh_tower_list()
    {
        Transform list = m_towerList;
        for (int i = 0; i < list.childCount; i++)
        {
            TowerCard comp = list.GetChild(i).GetComponent<TowerCard>();
            if (null == comp)
            {
                continue;
            }

            // m_index is 0-based and the item id passed to init is 1-based.
            comp.m_index = i;
            comp.init(i + 1, "Tower");
        }
    }
}
