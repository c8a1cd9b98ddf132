/*
 * Shows a stage's pre-battle popup: stage number, minimap, earned stars, difficulty modes, story
 * and tip text, the party slots (two heroes, pet, hon, mercenary) and the possible drop rewards.
 * on_btn_show(int) is the entry point: it loads the stage's story data into m_stageInfo, reads the
 * star count, limits difficulty by stars, fills the slots and builds the reward list. The
 * change-hero, change-mercenary and change-hon sub-dialogs write the player's picks into Globals
 * and redraw their own slots from there. on_btn_play_level copies the stage and difficulty into
 * Globals and starts the play scene. OnEnable separately works out how many hon slots are open
 * from the Hon upgrade buffs, and the slot updaters all read m_stageInfo and m_selectedHeroIndex,
 * so on_btn_show must run before them.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector-wired UI references plus the selection state for one showing of the popup; hero and
/// mercenary choices live in Globals, and the fields here mostly mirror them for drawing.
/// </summary>
public class PopupMapSelect : PopupBase
{
    // UI Element
    public GameObject m_objMainDlg = null;
    /// <summary>
    /// Full-screen backdrop turned on in on_btn_show and turned off in on_btn_close and OnDisable,
    /// so it goes away however the popup is closed.
    /// </summary>
    public GameObject m_objBlackScreen = null;

    public TextMeshProUGUI m_txtStageLevel = null;
    public RawImage m_imgMiniMap = null;

    /// <summary>
    /// One object per star; on_btn_show activates entry i only when i is below m_countStar, so a
    /// stage with 2 stars shows the first two.
    /// </summary>
    public GameObject[] m_star = null;
    /// <summary>
    /// Indexed by difficulty value; after on_btn_show exactly one is active, matching m_difficulty.
    /// m_modes entries 1 and 2 are the mode buttons that stars unlock.
    /// </summary>
    public GameObject[] m_modeCheck = null;
    public Transform[] m_modes = null;

    public TextMeshProUGUI m_txtTitle = null;
    public TextMeshProUGUI m_txtStory = null;
    public TextMeshProUGUI m_txtTip = null;

    public Transform[] m_heroSlot = null;            // slot in main dlg
    public Transform m_petSlot = null;                  // slot in main dlg
    public Transform m_honSlot = null;                  // slot in main dlg
    public Transform m_mercenarySlot = null;

    /// <summary>
    /// Its rows are matched one to one, by child position, with the item list built in on_btn_show.
    /// </summary>
    public DynamicScrollView m_dropItemList = null;
    public GameObject m_objRandomRewardInfoDlg = null;
    public TextMeshProUGUI m_txtRandomRewardInfo = null;

    /// <summary>
    /// One-based position of the highlighted row in the hon list; on_click_hon_list stores the
    /// clicked index plus 1 and subtracts 1 again to find the row to un-highlight.
    /// </summary>
    int m_curHonIndex = 1;
    /// <summary>
    /// Which hon slot in the select dialog the next list click fills; set by
    /// on_btn_select_hon_slot, and 0 until then.
    /// </summary>
    private int m_selectHonSlotIndex = 0;
    public Transform[] m_selectHeroSlot2 = null;     // slot in select dlg
    public ToggleGroup m_tgHeroList = null;
    public ScrollRect m_srHero = null;
    public Transform m_mercenarySlot2 = null;       // slot in select dlg
    public ToggleGroup m_tgMercenaryList = null;
    public ScrollRect m_srMercenary = null;
    public Transform[] m_selectHonSlot2 = null;      // slot in select dlg
    public DynamicScrollView m_honList = null;

    /// <summary>
    /// The check mark currently shown, kept so on_btn_difficulty can hide it before showing the new
    /// one.
    /// </summary>
    private GameObject m_prevDifficulty = null;

    // Logic data
    private int m_selectHeroSlotIndex = 0;
    /// <summary>
    /// Toggle of the hero currently picked in the list. It is switched back on when a pick is
    /// refused, and its spine is put back to idle when another hero is picked.
    /// </summary>
    private Toggle m_curHero = null;
    private Toggle m_curMercenary = null;
    /// <summary>
    /// Number of usable hon slots, recomputed on every enable as 1 plus the HonSlot buff counts;
    /// update_hon_2 never fills more than 4 regardless.
    /// </summary>
    private ObscuredInt m_honSoltCount = 1;
    /// <summary>
    /// Mercenary id compared against toggle names in co_init_change_mercenary; kept equal to
    /// Globals.firstMercenaryIndex by Awake, on_btn_show and on_btn_select_mercenary.
    /// </summary>
    private int m_selectedMercenaryIndex = 0;
    /// <summary>
    /// Set by on_btn_show from StageInfoLoader. Its disable flags and reward sets are read by every
    /// slot updater and by the reward list.
    /// </summary>
    private _StageLevel m_stageInfo = null;

    ObscuredInt m_idxStage = 1;      // stage id
    /// <summary>
    /// 3 or more stars unlock mode index 1, 4 or more unlock mode index 2; a stage with no cleared
    /// entry counts as 0.
    /// </summary>
    ObscuredInt m_countStar = 0;     // clear star count of stage
    /// <summary>
    /// Kept between showings, but on_btn_show resets it to 0 when the current star count no longer
    /// allows it.
    /// </summary>
    private ObscuredInt m_difficulty = 0;    // selected difficulty

    /// <summary>
    /// Starts empty; on_btn_show fills it with exactly two ids, and update_hero_slot and
    /// update_hero_2 overwrite entries [0] and [1], so neither may run before on_btn_show.
    /// </summary>
    private List<int> m_selectedHeroIndex = new List<int>();  // 포용되는 index 는 hero id
    /// <summary>
    /// Reward entries of type "Group" gathered by on_btn_show, cleared on every showing. A Group
    /// row's cnt holds its position here, and on_click_random_reward_info uses it to look the group
    /// up.
    /// </summary>
    private List<_SubReward> m_listGroup = new List<_SubReward>();

    private void Awake()
    {
        // Seeds the mercenary choice from Globals before any showing; on_btn_show reads it again
        // each time.
        m_selectedMercenaryIndex = Globals.instance().firstMercenaryIndex;
    }

    /// <summary>
    /// Gathers every buff unlocked by the player's Hon upgrades into a map from target name to
    /// buffs, then uses only the "HonSlot" entries to set the hon slot count.
    /// </summary>
    void OnEnable()
    {
        Dictionary<string, List<_UpgradeBuff>> mapHonBuff = new Dictionary<string, List<_UpgradeBuff>>();
        // 혼 관련 버프 수집
        _UpgradeInfo unitUpgradeInfo = UpgradeInfoLoader.instance().m_upgradeUnit["Hon"];
        // Skill i of the Hon upgrade table goes with the player's saved upgrade data at the same
        // index; skills with no data or level 0 add nothing.
        for (int i = 0; i < unitUpgradeInfo.skills.Count; ++i)
        {
            UpgradeUserData data = DataManager.instance().get_upgrade_user_data(i, "Hon");
            if (null == data) continue;
            if (data.lv <= 0) continue;

            _UpgradeSkill skill = unitUpgradeInfo.skills[i];
            // A skill at saved level lv adds the buffs of all its levels 0 to lv-1, not only the
            // top one. If the save says level 3 but only 2 levels are defined, the break stops
            // after those 2.
            for (int j = 0; j < data.lv; ++j)
            {
                if (skill.levels.Count <= j) break;

                _UpgradeLevel level = skill.levels[j];
                for (int k = 0; k < level.buffs.Count; ++k)
                {
                    _UpgradeBuff debuff = level.buffs[k];
                    // A buff that names several targets is added to the list of each target, so
                    // the same buff object can appear under more than one key.
                    for (int m = 0; m < debuff.target.Length; ++m)
                    {
                        if (!mapHonBuff.ContainsKey(debuff.target[m]))
                            mapHonBuff[debuff.target[m]] = new List<_UpgradeBuff>();

                        mapHonBuff[debuff.target[m]].Add(debuff);
                    }
                }
            }
        }

        // 혼 슬롯 버프 반영
        m_honSoltCount = 1;
        // Each HonSlot buff with a "count" stat adds its first value to the base of 1; two buffs
        // with count 1 each give 3 slots. int.Parse throws if that value is not a whole number.
        if (mapHonBuff.ContainsKey("HonSlot"))
        {
            List<_UpgradeBuff> list = mapHonBuff["HonSlot"];
            for (int i = 0; i < list.Count; ++i)
            {
                if (!list[i].dicStat.ContainsKey("count")) continue;
                m_honSoltCount += int.Parse(list[i].dicStat["count"][0]);
            }
        }
    }

    void OnDisable()
    {
        // Hides the backdrop whenever the popup object is deactivated, even if on_btn_close was
        // not the cause.
        m_objBlackScreen.SetActive(false);
    }

    /// <summary>
    /// Button handler for map flags: the stage id comes from the parent's name, which is expected
    /// to be "Flag_" followed by the number. Remove(0, 5) drops the first five characters, so
    /// "Flag_12" gives stage 12; int.Parse throws if the rest is not numeric.
    /// </summary>
    public void on_btn_show(GameObject objSender)
    {
        bool bOK = true;
        Helper.assert(null != objSender);

        string strName = objSender.transform.parent.name;
        Helper.assert(bOK == strName.Contains("Flag_"));

        strName = strName.Remove(0, 5);
        on_btn_show(int.Parse(strName));
    }

    /// <summary>
    /// Starts the stage bundle load, polls m_isLoaded once per frame until it turns true, then
    /// takes the "Battle_BG_&lt;id&gt;" texture from that bundle as the minimap. It runs on this
    /// component, so deactivating the popup stops it.
    /// </summary>
    private IEnumerator co_load_state_resource(int _stateID)
    {
        BundleManager.instance().load_stage("stage/stage" + _stateID);

        while (false == BundleManager.instance().m_isLoaded)
        {
            yield return null;
        }

        m_imgMiniMap.texture = BundleManager.instance().load_stage_resource<Texture>("Battle_BG_" + _stateID);
    }

    /// <summary>
    /// Fills the whole popup for one stage. Stage data is loaded first because the star gating, the
    /// party slots and the rewards below all read it.
    /// </summary>
    public void on_btn_show(int _stageID)
    {
        m_idxStage = _stageID;

        // 리스트 배열상의 인덱스
        int nStageIndex = (int)m_idxStage - 1;

        // The backdrop is shown first; the stage's index in the cleared-stage list is its id minus
        // 1.
        m_objBlackScreen.SetActive(true);

        // Always loads the Story difficulty data; the reward and disable flags shown here come
        // from it whatever difficulty is chosen.
        StageInfoLoader.instance().load(m_idxStage, Globals.DIFFICULTY.Story, false);
        m_stageInfo = StageInfoLoader.instance().m_stage;

        // 3-star 인지 체크
        int nCount = DataManager.instance().m_userData.m_listClearedStage.Count;
        // The cleared list is read by position: stage 5 reads entry 4, and if the list holds only
        // 4 entries the stage counts as having 0 stars.
        m_countStar = (nCount > nStageIndex) ? DataManager.instance().m_userData.m_listClearedStage[nStageIndex].cnt : 0;

        // The object must be active before StartCoroutine, since Unity refuses to start coroutines
        // on an inactive GameObject.
        this.gameObject.SetActive(true);
        StartCoroutine(co_load_state_resource(_stageID));

        m_txtStageLevel.text = string.Format("{0} {1}", LocalTextLoader.instance().get_string("ui_stage"), m_idxStage);

        _MapSelectInfo _mapInfo = MapSelectInfoLoader.instance().find_stage_by_id(m_idxStage);

        // Mode 2 needs 4 stars. Below that its button is disabled and its icon and label are
        // tinted a half-transparent grey; otherwise they get white and a fixed warm tint.
        if (4 > m_countStar)
        {
            m_modes[2].GetComponent<Button>().interactable = false;
            m_modes[2].Find("Raw_Icon").GetComponent<RawImage>().color = new Color(0.75f, 0.75f, 0.75f, 0.5f);
            m_modes[2].Find("TMP_Mode").GetComponent<TextMeshProUGUI>().color = new Color(0.75f, 0.75f, 0.75f);
        }
        else
        {
            m_modes[2].GetComponent<Button>().interactable = true;
            m_modes[2].Find("Raw_Icon").GetComponent<RawImage>().color = Color.white;
            m_modes[2].Find("TMP_Mode").GetComponent<TextMeshProUGUI>().color = new Color(1f, 0.945f, 0.65625f); 
        }

        // Mode 1 uses the same look with a 3-star threshold; mode 0 is never changed here, so it
        // stays selectable.
        if (3 > m_countStar)
        {
            m_modes[1].GetComponent<Button>().interactable = false;
            m_modes[1].Find("Raw_Icon").GetComponent<RawImage>().color = new Color(0.75f, 0.75f, 0.75f, 0.5f);
            m_modes[1].Find("TMP_Mode").GetComponent<TextMeshProUGUI>().color = new Color(0.75f, 0.75f, 0.75f);
        }
        else
        {
            m_modes[1].GetComponent<Button>().interactable = true;
            m_modes[1].Find("Raw_Icon").GetComponent<RawImage>().color = Color.white;
            m_modes[1].Find("TMP_Mode").GetComponent<TextMeshProUGUI>().color = new Color(1f, 0.945f, 0.65625f);
        }

        for (int i = 0; i < m_modeCheck.Length; ++i)
        {
            m_modeCheck[i].SetActive(false);
        }

        // Drops a remembered difficulty the stars no longer allow straight to 0, not to the next
        // lower mode: difficulty 2 with 3 stars becomes 0, not 1.
        if (m_difficulty > 1)
        {
            if (4 > m_countStar)
                m_difficulty = 0;
        }
        else if (m_difficulty > 0)
        {
            if (3 > m_countStar)
                m_difficulty = 0;
        }

        // Shows only the chosen difficulty's check and remembers it, since every check was hidden
        // just above.
        m_modeCheck[m_difficulty].SetActive(true);
        m_prevDifficulty = m_modeCheck[m_difficulty];

        string strTitle = LocalTextLoader.instance().get_string("ui_map_title");
        // The localized title is a format string that takes the stage number as {0} and the
        // stage's own title as {1}.
        m_txtTitle.text = string.Format(strTitle, m_idxStage, LocalTextLoader.instance().get_string("map_title_" + m_idxStage));
        m_txtStory.text = LocalTextLoader.instance().get_string("map_story_" + m_idxStage);
        m_txtTip.text = LocalTextLoader.instance().get_string("map_tip_" + m_idxStage);

        for (int i = 0; i < m_star.Length; ++i)
        {
            m_star[i].SetActive(i < m_countStar);
        }

        // 메인창
        m_selectedHeroIndex.Clear();
        // Rebuilds the two-entry hero list from Globals; the slot updaters below index [0] and [1]
        // directly.
        m_selectedHeroIndex.Add(Globals.instance().firstHeroIndex);
        m_selectedHeroIndex.Add(Globals.instance().secondHeroIndex);
        m_selectedMercenaryIndex = Globals.instance().firstMercenaryIndex;
            
        // All four slot updaters read m_stageInfo's disable flags, so they must come after the
        // stage load above.
        update_hero_slot();
        update_pet_slot();
        update_hon_slot();
        update_mercenary_slot();


        // Drop 아이템 표시
        _stageReward firstReward = m_stageInfo.firstReward;
        // The first-clear set is shown only while the stage has never been cleared, otherwise the
        // default set; the random set is appended in both cases.
        _stageReward defaultReward = m_stageInfo.defaultReward;
        _stageReward randomReward = m_stageInfo.randomReward;

        m_listGroup.Clear();

        List<ItemUserData> arrayItem = new List<ItemUserData>();
        // Group entries are not expanded. Each becomes one placeholder row of type "Group"
        // pointing at its place in m_listGroup, and every other entry is added by set_reward.
        if (Globals.instance().is_first_clear_stage(m_idxStage))
        {
            if (firstReward.subItem != null)
            {
                for (int i = 0; i < firstReward.subItem.Count; ++i)
                {
                    if (firstReward.subItem[i].type == "Group")
                    {
                        m_listGroup.Add(firstReward.subItem[i]);
                        arrayItem.Add(new ItemUserData(1, "Group", m_listGroup.Count - 1, 0));
                    }
                    else
                        firstReward.set_reward(ref arrayItem, firstReward.subItem[i]);
                }
            }
        }
        else
        {
            if (defaultReward.subItem != null)
            {
                for (int i = 0; i < defaultReward.subItem.Count; ++i)
                {
                    if (defaultReward.subItem[i].type == "Group")
                    {
                        m_listGroup.Add(defaultReward.subItem[i]);
                        arrayItem.Add(new ItemUserData(2, "Group", m_listGroup.Count - 1, 0));
                    }
                    else
                        defaultReward.set_reward(ref arrayItem, defaultReward.subItem[i]);
                }
            }
        }

        // Random rewards always come last in the list, after whichever fixed set was chosen.
        for (int i = 0; i < randomReward.subItem.Count; ++i)
        {
            if (randomReward.subItem[i].type == "Group")
            {
                m_listGroup.Add(randomReward.subItem[i]);
                arrayItem.Add(new ItemUserData(3, "Group", m_listGroup.Count - 1, 0));
            }
            else
                randomReward.set_reward(ref arrayItem, randomReward.subItem[i]);

        }

        // The scroll view is sized to the item count, then child i is filled from arrayItem[i]. A
        // child without ScrollViewItem is skipped, but i still moves on, so the row-to-item
        // pairing stays by position.
        m_dropItemList.m_noOfItems = arrayItem.Count;
        m_dropItemList.initialize_list(false);
        Transform listContainer = m_dropItemList.m_scrollContent.transform;

        for (int i = 0; i < listContainer.childCount; ++i)
        {

            ScrollViewItem viewItem = listContainer.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == viewItem)
                continue;

            viewItem.m_index = i;
            ItemUserData itemData = arrayItem[i];

            // A Group row shows a question-mark icon and a plain background with no amount, and
            // clicking it fills in the group's description.
            if (itemData.type == "Group")
            {
                Image imgItem = viewItem.transform.Find("imgItem").GetComponent<Image>();
                if (null != imgItem)
                {
                    imgItem.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_Question", "/04_UI/");
                    imgItem.SetNativeSize();
                }

                Transform _priceTrs = viewItem.transform.Find("Price");
                _priceTrs.gameObject.SetActive(false);
                
                var btnInfo = viewItem.transform.Find("imgBG").GetComponent<Button>();
                if (null != btnInfo)
                {
                    btnInfo.GetComponent<Image>().sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodSelectBG", "/04_UI/");
                    // The group index is copied into a local so each row's lambda keeps its own
                    // value. Old listeners are removed first because rows are reused on later
                    // showings, and clicks would otherwise fire several handlers.
                    int index = itemData.cnt;
                    btnInfo.onClick.RemoveAllListeners();
                    btnInfo.onClick.AddListener(() => {
                        on_click_random_reward_info(index);
                    });
                }
            }
            else
            {
                _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(itemData.id, itemData.type);
                // If the item lookup returns id 0 or less, the row is left as it is and the loop
                // moves to the next one.
                if (itemInfo.id <= 0)
                    continue;

                Image imgItem = viewItem.transform.Find("imgItem").GetComponent<Image>();
                if (null != imgItem)
                {
                    imgItem.sprite = BundleManager.instance().load_resource<Sprite>("image", itemInfo.strPicFile, "/03_Item/");
                    imgItem.SetNativeSize();
                    var rt = imgItem.GetComponent<RectTransform>();
                    if (rt)
                    {
                        // After native sizing, a sprite wider than 100 is forced to 100 by 100;
                        // narrower sprites keep their native size.
                        if (rt.rect.width > 100)
                        {
                            rt.sizeDelta = new Vector2(100, 100);
                        }
                    }
                }

                Transform _priceTrs = viewItem.transform.Find("Price");
                // Only Money and Cash rows show their amount in the Price label; other types hide
                // it, and the amount is still stored in m_count.
                if (itemInfo.type == "Money" || itemInfo.type == "Cash")
                {
                    _priceTrs.gameObject.SetActive(true);
                    Text _price = _priceTrs.Find("Text").GetComponent<Text>();
                    if (null != _price)
                    {
                        _price.text = itemData.cnt.ToString();
                    }
                }
                else
                {
                    _priceTrs.gameObject.SetActive(false);
                }

                viewItem.m_count = itemData.cnt;

                RawImage imgCheck = viewItem.transform.Find("check").GetComponent<RawImage>();
                if (null != imgCheck)
                {
                    imgCheck.gameObject.SetActive(false);
                }

                Image imgType = viewItem.transform.Find("imgBG").GetComponent<Image>();
                if (null != imgType)
                {
                    if (itemInfo.type == "Food")
                    {
                        // Food backgrounds cycle through three sprites by id: ids 1, 2 and 3 use
                        // 1, 2 and 3, and id 4 goes back to 1.
                        int sprNum = (itemInfo.id - 1) % 3 + 1;
                        imgType.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodTypeBG_" + sprNum, "/04_UI/");
                    }
                    else
                    {
                        imgType.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodBG_1", "/04_UI/");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one line per entry of the chosen group. Money shows count and max through a localized
    /// format, Food and HonPiece show a label, and a nested group is labelled by its first entry's
    /// type. Any other type adds only the line break.
    /// </summary>
    public void on_click_random_reward_info(int index)
    {
        string strText = string.Empty;
        var group = m_listGroup[index];
        for (int j = 0; j < group.subItem.Count; ++j)
        {
            var item = group.subItem[j];
            if (item.type == "Money")
            {
                strText += string.Format(LocalTextLoader.instance().get_string("map_random_item_gold"), item.count, item.max);
            }
            else if (item.type == "Food")
            {
                strText += LocalTextLoader.instance().get_string("ui_food");
            }
            else if (item.type == "HonPiece")
            {
                strText += LocalTextLoader.instance().get_string("ui_hon");
            }
            else if (item.type == "Group" && item.subItem.Count > 0)
            {
                if (item.subItem[0].type == "Food")
                {
                    strText += LocalTextLoader.instance().get_string("ui_food");
                }
                else if (item.subItem[0].type == "HonPiece")
                {
                    strText += LocalTextLoader.instance().get_string("ui_hon");
                }
            }
            strText += "\n";
        }

        m_txtRandomRewardInfo.text = strText;
    }

    #region Confirm Popup

    /// <summary>
    /// Hides the backdrop and the popup; OnDisable hides the backdrop as well.
    /// </summary>
    public void on_btn_close()
    {
        m_objBlackScreen.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the battle. Mode is cleared, the stage id is clamped into 1..m_stageMax (so 0 becomes
    /// 1), and the stored difficulty number is cast straight to the DIFFICULTY enum.
    /// </summary>
    public void on_btn_play_level()
    {
        Globals.instance().m_mode = string.Empty;
        ObscuredInt nStageID = Mathf.Clamp(m_idxStage, 1, Globals.instance().m_stageMax);
        Globals.instance().m_level = nStageID;
        Globals.instance().m_eDifficulty = (Globals.DIFFICULTY)(int)m_difficulty;
        LoadScene.instance().on_play_scene();
    }

    /// <summary>
    /// The difficulty button's GameObject name must be its numeric difficulty. The same star rules
    /// as on_btn_show apply, and a refused choice returns with no change to the check marks or
    /// m_difficulty.
    /// </summary>
    public void on_btn_difficulty(GameObject _difficulty)
    {
        if (null != _difficulty)
        {
            ObscuredInt level = int.Parse(_difficulty.name);
            if (level > 1)
            {
                if (4 > m_countStar)
                    return;
            }
            else if (level > 0)
            {
                if (3 > m_countStar)
                    return;
            }

            if (null != m_prevDifficulty)
                m_prevDifficulty.SetActive(false);

            // From here on the check mark of the chosen level is the one to hide next time.
            m_prevDifficulty = m_modeCheck[level];
            m_prevDifficulty.SetActive(true);

            m_difficulty = level;
        }
    }

    /// <summary>
    /// Opens hero changing: redraws the two select slots and the hero list, then the coroutine
    /// marks the current hero's toggle a frame later.
    /// </summary>
    public void on_btn_show_change_hero()
    {
        update_hero_2();
        update_hero_scroll();
        StartCoroutine(co_init_change_hero());
    }

    /// <summary>
    /// Waits one frame before touching the toggles, then switches on the first child whose name
    /// equals the hero in the active select slot. It stops at the first match.
    /// </summary>
    IEnumerator co_init_change_hero()
    {
        yield return null;
        int count = m_tgHeroList.transform.childCount - 1;
        for (int i = 0; i < count; ++i)
        {
            Transform child = m_tgHeroList.transform.GetChild(i);
            int heroID = int.Parse(child.name);
            if (m_selectedHeroIndex[m_selectHeroSlotIndex] == heroID)
            {
                child.GetComponent<Toggle>().isOn = true;
                yield break;
            }
        }
    }

    /// <summary>
    /// Only reacts to a toggle turning on; the name is the hero id. Ids above m_heroLimit and rows
    /// showing their lock are refused by switching the previous toggle back on.
    /// </summary>
    public void on_btn_select_hero(Toggle _toggle)
    {
        if (!_toggle.isOn)
        {
            return;
        }

        int index = int.Parse(_toggle.name);

        if (Globals.instance().m_heroLimit < index)
        {
            if (null != m_curHero)
                m_curHero.isOn = true;

            return;
        }

        if (_toggle.transform.Find("lock").gameObject.activeSelf)
        {
            if (null != m_curHero)
                m_curHero.isOn = true;

            return;
        }


        // The previously picked hero's spine goes back to skin "B" looping "idle"; the new pick
        // gets skin "W" looping "play". Each is reset to setup pose before its animation is set.
        if (m_curHero)
        {
            var obj = m_curHero.transform.Find("spineShadow");
            if (obj)
            {
                SkeletonGraphic graphic = obj.GetComponent<SkeletonGraphic>();
                {
                    graphic.initialSkinName = "B";
                    graphic.Skeleton.SetToSetupPose();
                    graphic.AnimationState.SetAnimation(0, "idle", true);
                }
            }
        }

        m_curHero = _toggle;

        {
            var obj = m_curHero.transform.Find("spineShadow");
            if (obj)
            {
                SkeletonGraphic graphic = obj.GetComponent<SkeletonGraphic>();
                {
                    graphic.initialSkinName = "W";
                    graphic.Skeleton.SetToSetupPose();
                    graphic.AnimationState.SetAnimation(0, "play", true);
                }
            }
        }


        // The pick goes into the slot chosen with on_btn_select_slot. If the same hero was in the
        // other slot, that slot becomes 0, which update_hero_2 draws as an empty question-mark
        // slot, so one hero never fills both.
        if (0 == m_selectHeroSlotIndex)
        {
            Globals.instance().firstHeroIndex = index;
            if (Globals.instance().secondHeroIndex == index)
            {
                Globals.instance().secondHeroIndex = 0;
            }               
        }
        else
        {
            Globals.instance().secondHeroIndex = index;
            if (Globals.instance().firstHeroIndex == index)
            {
                Globals.instance().firstHeroIndex = 0;
            }
        }

        update_hero_2();
    }

    /// <summary>
    /// Sets which select slot the next hero pick fills, and marks it with the UI_Box_07 sprite
    /// while every other slot gets UI_Box_08.
    /// </summary>
    public void on_btn_select_slot(int _index)
    {
        m_selectHeroSlotIndex = _index;
        for (int i = 0; i < m_selectHeroSlot2.Length; ++i)
        {
            Transform tr = m_selectHeroSlot2[i];
            Image img = tr.GetComponent<Image>();
            if (null != img)
            {
                if (_index == i)
                {
                    img.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_Box_07", "/04_UI/");
                }
                else
                {
                    img.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_Box_08", "/04_UI/");
                }                
            }
        }
    }

    /// <summary>
    /// Same order as the hero dialog: redraw the slot, redraw the list, then mark the current
    /// toggle a frame later.
    /// </summary>
    public void on_btn_show_change_mercenary()
    {
        update_mercenary_2();
        update_mercenary_scroll();
        StartCoroutine(co_init_change_mercenary());
    }

    /// <summary>
    /// Switches on the first child whose name equals the current mercenary id, after waiting one
    /// frame.
    /// </summary>
    IEnumerator co_init_change_mercenary()
    {
        yield return null;
        int count = m_tgMercenaryList.transform.childCount - 1;
        for (int i = 0; i < count; ++i)
        {
            Transform child = m_tgMercenaryList.transform.GetChild(i);
            int mcndID = int.Parse(child.name);
            if (m_selectedMercenaryIndex == mcndID)
            {
                child.GetComponent<Toggle>().isOn = true;
                yield break;
            }
        }
    }

    /// <summary>
    /// Same refusal rules as hero picking, using m_mercenaryLimit. There is only one mercenary
    /// slot, so an accepted pick updates both the local field and Globals.firstMercenaryIndex.
    /// </summary>
    public void on_btn_select_mercenary(Toggle _toggle)
    {
        if (!_toggle.isOn)
        {
            return;
        }

        int index = int.Parse(_toggle.name);

        if (Globals.instance().m_mercenaryLimit < index)
        {
            if (null != m_curMercenary)
                m_curMercenary.isOn = true;

            return;
        }

        if (_toggle.transform.Find("lock").gameObject.activeSelf)
        {
            if (null != m_curMercenary)
                m_curMercenary.isOn = true;

            return;
        }

        if (m_curMercenary)
        {
            var obj = m_curMercenary.transform.Find("spineShadow");
            if (obj)
            {
                SkeletonGraphic graphic = obj.GetComponent<SkeletonGraphic>();
                {
                    graphic.initialSkinName = "B";
                    graphic.Skeleton.SetToSetupPose();
                    graphic.AnimationState.SetAnimation(0, "idle", true);
                }
            }
        }

        m_curMercenary = _toggle;

        {
            var obj = m_curMercenary.transform.Find("spineShadow");
            if (obj)
            {
                SkeletonGraphic graphic = obj.GetComponent<SkeletonGraphic>();
                {
                    graphic.initialSkinName = "W";
                    graphic.Skeleton.SetToSetupPose();
                    graphic.AnimationState.SetAnimation(0, "play", true);
                }
            }
        }

        m_selectedMercenaryIndex = index;
        Globals.instance().firstMercenaryIndex = index;

        update_mercenary_2();
    }

    /// <summary>
    /// Rebuilds the 26-row hon list, then draws the select-dialog slots from Globals.
    /// </summary>
    public void on_btn_show_change_hon()
    {
        refresh_hon_list();
        update_hon_2();
    }

    /// <summary>
    /// Moves the highlight from the row at m_curHonIndex - 1 to the clicked row. The row's m_index
    /// holds the hon id set by refresh_hon_list, and the hon is put in the chosen slot only if the
    /// player has it at gLv above 0.
    /// </summary>
    public void on_click_hon_list(int _index)
    {
        Transform trChild = m_honList.m_scrollContent.transform.GetChild(_index);
        if (null == trChild)
            return;

        ScrollViewItem scrollItem = trChild.GetComponent<ScrollViewItem>();
        Transform trPrevChild = m_honList.m_scrollContent.transform.GetChild(m_curHonIndex - 1);
        if (trPrevChild)
        {
            Transform trSelect = trPrevChild.Find("Image_Select");
            if (trSelect)
            {
                trSelect.gameObject.SetActive(false);
            }
        }

        Transform trSelect2 = trChild.Find("Image_Select");
        if (trSelect2)
        {
            trSelect2.gameObject.SetActive(true);
        }
        m_curHonIndex = _index + 1;

        UnitUserData userData = DataManager.instance().get_unit_user_data(scrollItem.m_index, "Hon");
        if (null != userData && userData.gLv > 0)
        {
            Globals.instance().set_hon_index(m_selectHonSlotIndex, scrollItem.m_index);
        }

        update_hon_2();
    }

    /// <summary>
    /// Sets which hon slot the next list click fills, using the same selected and unselected box
    /// sprites as the hero slots.
    /// </summary>
    public void on_btn_select_hon_slot(int _index)
    {
        m_selectHonSlotIndex = _index;
        for (int i = 0; i < m_selectHonSlot2.Length; ++i)
        {
            Transform tr = m_selectHonSlot2[i];
            Image img = tr.GetComponent<Image>();
            if (null != img)
            {
                if (_index == i)
                {
                    img.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_Box_07", "/04_UI/");
                }
                else
                {
                    img.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_Box_08", "/04_UI/");
                }
            }
        }
    }
    #endregion

    #region main_dlg

    /// <summary>
    /// Draws the two main-dialog hero slots. A slot is locked when the stage disables it, shown as
    /// an empty question mark when its id is below 1 or has no user data, and otherwise shows icon,
    /// level and exp. Slots past the second are locked.
    /// </summary>
    public void update_hero_slot()
    {
        m_selectedHeroIndex[0] = Globals.instance().firstHeroIndex;
        m_selectedHeroIndex[1] = Globals.instance().secondHeroIndex;
        
        int i = 0;
        for (; i < m_selectedHeroIndex.Count; ++i)
        {
            if (m_heroSlot.Length <= i) continue;
            if (i == 0 && m_stageInfo.disableHero1 == true)     // 1 번째 영웅슬롯 잠금
            {
                lock_hero(m_heroSlot[i]);
                continue;
            }
            if (i == 1 && m_stageInfo.disableHero2 == true)     // 2 번째 영웅슬롯 잠금
            {
                lock_hero(m_heroSlot[i]);
                continue;
            }

            int id = m_selectedHeroIndex[i];
            if (id < 1)
            {
                unselect_hero(m_heroSlot[i]);
                continue;
            }

            UnitUserData userData = DataManager.instance().get_unit_user_data(id, "Hero");
            if (null == userData)
            {
                unselect_hero(m_heroSlot[i]);
                continue;
            }

            // hero
            var trEach = m_heroSlot[i];
            Button btn = trEach.GetComponent<Button>();  
            btn.interactable = true;

            Transform trLock = trEach.Find("lock");
            if (null != trLock)
            {
                trLock.gameObject.SetActive(false);
            }

            RawImage imgIcon = trEach.Find("Raw_Icon").GetComponent<RawImage>();
            if (null != imgIcon)
            {
                imgIcon.gameObject.SetActive(true);
                imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_" + id, "/Picture/");
                imgIcon.SetNativeSize();
            }

            Transform trLevel = trEach.Find("Image_Level");
            trLevel.gameObject.SetActive(true);
            Text txtLevel = trLevel.Find("Text").GetComponent<Text>();
            if (null != txtLevel)
            {
                // gLv counts from 0, so it is shown plus one: gLv 0 displays as Lv.1.
                txtLevel.text = "Lv." + (userData.gLv + 1);
            }

            Slider sliderExp = trEach.Find("Slider_Exp").GetComponent<Slider>();
            if (null != sliderExp)
            {
                sliderExp.gameObject.SetActive(true);
                // Exp progress within the current level is total exp minus the total for the level
                // below, divided by this level's gap. Example: gLv 2, s_expPerLevel[1] = 300, gExp
                // 350, gap 200 gives 50/200 = 0.25. Past the end of the gap table the bar is full.
                int prevLevel = 0;
                if (0 < userData.gLv)
                    prevLevel = PopupHeroRoom.s_expPerLevel[userData.gLv - 1];
                int currExp = userData.gExp - prevLevel;
                if (PopupHeroRoom.s_expGapPerLevel.Length > userData.gLv)
                    sliderExp.value = (float)currExp / PopupHeroRoom.s_expGapPerLevel[userData.gLv];
                else
                    sliderExp.value = 1;
            }
        }

        for (; i < m_heroSlot.Length; ++i)
        {
            lock_hero(m_heroSlot[i]);
        }
    }

    /// <summary>
    /// Locked look: lock shown, icon, level and exp hidden, and the button disabled so the slot
    /// cannot be opened.
    /// </summary>
    private void lock_hero(Transform hero)
    {
        Transform trLock = hero.Find("lock");
        if (null != trLock)
        {
            trLock.gameObject.SetActive(true);
        }

        Transform trIcon = hero.Find("Raw_Icon");
        if (null != trIcon)
        {
            trIcon.gameObject.SetActive(false);
        }

        Transform trLevel = hero.Find("Image_Level");
        trLevel.gameObject.SetActive(false);

        Slider sliderExp = hero.Find("Slider_Exp").GetComponent<Slider>();
        if (null != sliderExp)
        {
            sliderExp.gameObject.SetActive(false);
        }

        Button btn = hero.GetComponent<Button>();
        if (null != btn)
        {
            btn.interactable = false;
        }
    }

    /// <summary>
    /// Empty look: no lock, a question-mark icon, no level or exp, and the button left enabled so
    /// the player can pick a hero.
    /// </summary>
    private void unselect_hero(Transform hero)
    {
        Transform trLock = hero.Find("lock");
        if (null != trLock)
        {
            trLock.gameObject.SetActive(false);
        }

        Transform trIcon = hero.Find("Raw_Icon");
        if (null != trIcon)
        {
            trIcon.gameObject.SetActive(true);
            trIcon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "UI_Question", "/04_UI/");
            trIcon.GetComponent<RawImage>().SetNativeSize();
        }

        Transform trLevel = hero.Find("Image_Level");
        trLevel.gameObject.SetActive(false);

        Slider sliderExp = hero.Find("Slider_Exp").GetComponent<Slider>();
        if (null != sliderExp)
        {
            sliderExp.gameObject.SetActive(false);
        }

        Button btn = hero.GetComponent<Button>();
        if( null != btn )
        {
            btn.interactable = true;
        }
    }

    /// <summary>
    /// Draws the main-dialog mercenary slot. No pick or a stage that disables summons locks it with
    /// the button off; a pick with no user data gets the locked look but keeps the button enabled,
    /// as set just before.
    /// </summary>
    public void update_mercenary_slot()
    {
        int mercenaryIndex = Globals.instance().firstMercenaryIndex;
        if (mercenaryIndex < 1 || m_stageInfo.disableSummon == true)
        {
            lock_mercenary(m_mercenarySlot, true);
            return;
        }

        Button btnMercenary = m_mercenarySlot.GetComponent<Button>();
        if (null != btnMercenary)
        {
            btnMercenary.interactable = true;
        }

        UnitUserData userData = DataManager.instance().get_unit_user_data(mercenaryIndex, "Mercenary");
        if (userData == null)
        {
            lock_mercenary(m_mercenarySlot, false);
            return;
        }

        var trEach = m_mercenarySlot;
        Transform trLock = trEach.Find("lock");
        if (null != trLock)
        {
            trLock.gameObject.SetActive(false);
        }

        RawImage imgIcon = trEach.Find("Raw_Icon").GetComponent<RawImage>();
        if (null != imgIcon)
        {
            imgIcon.gameObject.SetActive(true);
            imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Mercenary" + mercenaryIndex, "/Picture/");
        }

        Transform trLevel = trEach.Find("Image_Level");
        trLevel.gameObject.SetActive(true);
        Text txtLevel = trLevel.Find("Text").GetComponent<Text>();
        if (null != txtLevel)
        {
            // Unlike heroes, mercenary gLv is shown as is, and the bar is gLv out of 10: level 5
            // fills half, and 10 or more fills it.
            txtLevel.text = "Lv." + userData.gLv;
        }

        Slider sliderExp = trEach.Find("Slider_Exp").GetComponent<Slider>();
        if (null != sliderExp)
        {
            sliderExp.gameObject.SetActive(true);
            sliderExp.value = userData.gLv / 10f;
        }
    }

    /// <summary>
    /// The pet slot always uses pet 1; only the stage's disablePet flag hides it. Its exp bar works
    /// like the hero one but uses the pet exp tables.
    /// </summary>
    public void update_pet_slot()
    {
        int petIndex = 1;
        if (petIndex < 1 || m_stageInfo.disablePet == true)
        {
            Transform trLock = m_petSlot.Find("lock");
            if (null != trLock)
            {
                trLock.gameObject.SetActive(true);
            }

            Transform trIcon = m_petSlot.Find("Raw_Icon");
            if (null != trIcon)
            {
                trIcon.gameObject.SetActive(false);
            }

            Transform trLevel = m_petSlot.Find("Image_Level");
            trLevel.gameObject.SetActive(false);

            Slider sliderExp = m_petSlot.Find("Slider_Exp").GetComponent<Slider>();
            if (null != sliderExp)
            {
                sliderExp.gameObject.SetActive(false);
            }
            return;
        }

        UnitUserData userData = DataManager.instance().get_unit_user_data(petIndex, "Pet");

        var trEach = m_petSlot;
        Transform trLock2 = trEach.Find("lock");
        if (null != trLock2)
        {
            trLock2.gameObject.SetActive(false);
        }

        RawImage imgIcon = trEach.Find("Raw_Icon").GetComponent<RawImage>();
        if (null != imgIcon)
        {
            imgIcon.gameObject.SetActive(true);
            imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_pet" + petIndex, "/Picture/");
        }

        Transform trLevel2 = trEach.Find("Image_Level");
        trLevel2.gameObject.SetActive(true);
        Text txtLevel = trLevel2.Find("Text").GetComponent<Text>();
        if (null != txtLevel)
        {
            // Pet level is shown without the plus one used for heroes.
            txtLevel.text = "Lv." + userData.gLv;
        }

        Slider sliderExp2 = trEach.Find("Slider_Exp").GetComponent<Slider>();
        if (null != sliderExp2)
        {
            sliderExp2.gameObject.SetActive(true);
            int prevLevel = 0;
            if (0 < userData.gLv)
                prevLevel = PopupHeroRoom.s_expPerPetLevel[userData.gLv - 1];
            int currExp = userData.gExp - prevLevel;
            if (PopupHeroRoom.s_expGapPerPetLevel.Length > userData.gLv)
                sliderExp2.value = (float)currExp / PopupHeroRoom.s_expGapPerPetLevel[userData.gLv];
            else
                sliderExp2.value = 1;
        }
    }

    /// <summary>
    /// Only toggles the main-dialog hon slot between locked and open; no hon texture is set here.
    /// </summary>
    void update_hon_slot()
    {
        m_honSlot.GetComponent<Button>().interactable = (m_stageInfo.disableHon != true);
        if (m_stageInfo.disableHon == true)
        {
            Transform trLock = m_honSlot.Find("lock");
            if (null != trLock)
            {
                trLock.gameObject.SetActive(true);
            }

            Transform trIcon = m_honSlot.Find("Raw_Icon");
            if (null != trIcon)
            {
                trIcon.gameObject.SetActive(false);
            }
            return;
        }

        Transform trLock2 = m_honSlot.Find("lock");
        if (null != trLock2)
        {
            trLock2.gameObject.SetActive(false);
        }

        RawImage imgIcon = m_honSlot.Find("Raw_Icon").GetComponent<RawImage>();
        if (null != imgIcon)
        {
            imgIcon.gameObject.SetActive(true);
        }
    }

    #endregion

    #region hero_list

    /// <summary>
    /// Select-dialog version of update_hero_slot with the same lock, empty and filled rules. It
    /// also scrolls the hero list back to the start, and locks extra slots without disabling their
    /// buttons.
    /// </summary>
    private void update_hero_2()
    {
        m_selectedHeroIndex[0] = Globals.instance().firstHeroIndex;
        m_selectedHeroIndex[1] = Globals.instance().secondHeroIndex;

        m_srHero.horizontalNormalizedPosition = 0;
        int i = 0;
        for (; i < m_selectedHeroIndex.Count; ++i)
        {
            if (m_selectHeroSlot2.Length <= i) continue;

            if (i == 0 && m_stageInfo.disableHero1 == true)     // 1 번째 영웅슬롯 잠금
            {
                lock_hero(m_selectHeroSlot2[i]);
                continue;
            }
            if (i == 1 && m_stageInfo.disableHero2 == true)     // 2 번째 영웅슬롯 잠금
            {
                lock_hero(m_selectHeroSlot2[i]);
                continue;
            }

            int id = m_selectedHeroIndex[i];
            if (id < 1)
            {
                unselect_hero(m_selectHeroSlot2[i]);
                continue;
            }

            UnitUserData userData = DataManager.instance().get_unit_user_data(id, "Hero");
            if (null == userData)
            {
                unselect_hero(m_selectHeroSlot2[i]);
                continue;
            }

            var trEach = m_selectHeroSlot2[i];

            Transform trLock = trEach.Find("lock");
            if (null != trLock)
            {
                trLock.gameObject.SetActive(false);
            }

            RawImage imgIcon = trEach.Find("Raw_Icon").GetComponent<RawImage>();
            if (null != imgIcon)
            {
                imgIcon.gameObject.SetActive(true);
                imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_" + id, "/Picture/");
                imgIcon.SetNativeSize();
            }

            Transform trLevel = trEach.Find("Image_Level");
            trLevel.gameObject.SetActive(true);
            Text txtLevel = trLevel.Find("Text").GetComponent<Text>();
            if (null != txtLevel)
            {
                txtLevel.text = "Lv." + (userData.gLv + 1);
            }

            Slider sliderExp = trEach.Find("Slider_Exp").GetComponent<Slider>();
            if (null != sliderExp)
            {
                sliderExp.gameObject.SetActive(true);
                int prevLevel = 0;
                if (0 < userData.gLv)
                    prevLevel = PopupHeroRoom.s_expPerLevel[userData.gLv - 1];
                int currExp = userData.gExp - prevLevel;
                if (PopupHeroRoom.s_expGapPerLevel.Length > userData.gLv)
                    sliderExp.value = (float)currExp / PopupHeroRoom.s_expGapPerLevel[userData.gLv];
                else
                    sliderExp.value = 1;
            }
        }

        for (; i < m_selectHeroSlot2.Length; ++i)
        {
            var trEach = m_selectHeroSlot2[i];

            Transform trLock = trEach.Find("lock");
            if (null != trLock)
            {
                trLock.gameObject.SetActive(true);
            }

            Transform trIcon = trEach.Find("Raw_Icon");
            if (null != trIcon)
            {
                trIcon.gameObject.SetActive(false);
            }

            Transform trLevel = trEach.Find("Image_Level");
            trLevel.gameObject.SetActive(false);

            Slider sliderExp = trEach.Find("Slider_Exp").GetComponent<Slider>();
            if (null != sliderExp)
            {
                sliderExp.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each child's name is a hero id. Unowned heroes hide their spines and exp, and show either
    /// the lock or the plain icon depending on the row's position compared with m_heroLimit. Owned
    /// heroes show their spines and exp bar.
    /// </summary>
    public void update_hero_scroll()
    {
        int count = m_tgHeroList.transform.childCount;
        for (int i = 0; i < count; ++i)
        {
            Transform child = m_tgHeroList.transform.GetChild(i);
            int heroID = int.Parse(child.name);
            UnitUserData userData = DataManager.instance().get_unit_user_data(heroID, "Hero");
            if (null == userData)
            {
                if (Globals.instance().m_heroLimit <= i)
                {
                    child.Find("lock").gameObject.SetActive(false);
                    child.Find("Raw_Icon").gameObject.SetActive(true);
                }
                else
                {
                    child.Find("lock").gameObject.SetActive(true);
                    child.Find("Raw_Icon").gameObject.SetActive(false);
                }

                child.Find("check").gameObject.SetActive(false);
                child.Find("spineShadow").gameObject.SetActive(false);
                child.Find("spineHero").gameObject.SetActive(false);

                Transform trLevel = child.Find("Image_Level");
                if (null != trLevel)
                {
                    trLevel.gameObject.SetActive(false);
                }

                Slider sliderExp = child.Find("Slider_Exp").GetComponent<Slider>();
                if (null != sliderExp)
                {
                    sliderExp.gameObject.SetActive(false);
                }
                continue;
            }

            child.Find("lock").gameObject.SetActive(false);
            child.Find("Raw_Icon").gameObject.SetActive(false);
            child.Find("spineShadow").gameObject.SetActive(true);
            child.Find("spineHero").gameObject.SetActive(true);

            Transform trLevel2 = child.Find("Image_Level");
            if (null != trLevel2)
            {
                trLevel2.gameObject.SetActive(false);
            }
            Text txtLevel2 = trLevel2.Find("Text").GetComponent<Text>();
            if (null != txtLevel2)
            {
                txtLevel2.text = "Lv." + (userData.gLv + 1);
            }

            Slider sliderExp2 = child.Find("Slider_Exp").GetComponent<Slider>();
            if (null != sliderExp2)
            {
                sliderExp2.gameObject.SetActive(true);
                int prevLevel = 0;
                if (0 < userData.gLv)
                    prevLevel = PopupHeroRoom.s_expPerLevel[userData.gLv - 1];
                int currExp = userData.gExp - prevLevel;
                if (PopupHeroRoom.s_expGapPerLevel.Length > userData.gLv)
                    sliderExp2.value = (float)currExp / PopupHeroRoom.s_expGapPerLevel[userData.gLv];
                else
                    sliderExp2.value = 1;
            }
        }
    }

    /// <summary>
    /// Select-dialog version of update_mercenary_slot; it resets the mercenary scroll to the start
    /// and leaves the slot button's state unchanged in the filled case.
    /// </summary>
    void update_mercenary_2()
    {
        m_srMercenary.horizontalNormalizedPosition = 0;

        int mercenaryIndex = Globals.instance().firstMercenaryIndex;
        if (mercenaryIndex < 1 || m_stageInfo.disableSummon == true)
        {
            lock_mercenary(m_mercenarySlot2, true);
            return;
        }

        UnitUserData userData = DataManager.instance().get_unit_user_data(mercenaryIndex, "Mercenary");
        if (userData == null)
        {
            lock_mercenary(m_mercenarySlot2, false);
            return;
        }

        var trEach = m_mercenarySlot2;
        Transform trLock = trEach.Find("lock");
        if (null != trLock)
        {
            trLock.gameObject.SetActive(false);
        }

        RawImage imgIcon = trEach.Find("Raw_Icon").GetComponent<RawImage>();
        if (null != imgIcon)
        {
            imgIcon.gameObject.SetActive(true);
            imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Mercenary" + mercenaryIndex, "/Picture/");
        }

        Transform trLevel = trEach.Find("Image_Level");
        trLevel.gameObject.SetActive(true);
        Text txtLevel = trLevel.Find("Text").GetComponent<Text>();
        if (null != txtLevel)
        {
            txtLevel.text = "Lv." + userData.gLv;
        }

        Slider sliderExp = trEach.Find("Slider_Exp").GetComponent<Slider>();
        if (null != sliderExp)
        {
            sliderExp.gameObject.SetActive(true);
            sliderExp.value = userData.gLv / 10f;
        }
    }

    /// <summary>
    /// Gives a mercenary slot the locked look. The button is disabled only when _lockButton is
    /// true, so callers can keep an unowned pick clickable.
    /// </summary>
    private void lock_mercenary(Transform mercenary, bool _lockButton)
    {
        Transform trLock = mercenary.Find("lock");
        if (null != trLock)
        {
            trLock.gameObject.SetActive(true);
        }

        Transform trIcon = mercenary.Find("Raw_Icon");
        if (null != trIcon)
        {
            trIcon.gameObject.SetActive(false);
        }

        Transform trLevel = mercenary.Find("Image_Level");
        trLevel.gameObject.SetActive(false);

        Slider sliderExp = mercenary.Find("Slider_Exp").GetComponent<Slider>();
        if (null != sliderExp)
        {
            sliderExp.gameObject.SetActive(false);
        }

        if (_lockButton)
        {
            Button btn = mercenary.GetComponent<Button>();
            if (null != btn)
            {
                btn.interactable = false;
            }
        }
    }

    /// <summary>
    /// Unlike the hero list, a mercenary counts as unowned both without user data and at gLv below
    /// 1. Owned ones show their level and an exp bar of gLv out of 10.
    /// </summary>
    public void update_mercenary_scroll()
    {
        int count = m_tgMercenaryList.transform.childCount;
        for (int i = 0; i < count; ++i)
        {
            Transform child = m_tgMercenaryList.transform.GetChild(i);
            int mercenaryIndex = int.Parse(child.name);
            UnitUserData userData = DataManager.instance().get_unit_user_data(mercenaryIndex, "Mercenary");
            if (userData == null || userData.gLv < 1)
            {
                if (Globals.instance().m_mercenaryLimit <= i)
                {
                    child.Find("lock").gameObject.SetActive(false);
                    child.Find("Raw_Icon").gameObject.SetActive(true);
                }
                else
                {
                    child.Find("lock").gameObject.SetActive(true);
                    child.Find("Raw_Icon").gameObject.SetActive(false);
                }

                child.Find("check").gameObject.SetActive(false);
                child.Find("spineShadow").gameObject.SetActive(false);
                child.Find("spineHero").gameObject.SetActive(false);

                Transform trLevel = child.Find("Image_Level");
                if (null != trLevel)
                {
                    trLevel.gameObject.SetActive(false);
                }

                Slider sliderExp = child.Find("Slider_Exp").GetComponent<Slider>();
                if (null != sliderExp)
                {
                    sliderExp.gameObject.SetActive(false);
                }
            }
            else
            {
                child.Find("lock").gameObject.SetActive(false);
                child.Find("Raw_Icon").gameObject.SetActive(false);
                child.Find("spineShadow").gameObject.SetActive(true);
                child.Find("spineHero").gameObject.SetActive(true);

                Transform trLevel = child.Find("Image_Level");
                if (null != trLevel)
                {
                    trLevel.gameObject.SetActive(true);
                    Text txtLevel = trLevel.Find("Text").GetComponent<Text>();
                    if (null != txtLevel)
                    {
                        txtLevel.text = "Lv." + userData.gLv;
                    }
                }

                Slider sliderExp = child.Find("Slider_Exp").GetComponent<Slider>();
                if (null != sliderExp)
                {
                    sliderExp.gameObject.SetActive(true);
                    sliderExp.value = userData.gLv / 10f;
                }
            }
        }
    }

    #endregion

    #region hon_list

    /// <summary>
    /// Fills the first m_honSoltCount select slots, but no more than 4, from Globals and locks the
    /// rest: with a count of 2, slots 0 and 1 are filled and 2 and 3 are locked. A hon with no data
    /// or gLv below 1 is shown as empty.
    /// </summary>
    private void update_hon_2()
    {
        int i = 0;
        for (; i < m_honSoltCount && i < 4; ++i)
        {
            int id = Globals.instance().get_hon_index(i);
            if (id < 1)
            {
                unselect_hon_slot(i);
                continue;
            }

            UnitUserData userData = DataManager.instance().get_unit_user_data(id, "Hon");
            if (null == userData || userData.gLv < 1)
            {
                unselect_hon_slot(i);
                continue;
            }

            var trEach = m_selectHonSlot2[i];
            Transform trLock = trEach.Find("lock");
            if (null != trLock)
            {
                trLock.gameObject.SetActive(false);
            }

            RawImage imgIcon = trEach.Find("Raw_Icon").GetComponent<RawImage>();
            if (null != imgIcon)
            {
                imgIcon.gameObject.SetActive(true);
                // The icon is forced to 100 by 100 instead of native size.
                imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_mon" + id, "/Picture/");
                ((RectTransform)imgIcon.transform).sizeDelta = new Vector2(100, 100);
            }

            Transform trLevel = trEach.Find("Image_Level");
            trLevel.gameObject.SetActive(true);
            Text txtLevel = trLevel.Find("Text").GetComponent<Text>();
            if (null != txtLevel)
            {
                txtLevel.text = "Lv." + userData.gLv;
            }

            Button btn = trEach.GetComponent<Button>();
            if (null != btn)
            {
                btn.interactable = true;
            }
        }

        for (; i < 4; ++i)
        {
            lock_hon_slot(i);
        }
    }

    /// <summary>
    /// Locked hon slot: lock shown, icon and level hidden, and the button disabled so the slot
    /// cannot be picked.
    /// </summary>
    private void lock_hon_slot(int index)
    {
        Transform trEach = m_selectHonSlot2[index];

        Transform trLock = trEach.Find("lock");
        if (null != trLock)
        {
            trLock.gameObject.SetActive(true);
        }

        Transform trIcon = trEach.Find("Raw_Icon");
        if (null != trIcon)
        {
            trIcon.gameObject.SetActive(false);
        }

        Transform trLevel = trEach.Find("Image_Level");
        trLevel.gameObject.SetActive(false);

        Button btn = trEach.GetComponent<Button>();
        if (null != btn)
        {
            btn.interactable = false;
        }
    }

    /// <summary>
    /// Empty but open hon slot: a question-mark icon and an enabled button, so it can still be
    /// chosen as the target.
    /// </summary>
    private void unselect_hon_slot(int index)
    {
        Transform trEach = m_selectHonSlot2[index];

        Transform trLock = trEach.Find("lock");
        if (null != trLock)
        {
            trLock.gameObject.SetActive(false);
        }

        Transform trIcon = trEach.Find("Raw_Icon");
        if (null != trIcon)
        {
            trIcon.gameObject.SetActive(true);
            trIcon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "UI_Question", "/04_UI/");
            trIcon.GetComponent<RawImage>().SetNativeSize();
        }

        Transform trLevel = trEach.Find("Image_Level");
        trLevel.gameObject.SetActive(false);

        Button btn = trEach.GetComponent<Button>();
        if (null != btn)
        {
            btn.interactable = true;
        }
    }

    /// <summary>
    /// The list always has 26 rows, and row i stands for hon id i + 1. The row's m_index gets the
    /// returned data's id, which on_click_hon_list uses as the hon id, and m_count gets its exp.
    /// </summary>
    void refresh_hon_list()
    {
        m_honList.m_noOfItems = 26;
        m_honList.initialize_list(true);
        Transform listContainer = m_honList.m_scrollContent.transform;

        for (int i = 0; i < listContainer.childCount; ++i)
        {

            ScrollViewItem viewItem = listContainer.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == viewItem)
                continue;

            int heroID = i + 1;
            UnitUserData itemData = DataManager.instance().get_unit_user_data(heroID, "Hon", true);
            viewItem.m_index = itemData.id;

            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(itemData.id, "Hon");
            if (itemInfo.id <= 0)
                continue;

            // 아이템 카드
            Transform trCard = viewItem.transform.Find("Image_Card");
            if (null != trCard)
            {
                ItemCard card = trCard.GetComponent<ItemCard>();
                if (card)
                {
                    int level = itemData.gLv;
                    // The card shows the item's level entry at index gLv, so a gLv of 0 uses the
                    // first level entry.
                    card.init(itemData, itemInfo.levels[level]);
                }

                Button btnSelect = trCard.GetComponent<Button>();
                if (null != btnSelect)
                {
                    // The row index is copied so each lambda keeps its own value, and old
                    // listeners are removed because rows are reused on every refresh.
                    int index = i;
                    btnSelect.onClick.RemoveAllListeners();
                    btnSelect.onClick.AddListener(() => {
                        on_click_hon_list(index);
                    });
                }
            }

            viewItem.m_count = itemData.gExp;
        }
    }
    #endregion
}
