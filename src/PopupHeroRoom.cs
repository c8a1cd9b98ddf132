/*
 * Shows the player's units in a popup and upgrades them, with one tab per unit kind: heroes
 * (stats, skills and feeding food for growth exp), hon units (levelled with pieces and gold), and
 * mercenaries (levelled with gold). update_ui switches tabs; type 2 has no content. OnEnable runs
 * a coroutine that, over several frames, builds the hero slots, loads the owned food, then draws
 * the current hero and the remembered tab. Click handlers change one of the selection index fields
 * and then call the matching update methods, which read that index and fill the widgets. Foods
 * move unit by unit between m_curFoods and m_selectedFoods until on_btn_eat_food adds their exp,
 * saves through DataManager and takes gold through Globals.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using UnityEngine.Events;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using Spine;
using Spine.Unity;

/// <summary>
/// Popup behaviour whose inspector-assigned widgets are grouped by tab below; every update method
/// writes into these references, so each must be assigned in the scene.
/// </summary>
[Serializable]
public class PopupHeroRoom : PopupBase
{
    //Hero 1,2
    public ToggleGroup   m_selectHero       = null;
    public GameObject	 m_heroInfo		    = null;
    public GameObject	 m_heroGrowup		= null;
    public GameObject	 m_heroDetail		= null;
    public TextMeshProUGUI m_level			= null;
    public RawImage		 m_rawAvatarBG	    = null;
    public SkeletonGraphic m_avatar         = null;
    public SkeletonGraphic m_shadow         = null;
    public Text			 m_name			    = null;
    public Text			 m_description	    = null;
    public Slider		 m_heroExp		    = null;
    public TextMeshProUGUI m_txtHeroExp	    = null;
    public TextMeshProUGUI m_hp			    = null;
    public Slider		 m_sliderHP		    = null;
    public TextMeshProUGUI m_attack		    = null;
    public Slider		 m_sliderAttack	    = null;
    public GameObject	 m_bow			    = null;
    public TextMeshProUGUI m_attackBow		= null;
    public Slider		 m_sliderBow		= null;
    public TextMeshProUGUI m_defence		= null;
    public Slider		 m_sliderDefence	= null;
    public TextMeshProUGUI m_magicDefence	= null;
    public Slider		 m_sliderMagicDefence = null;
    public TextMeshProUGUI m_mobility		= null;
    public Slider		 m_sliderMobility	= null;
    public RawImage		 m_skillIcon1		= null;
    public Text			 m_skillName1		= null;
    public Text			 m_skillDesc1		= null;
    public Text			 m_skillType1		= null;
    public Text			 m_skillOpen1		= null;
    public RawImage		 m_skillIcon2		= null;
    public Text			 m_skillName2		= null;
    public Text			 m_skillDesc2		= null;
    public Text			 m_skillType2		= null;
    public Text			 m_skillOpen2		= null;
    public RawImage		 m_skillIcon3		= null;
    public Text			 m_skillName3		= null;
    public Text			 m_skillDesc3		= null;
    public Text			 m_skillType3		= null;
    public Text			 m_skillOpen3		= null;
    public Text			 m_skillDetail		= null;
    public Slider		 m_heroExpG			= null;
    public TextMeshProUGUI m_txtHeroExpG	= null;
    public Slider		 m_heroExpNext		= null;
    public TextMeshProUGUI m_txtHeroExpNext = null;
    public DynamicScrollView	m_foodList	= null;
    public TextMeshProUGUI m_txtNeedGold	= null;
    public TextMeshProUGUI m_txtSumExp		= null;
    public Button		 m_btnEatFoods		= null;
    public SkeletonGraphic m_spineEff		= null;
    public ScrollViewItem[]	m_itemSelectedFoods	= null;
    //Hon
    public RawImage		 m_rawHonBG		= null;
    public SkeletonGraphic m_spineHon   = null;
    public Text			 m_nameHon		= null;
    public Text			 m_descriptionHon = null;
    public Text			 m_honCost		= null;
    public Text			 m_honLevel		= null;
    public GameObject[]	 m_honStars = null;
    public Text			 m_hpHon		= null;
    public Text			 m_attackHon	= null;
    public GameObject	 m_bowHon		= null;
    public Text			 m_attackBowHon	= null;
    public Text			 m_defenceHon	= null;
    public Text			 m_magicDefenceHon = null;
    public Text			 m_mobilityHon	= null;
    public DynamicScrollView	m_honList	= null;
    public TextMeshProUGUI m_txtHonNeedGold	= null;
    public Button		 m_btnHonUpgrade	= null;
    //Mercenary
    public SkeletonGraphic m_mercenaryAvatar	= null;
    public SkeletonGraphic m_mercenaryShadow	= null;
    public Button		m_mercenarySelect		= null;
    public Text			m_mercenarySelectText	= null;
    public Text			m_mercenaryName			= null;
    public Text			m_mercenaryDescription	= null;
    public Text			m_mercenaryLevel		= null;
    public Text			m_mercenaryHp			= null;
    public Text			m_mercenaryAttack		= null;
    public GameObject	 m_mercenaryBow			= null;
    public Text			m_mercenaryAttackBow	= null;
    public Text			m_mercenaryDefence		= null;
    public Text			m_mercenaryMagicDefence = null;
    public Text			 m_mercenaryNumOfMan	= null;
    public Text			 m_mercenaryDuration	= null;
    public DynamicScrollView	m_mercenaryList	= null;
    public TextMeshProUGUI m_txtMercenaryNeedGold = null;
    public Button		 m_btnMercenaryUpgrade	= null;
    //HeroGrowUp
    public static ObscuredInt[] s_expGapPerLevel = new ObscuredInt[9] { 100, 200, 300, 500, 800, 1000, 1500, 2000, 2500 };
    /// <summary>
    /// Running totals of s_expGapPerLevel: entry i is the total exp needed to pass level i (100,
    /// 100+200=300, 300+300=600 …). Level-ups compare gExp against these; the bar subtracts entry
    /// gLv-1 and divides by the gap.
    /// </summary>
    public static ObscuredInt[] s_expPerLevel = new ObscuredInt[9] { 100, 300, 600, 1100, 1900, 2900, 4400, 6400, 8900 };
    public static ObscuredInt[] s_expGapPerPetLevel = new ObscuredInt[3] { 150, 250, 450 };
    /// <summary>
    /// Running totals of s_expGapPerPetLevel, built the same way as s_expPerLevel: 150,
    /// 150+250=400, 400+450=850.
    /// </summary>
    public static ObscuredInt[] s_expPerPetLevel = new ObscuredInt[3] { 150, 400, 850 };
    //HonBuy
    public static ObscuredInt[] s_needCardPerHonLevel = new ObscuredInt[10] { 1, 3, 6, 9, 12, 15, 18, 21, 24, 27 };
    /// <summary>
    /// Gold for the same hon upgrade, indexed by current gLv; update_hon shows it, and it drops to
    /// "0" once gLv reaches 10.
    /// </summary>
    public static ObscuredInt[] s_needGoldPerHonLevel = new ObscuredInt[10] { 0, 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 5000 };
    /// <summary>
    /// Growth scale for hon stats, indexed by gLv-1 in update_hon_info, e.g. gLv 4 uses 0.4.
    /// </summary>
    public static ObscuredFloat[] s_statRatePerHonLevel = new ObscuredFloat[10] { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1.0f };
    //MercenaryGrowUp
    public static ObscuredInt[] s_needGoldPerMerLevel = new ObscuredInt[10] { 0, 1500, 2000, 2500, 2500, 3000, 3000, 3500, 3500, 4000 };

    /// <summary>
    /// 1-based hero id of the shown hero; it is also the name of its slot toggle, and it is clamped
    /// to Globals m_heroLimit.
    /// </summary>
    private int m_curHeroIndex  = 1;
    /// <summary>
    /// Last accepted hero toggle, turned back on when the player picks a slot above the hero limit.
    /// </summary>
    private Toggle m_curHero    = null;
    /// <summary>
    /// Owned food with remaining counts; each click moves one unit into m_selectedFoods, and rows
    /// are dropped at zero.
    /// </summary>
    private List<ItemUserData> m_curFoods       = null;
    /// <summary>
    /// Food chosen for feeding, one entry per food id with a count; refresh_selected_food shows at
    /// most six entries.
    /// </summary>
    private List<ItemUserData> m_selectedFoods  = null;
    private List<string> m_listHeroMotion = new List<string>();
    private int m_curHero2Index     = 1;
    private Toggle m_curHero2       = null;
    private Toggle m_curPet         = null;
    private List<ItemUserData> m_selectedPetFoods = null;
    private List<string> m_listPetMotion = new List<string>();
    //Hon
    private int m_curHonIndex   = 1;
    private Toggle m_curHon     = null;
    private List<ItemUserData> m_curHonFoods = null;
    private List<ItemUserData> m_selectedHonFoods = null;
    private List<string> m_listHonMotion = new List<string>();
    /// <summary>
    /// 1-based mercenary id shown in the mercenary tab, ids 1 to 4 in refresh_mercenary_list.
    /// </summary>
    private int m_curMercenaryIndex   = 1;
    private List<string> m_listMercenaryMotion = new List<string>();

    /// <summary>
    /// Current tab (1 hero, 3 hon, 4 mercenary); it is kept across disable so co_on_enable reopens
    /// the same tab.
    /// </summary>
    private int m_type = 1;
    /// <summary>
    /// Chooses between the stat/skill view and the feeding view whenever the hero view is redrawn;
    /// co_on_enable sets it true.
    /// </summary>
    public bool isHeroInfo
    {
        get;
        set;
    }
    public bool isPetInfo
    {
        get;
        set;
    }
    public bool isHonInfo
    {
        get;
        set;
    }

    // Member Method
    //--------------------------------------------------------------
    void Awake()
    {
        
    }
    //--------------------------------------------------------------
    public void OnEnable()
    {
        // Runs as a coroutine so the setup below can spread its work across frames with yield.
        StartCoroutine(co_on_enable());
    }
    //--------------------------------------------------------------
    IEnumerator co_on_enable()
    {
        // Builds the hero slots and turns on the current hero's toggle before any hero panel is
        // drawn.
        update_hero_scroll();
        yield return null;
        isHeroInfo = true;
        // The food list and the empty selection must both exist before update_hero_growth, which
        // reads both lists.
        m_curFoods = DataManager.instance().m_userData.get_item_list("Food");
        m_selectedFoods = new List<ItemUserData>();
        m_btnEatFoods.interactable = false;
        m_txtNeedGold.text = "0";
        m_txtSumExp.text = "+Exp\n0";
        update_hero();
        update_hero_growth();
        yield return null;
        // Redraws the remembered tab; for tab 1 this draws the hero again and chooses info or
        // growth from isHeroInfo.
        update_ui(m_type);
        isPetInfo = false;
        m_selectedPetFoods = new List<ItemUserData>();
    }
    //--------------------------------------------------------------
    public void OnDisable()
    {
    }
    //--------------------------------------------------------------
    public void on_btn_select_hero(Toggle _toggle)
    {
        // Toggle groups also report toggles turning off; only the toggle that turns on is handled.
        if(_toggle.isOn == false)
        {
            return;
        }
        // Slot toggles are named with their hero id, so "3" selects hero 3; a name that is not a
        // number makes int.Parse throw.
        int nIndex = int.Parse(_toggle.name);
        // A slot above the hero limit is refused by turning the previous toggle back on, so the
        // selection does not change.
        if (Globals.instance().m_heroLimit < nIndex)
        {
            if (null != m_curHero)
            {
                m_curHero.isOn = true;
            }
            return;
        }
        m_curHero = _toggle;
        update_hero_ui(nIndex);
    }
    //--------------------------------------------------------------
    public void on_btn_selected_hero()
    {
        // Redraws the hero and its stat/skill view without changing isHeroInfo.
        update_hero();
        update_hero_info();
    }
    //--------------------------------------------------------------
    public void on_btn_skill_detail(string _key)
    {
        m_heroDetail.SetActive(true);
        // The text key joins "hero", the current id and the given suffix, e.g. hero 2 with suffix
        // "X" gives "hero2X".
        string key = "hero" + m_curHeroIndex + _key;
        m_skillDetail.text = LocalTextLoader.instance().get_string(key);
    }
    //--------------------------------------------------------------
    public void on_click_food(int _index)
    {
        // _index is the row position bound by refresh_food, and it matches the position in
        // m_curFoods.
        Transform tr = m_foodList.m_scrollContent.transform.GetChild(_index);
        if(null == tr)
        {
            return;
        }
        ScrollViewItem item = tr.GetComponent<ScrollViewItem>();
        // The row's count must equal the data's count; a row out of step with m_curFoods is
        // ignored rather than changing the wrong entry.
        if(item.m_count != m_curFoods[_index].cnt)
        {
            return;
        }
        ItemUserData data = m_curFoods[_index];
        // The selected area has exactly six fixed slots, which refresh_selected_food fills up to
        // index 5. A seventh distinct food type is refused before a unit of it is taken.
        if(m_selectedFoods.Count >= 6 && !m_selectedFoods.Exists(f => f.id == data.id))
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("select_food_limit"), this.gameObject, false, "select_food_limit");
            return;
        }
        // Takes one unit from stock; at zero the entry leaves m_curFoods, and the refresh below
        // then removes its row.
        item.m_count--;
        data.cnt--;
        if (data.cnt <= 0)
        {
            m_curFoods.Remove(data);
        }
        ItemUserData selectedFood = null;
        // Adds the unit to the selected entry with the same id; if there is none, a new entry with
        // count 1 is appended.
        for(int i = 0; i < m_selectedFoods.Count; i++)
        {
            if(m_selectedFoods[i].id == data.id)
            {
                selectedFood = m_selectedFoods[i];
                selectedFood.cnt += 1;
            }
        }
        if (selectedFood == null)
        {
            selectedFood = new ItemUserData(data.id, data.type, 1, 0);
            m_selectedFoods.Add(selectedFood);
        }
        // Always true at this point, because a unit was just added.
        m_btnEatFoods.interactable = (m_selectedFoods.Count > 0);
        // Recomputes the gold and exp totals and the level preview, then rebuilds both lists with
        // the new counts.
        update_food_exp();

        update_hero_growth();
    }
    //--------------------------------------------------------------
    public void on_click_selected_food(int _index)
    {
        // Slots past m_selectedFoods.Count are hidden by refresh_selected_food, so clicks arrive
        // only from filled slots.
        if(_index >= m_itemSelectedFoods.Length)
        {
            return;
        }
        ScrollViewItem item = m_itemSelectedFoods[_index];
        if(item.m_count != m_selectedFoods[_index].cnt)
        {
            return;
        }
        ItemUserData data = m_selectedFoods[_index];
        item.m_count--;
        data.cnt--;
        // Selected entries that reach zero are removed, which moves the later ones up one slot at
        // the next refresh.
        if (data.cnt <= 0)
        {
            m_selectedFoods.Remove(data);
        }
        m_btnEatFoods.interactable = (m_selectedFoods.Count > 0);

        // Returns the unit to stock: it is merged into the entry with the same id, or appended at
        // the end if the id was used up.
        ItemUserData curFood = null;
        for (int i = 0; i < m_curFoods.Count; i++)
        {
            if (m_curFoods[i].id == data.id)
            {
                curFood = m_curFoods[i];
                curFood.cnt += 1;
            }
        }
        if(curFood == null)
        {
            curFood = new ItemUserData(data.id, data.type, 1, 0);
            m_curFoods.Add(curFood);
        }
        update_food_exp();

        update_hero_growth();

    }
    //--------------------------------------------------------------
    public void on_btn_eat_food()
    {
        // Totals exp and gold the same way update_foods_exp does; a food missing from the table,
        // or lacking the "exp" or "need_gold" stat, adds nothing. Two units with exp 50 and
        // need_gold 100 give exp 100 and gold 200.
        int exp = 0;
        int needGold = 0;
        for(int i = 0; i < m_selectedFoods.Count; i++)
        {
            ItemUserData userData = m_selectedFoods[i];
            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(userData.id, "Food");
            if(itemInfo.id <= 0)
            {
                continue;
            }
            if(false == itemInfo.dicStat.ContainsKey("exp") || false == itemInfo.dicStat.ContainsKey("need_gold"))
            {
                continue;
            }
            exp += int.Parse(itemInfo.dicStat["exp"]) * userData.cnt;
            needGold += (int.Parse(itemInfo.dicStat["need_gold"]) * userData.cnt);
        }
        // Gold is checked before anything changes, so a refusal leaves the hero, the foods and the
        // gold as they were.
        if (Globals.instance().curGold < needGold)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("not_enough_gold"), this.gameObject);
            return;
        }
		m_spineEff.gameObject.SetActive(true);

        UnitUserData userHero = DataManager.instance().get_unit_user_data(m_curHeroIndex, "Hero", false);
        userHero.gExp += exp;
        // Raises gLv past every cumulative threshold the new exp exceeds. From gLv 0 with 650 exp:
        // 100, 300 and 600 are below it, so gLv becomes 3 (shown "Lv.4"). The comparison is
        // strict, so exactly 600 stays at 2, and gLv never passes 9.
        for(int i = userHero.gLv; i < s_expPerLevel.Length; i++)
        {
            if (s_expPerLevel[i] < userHero.gExp)
            {
                userHero.gLv = i + 1;
            }
        }
        // Saves the hero data, deletes the eaten food and saves the items, then deducts the gold.
        DataManager.instance().save_etc_data5();
        DataManager.instance().m_userData.delete_food(m_selectedFoods);
        DataManager.instance().save_etc_data1();
        Globals.instance().curGold -= needGold;
        // The food list is read again from user data because the eaten units were deleted there;
        // the selection is then emptied.
        m_curFoods = DataManager.instance().m_userData.get_item_list("Food");
        m_selectedFoods.Clear();
        m_txtNeedGold.text = "0";
        m_txtSumExp.text = "+Exp\n0";
        update_hero();
        // Switches to the hero tab and redraws it, then updates the slot levels and exp bars for
        // the new totals.
        update_ui(1);
        update_hero_scroll();
    }
    //--------------------------------------------------------------
    public void on_btn_hero_clicked()
    {
        // Plays one motion chosen at random from those collected in update_hero, then queues a
        // looping "idle" after it.
        int idx = UnityEngine.Random.Range(0, m_listHeroMotion.Count - 1);
        m_avatar.AnimationState.SetAnimation(0, m_listHeroMotion[idx], false);
        m_avatar.AnimationState.AddAnimation(0, "idle", true, 0);
    }
    //--------------------------------------------------------------
    public void on_click_hon_list(int _index)
    {
        Transform tr = m_honList.m_scrollContent.transform.GetChild(_index);
        if (null == tr)
        {
            return;
        }
        ScrollViewItem item = tr.GetComponent<ScrollViewItem>();
        // Hon ids are list position plus one, so the previously highlighted row is child
        // m_curHonIndex-1.
        Transform tierPrev = m_honList.m_scrollContent.transform.GetChild(m_curHonIndex - 1);
        if (tierPrev)
        {
            Transform imgSelect = tierPrev.Find("Image_Select");
            if (imgSelect)
            {
                imgSelect.gameObject.SetActive(false);
            }
        }
        Transform imgSelectNext = tr.Find("Image_Select");
        if (imgSelectNext)
        {
            imgSelectNext.gameObject.SetActive(true);
        }
        // m_index was set to the row position in refresh_hon_list, so adding one gives the hon id.
        update_hon_ui(item.m_index + 1);
    }
    //--------------------------------------------------------------
    public void on_btn_upgrade_hon()
    {
        int honID = m_curHonIndex;
        UnitUserData unitUserData = DataManager.instance().get_unit_user_data(honID, "Hon", true);
        // The cost tables have 10 entries indexed by gLv, so levels above 9 cannot be upgraded.
        if (unitUserData.gLv > 9)
        {
            return;
        }
        _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(unitUserData.id, "Hon");
        if (itemInfo.id <= 0)
        {
            return;
        }
        // Pieces are stored as a "HonPiece" item with the same id as the hon.
        ItemUserData card = DataManager.instance().m_userData.find_item(honID, "HonPiece", true);
        // For example, at gLv 2 the upgrade needs 6 pieces and 1000 gold; too few pieces returns
        // without a message.
        int needPieces = s_needCardPerHonLevel[unitUserData.gLv];
        if (card.cnt < needPieces)
        {
            return;
        }
        int needGold = s_needGoldPerHonLevel[unitUserData.gLv];
        if (Globals.instance().curGold < needGold)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("not_enough_gold"), this.gameObject);
            return;
        }
        // At gLv 1, gExp is reset to 1 before the pieces are added, so 3 pieces give gExp 4 and
        // gLv 2.
        if(unitUserData.gLv == 1)
        {
            unitUserData.gExp = 1;
        }
        unitUserData.gExp += needPieces;
        unitUserData.gLv += 1;
        // Saves the hon data, removes the spent pieces and saves the item data, then deducts the gold.
        DataManager.instance().save_etc_data5();
        DataManager.instance().m_userData.delete_item(card, needPieces);
        DataManager.instance().save_etc_data1();
        Globals.instance().curGold -= needGold;
        m_txtHonNeedGold.text = "0";
        // Redraws the header, the stats and every list card so the new level and piece count show.
        update_hon();
        update_hon_info();
        refresh_hon_list();
    }
    //--------------------------------------------------------------
    public void on_btn_hon_clicked()
    {
        // Plays a random motion from m_listHonMotion, filled in update_hon, and then loops "idle".
        int idx = UnityEngine.Random.Range(0, m_listHonMotion.Count - 1);
        m_spineHon.AnimationState.SetAnimation(0, m_listHonMotion[idx], false);
        m_spineHon.AnimationState.AddAnimation(0, "idle", true, 0);
    }
    //--------------------------------------------------------------
    public void on_btn_upgrade_mercenary()
    {
        int merID = m_curMercenaryIndex;
        UnitUserData unitUserData = DataManager.instance().get_unit_user_data(merID, "Mercenary", true);
        // Level 0 and levels 10 and up are refused; update_mercenary greys out the button for the
        // same levels.
        if (unitUserData.gLv >= 10 || unitUserData.gLv <= 0)
        {
            return;
        }
        _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(unitUserData.id, "Mercenary");
        if (itemInfo.id <= 0)
        {
            return;
        }
        int needGold = s_needGoldPerMerLevel[unitUserData.gLv];
        if (Globals.instance().curGold < needGold)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("not_enough_gold"), this.gameObject);
            return;
        }
        // gExp collects the gold spent, e.g. upgrading from gLv 3 adds 2500. Only the unit data is
        // saved here, because no item is spent.
        unitUserData.gExp += needGold;
        unitUserData.gLv += 1;
        DataManager.instance().save_etc_data5();
        Globals.instance().curGold -= needGold;
        m_txtMercenaryNeedGold.text = "0";
        update_mercenary();
        update_mercenary_info();
        refresh_mercenary_list();
    }
    //--------------------------------------------------------------
    public void on_btn_mercenary_clicked()
    {
        int idx = UnityEngine.Random.Range(0, m_listMercenaryMotion.Count - 1);
        m_mercenaryAvatar.AnimationState.SetAnimation(0, m_listMercenaryMotion[idx], false);
        m_mercenaryAvatar.AnimationState.AddAnimation(0, "idle", true, 0);
    }
    public void on_click_mercenary_list(int _index)
    {
        Transform tr = m_mercenaryList.m_scrollContent.transform.GetChild(_index);
        if (null == tr)
        {
            return;
        }
        ScrollViewItem item = tr.GetComponent<ScrollViewItem>();
        Transform tierPrev = m_mercenaryList.m_scrollContent.transform.GetChild(m_curMercenaryIndex - 1);
        if (tierPrev)
        {
            Transform imgSelect = tierPrev.Find("Image_Select");
            if (imgSelect)
            {
                imgSelect.gameObject.SetActive(false);
            }
        }
        Transform imgSelectNext = tr.Find("Image_Select");
        if (imgSelectNext)
        {
            imgSelectNext.gameObject.SetActive(true);
        }
        // Rebuilds the motion list from the skeleton already loaded. update_mercenary then
        // rebuilds it again when the id changes; when the id is the same it keeps this list.
        m_listMercenaryMotion.Clear();
        ExposedList<Spine.Animation> anims = m_mercenaryAvatar.SkeletonData.Animations;
        for (int i = 0; i < anims.Count; i++)
        {
            Spine.Animation anim = anims.Items[i];
            if (anim.Name != "idle" && anim.Name != "death" && anim.Name != "revive")
            {
                m_listMercenaryMotion.Add(anim.Name);
            }
        }

        // m_index is the row position, so adding one gives mercenary ids 1 to 4.
        update_mercenary(item.m_index + 1);
    }

    //--------------------------------------------------------------
    public void update_ui(int _type)
    {
        m_type = _type;
        // The hero selection strip, two parents up from the toggle group, is visible only on tab
        // 1.
        m_selectHero.transform.parent.parent.gameObject.SetActive(_type == 1);
        if(_type == 1)
        {
            Globals.instance().on_open_hero();
            update_hero();
            // Tab 1 redraws the hero and then either its stat/skill view or its feeding view.
            if (isHeroInfo)
            {
                update_hero_info();
            }
            else
            {
                update_hero_growth();
            }
        }
        else if(_type == 2)
        {
            
        }
        else if(_type == 3)
        {
            // Tabs 3 and 4 each redraw the header, the stats and the whole list for the unit
            // currently selected.
            Globals.instance().on_open_hon();
            update_hon();
            update_hon_info();
            refresh_hon_list();
        }
        else if(_type == 4)
        {
            Globals.instance().on_open_mercenary();
            update_mercenary();
            update_mercenary_info();
            refresh_mercenary_list();
        }
    }
    //--------------------------------------------------------------
    void update_hero_ui(int _index)
    {
        // Picking the hero already shown does nothing. The index is stored before it is clamped to
        // the limit.
        if(m_curHeroIndex == _index)
        {
            return;
        }
        m_curHeroIndex = _index;
        if(Globals.instance().m_heroLimit < m_curHeroIndex)
        {
            m_curHeroIndex = Globals.instance().m_heroLimit;
        }
        update_hero();
        if(isHeroInfo)
        {
            update_hero_info();
        }
        else
        {
            update_hero_growth();
        }
    }
    //--------------------------------------------------------------
    void update_hero()
    {
        int idx = m_curHeroIndex;
        UnitUserData userData = DataManager.instance().get_unit_user_data(idx, "Hero", false);
        // A hero with no user data is not owned, and the previous display is left in place.
        if(null == userData)
        {
            return;
        }
        // gLv is 0-based, so gLv 0 is shown as "Lv.1".
        m_level.text = "Lv." + (userData.gLv + 1);
        string heroName = "hero" + idx;
        m_rawAvatarBG.texture = BundleManager.instance().load_resource<Texture>("image", "HeroBG_" + idx, "/Picture/");
        m_rawAvatarBG.SetNativeSize();
        // Asset names pad the id to two digits, e.g. hero 3 loads "H03" from the Warrior folder.
        string avatarName = string.Format("H{0:D2}", idx);
        m_avatar.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", avatarName, "/Warrior/");
        // Re-initialising with overwrite rebuilds the skeleton from the new asset, so SkeletonData
        // below lists the new hero's animations.
        m_avatar.Initialize(true);

        // Click motions are every animation except idle, death and revive.
        m_listHeroMotion.Clear();
        ExposedList<Spine.Animation> anims = m_avatar.SkeletonData.Animations;
        for (int i = 0; i < anims.Count; i++)
        {
            Spine.Animation anim = anims.Items[i];
            if (anim.Name != "idle" && anim.Name != "death" && anim.Name != "revive")
            {
                m_listHeroMotion.Add(anim.Name);
            }
        }

        // Progress within the level is (gExp - threshold of gLv-1) / gap of gLv. gLv 3 with 650
        // exp gives (650-600)/500 = 0.1. At gLv 9 both bars are full and show "Max".
        if (s_expGapPerLevel.Length > userData.gLv)
        {
            int maxExp = 0;
            if (userData.gLv > 0)
            {
                maxExp = s_expPerLevel[userData.gLv - 1];
            }
            float exp = userData.gExp - maxExp;
            m_heroExp.value = (exp / s_expGapPerLevel[userData.gLv]);
            m_txtHeroExp.text = string.Format(LocalTextLoader.instance().get_string("hero_exp"), (int)(m_heroExp.value * 100));
            m_heroExpG.value = (exp / s_expGapPerLevel[userData.gLv]);
            // Both texts use the percentage from m_heroExp, which equals m_heroExpG.
            m_txtHeroExpG.text = string.Format(LocalTextLoader.instance().get_string("hero_exp"), (int)(m_heroExp.value * 100));
        }
        else
        {
            m_heroExp.value = 1;
            m_txtHeroExp.text = "Max";
            m_heroExpG.value = 1;
            m_txtHeroExpG.text = "Max";
        }
        // The next-level preview stays hidden until foods are selected; update_food_exp shows it.
        m_heroExpNext.gameObject.SetActive(false);
        m_txtHeroExpNext.text = string.Empty;

        m_name.text = LocalTextLoader.instance().get_string(heroName + ".name");
        m_description.text = LocalTextLoader.instance().get_string(heroName + ".desc");
    }
    //--------------------------------------------------------------
    void update_hero_info()
    {
        int idx = m_curHeroIndex;
        UnitUserData userData = DataManager.instance().get_unit_user_data(idx, "Hero", false);
        if (null == userData)
        {
            return;
        }
        string heroName = "hero" + idx;

        _Fighter fighter = FighterInfoLoader.instance().get_data(heroName);
        _UnitStat unitStatus = fighter.stat;
        // The fighter's base stats get growth for gLv at rate 1. Each stat array below is then
        // read at gLv, clamped to its last element.
        fighter.add_growth_data(ref unitStatus, (int)userData.gLv, 1);

        int temp = userData.gLv;
        if(temp >= unitStatus.fHp.Length)
        {
            temp = unitStatus.fHp.Length - 1;
        }
        int hp = (int)unitStatus.fHp[temp];
        m_hp.text = hp.ToString();
        // Bars divide by fixed maxima: 1500 hp gives 0.75, and Slider clamps larger values to its
        // maximum.
        m_sliderHP.value = (hp/2000f);

        // The fMap/fMapMax pair is used when fMapMax exists; otherwise the fAp/fApMax pair is
        // used.
        if(null != unitStatus.fMapMax)
        {
            temp = userData.gLv;
            if (temp >= unitStatus.fMap.Length)
            {
                temp = unitStatus.fMap.Length - 1;
            }
            int minAttack = (int)unitStatus.fMap[temp];
            int maxAttack = (int)unitStatus.fMapMax[temp];
            m_attack.text = minAttack.ToString() + "~" + maxAttack.ToString();
            // The bar uses the midpoint of the range over 200, so 80~120 gives 100/200 = 0.5.
            m_sliderAttack.value = (minAttack + maxAttack) * 0.5f / 200f;
        }
        else
        {
            temp = userData.gLv;
            if (temp >= unitStatus.fAp.Length)
            {
                temp = unitStatus.fAp.Length - 1;
            }
            int minAttack = (int)unitStatus.fAp[temp];
            int maxAttack = (int)unitStatus.fApMax[temp];
            m_attack.text = minAttack.ToString() + "~" + maxAttack.ToString();
            m_sliderAttack.value = (minAttack + maxAttack) * 0.5f / 200f;
        }
        // A second skill with weapon "Arrow", whose funcs hold its bullet, gets a bow row. Its
        // range is the bullet's "aap" (or "ap") and "ap_max", each plus the skill's "ap" growth at
        // gLv, clamped to the last entry.
        if (fighter.info.arrSkills.Length > 1)
        {
            _AgentSkill skill = fighter.info.arrSkills[1];
            if (skill.weapon == "Arrow" && skill.funcs.ContainsKey(skill.bullet))
            {
                _FuncParam arrow = skill.funcs[skill.bullet];
                int addStat = 0;
                if (skill.growth.ContainsKey("ap"))
                {
                    int index = skill.growth["ap"].Length - 1;
                    if (index > userData.gLv)
                    {
                        index = userData.gLv;
                    }
                    addStat = (int)skill.growth["ap"][index];
                }
                int minAttackBow = 0;
                if (arrow.param.ContainsKey("aap"))
                {
                    minAttackBow = int.Parse(arrow.param["aap"][0]) + addStat;
                }
                else
                {
                    minAttackBow = int.Parse(arrow.param["ap"][0]) + addStat;
                }
                int maxAttackBow = int.Parse(arrow.param["ap_max"][0]) + addStat;
                m_attackBow.text = minAttackBow.ToString() + "~" + maxAttackBow.ToString();
                m_sliderBow.value = (minAttackBow + maxAttackBow) * 0.5f / 200f;
                m_bow.SetActive(true);
            }
            else
            {
                m_bow.SetActive(false);
            }
        }
        int defence = 0;
        temp = userData.gLv;
        if (temp >= unitStatus.fDp.Length)
        {
            temp = unitStatus.fDp.Length - 1;
        }
        // Defence is shown as the percent reduced: 100 - 10000/(100+dp). dp 25 gives 100 - 80 =
        // 20%, and dp 100 gives 50%.
        defence += (int)(100 - (10000 / (100 + unitStatus.fDp[temp])));
        m_defence.text = defence + "%";
        m_sliderDefence.value = defence / 100f;
        
        int magicDefence = 0;
        temp = userData.gLv;
        if (temp >= unitStatus.fMdp.Length)
        {
            temp = unitStatus.fMdp.Length - 1;
        }
        magicDefence += (int)(100 - (10000 / (100 + unitStatus.fMdp[temp])));
        m_magicDefence.text = magicDefence + "%";
        m_sliderMagicDefence.value = magicDefence / 100f;
        
        int mobility = 0;
        temp = userData.gLv;
        if (temp >= unitStatus.fSpeed.Length)
        {
            temp = unitStatus.fSpeed.Length - 1;
        }
        mobility += (int)unitStatus.fSpeed[temp];
        m_mobility.text = mobility.ToString();
        m_sliderMobility.value = mobility / 100f;

        m_skillIcon1.texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + heroName + "_1", "/03_Skill/");
        m_skillName1.text = LocalTextLoader.instance().get_string(heroName + ".skill1");
        m_skillType1.text = LocalTextLoader.instance().get_string(heroName + ".skill1_type");
        m_skillDesc1.text = LocalTextLoader.instance().get_string(heroName + ".skill1_detail");
        // Skill 1 always shows the "skill_open" text and skills 2 and 3 show "skill_open_yet",
        // whatever the level.
        m_skillOpen1.text = LocalTextLoader.instance().get_string("skill_open");
        m_skillIcon2.texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + heroName + "_2", "/03_Skill/");
        m_skillName2.text = LocalTextLoader.instance().get_string(heroName + ".skill2");
        m_skillOpen2.text = LocalTextLoader.instance().get_string("skill_open_yet");
        m_skillType2.text = LocalTextLoader.instance().get_string(heroName + ".skill2_type");
        m_skillDesc2.text = LocalTextLoader.instance().get_string(heroName + ".skill2_detail");
        m_skillIcon3.texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + heroName + "_3", "/03_Skill/");
        m_skillName3.text = LocalTextLoader.instance().get_string(heroName + ".skill3");
        m_skillOpen3.text = LocalTextLoader.instance().get_string("skill_open_yet");
        m_skillType3.text = LocalTextLoader.instance().get_string(heroName + ".skill3_type");
        m_skillDesc3.text = LocalTextLoader.instance().get_string(heroName + ".skill3_detail");
    }
    //--------------------------------------------------------------
    void update_hero_growth()
    {
        // Rebuilds the stock list and then the six selected slots; both food lists must already
        // exist.
        refresh_food();
        refresh_selected_food();
    }
    //--------------------------------------------------------------
    void refresh_food()
    {
        // Sets the row count to the number of stock entries before the list creates its rows; row
        // i then shows m_curFoods[i].
        m_foodList.m_noOfItems = m_curFoods.Count;
        m_foodList.initialize_list(true);
        Transform content = m_foodList.m_scrollContent.transform;
        for (int i = 0; i < content.childCount; i++)
        {
            ScrollViewItem item = content.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == item)
            {
                continue;
            }
            item.m_index = i;
            ItemUserData data = m_curFoods[i];
            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(data.id, "Food");
            if (itemInfo.id <= 0)
            {
                continue;
            }
            Image img = item.transform.Find("imgItem").GetComponent<Image>();
            if (null != img)
            {
                img.sprite = BundleManager.instance().load_resource<Sprite>("image", itemInfo.strPicFile, "/03_Item/");
            }
            Text txt = item.transform.Find("Count/Text").GetComponent<Text>();
            if (null != txt)
            {
                txt.text = data.cnt.ToString();
            }
            // The row's count is kept equal to the data's count, which on_click_food checks before
            // acting.
            item.m_count = data.cnt;
            Text textPrice = item.transform.Find("Price/Text").GetComponent<Text>();
            if (null != textPrice)
            {
                textPrice.text = "+" + itemInfo.nPrice;
            }
            RawImage raw = item.transform.Find("check").GetComponent<RawImage>();
            if (null != raw)
            {
                raw.gameObject.SetActive(false);
            }
            Button btn = item.transform.Find("imgBG").GetComponent<Button>();
            if (null != btn)
            {
                // Copies i into a local so each listener keeps its own row index rather than
                // sharing the loop variable.
                int index = i;
                // Clearing the listeners first stops handlers from stacking up each time rows are
                // refreshed.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() => on_click_food(index));
                PlaySound sound = btn.GetComponent<PlaySound>();
                if(sound)
                {
                    btn.onClick.AddListener(() => sound.Play());
                }
                // The background cycles through three variants by item id: ids 1, 2 and 3 map to
                // 1, 2 and 3, and id 4 maps back to 1.
                int type = ((itemInfo.id - 1) % 3) + 1;
                Image bg = btn.GetComponent<Image>();
                bg.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodTypeBg_" + type, "/04_UI/");
            }
        }
    }
    //--------------------------------------------------------------
    void refresh_selected_food()
    {
        int i = 0;
        // Fills one slot per selected entry, relying on the six-type limit in on_click_food to
        // stay inside m_itemSelectedFoods.
        for (; i < m_selectedFoods.Count; i++)
        {
            ScrollViewItem item = m_itemSelectedFoods[i];
            if (null == item)
            {
                continue;
            }
            item.m_index = i;
            item.gameObject.SetActive(true);
            ItemUserData data = m_selectedFoods[i];
            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(data.id, "Food");
            if (itemInfo.id <= 0)
            {
                continue;
            }
            Image img = item.transform.Find("imgItem").GetComponent<Image>();
            if (null != img)
            {
                img.sprite = BundleManager.instance().load_resource<Sprite>("image", itemInfo.strPicFile, "/03_Item/");
            }
            Text txt = item.transform.Find("Count/Text").GetComponent<Text>();
            if (null != txt)
            {
                txt.text = data.cnt.ToString();
            }
            item.m_count = data.cnt;
            Text textPrice = item.transform.Find("Price/Text").GetComponent<Text>();
            if(null != textPrice)
            {
                textPrice.text = "+" + itemInfo.nPrice;
            }
            RawImage raw = item.transform.Find("check").GetComponent<RawImage>();
            if(null != raw)
            {
                raw.gameObject.SetActive(false);
            }
            Button btn = item.transform.Find("imgBG").GetComponent<Button>();
            if (null != btn)
            {
                int type = ((itemInfo.id - 1) % 3) + 1;
                Image bg = btn.GetComponent<Image>();
                bg.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodTypeBg_" + type, "/04_UI/");
            }
            
        }
        // Continues from the first unused slot and hides the rest, marking each with index -1.
        for (; i < 6; i++)
        {
            ScrollViewItem item = m_itemSelectedFoods[i];
            if (null == item)
            {
                continue;
            }
            item.m_index = -1;
            item.gameObject.SetActive(false);
        }
    }
    //--------------------------------------------------------------
    void update_food_exp()
    {
        int exp = 0;
        int needGold = 0;
        for (int i = 0; i < m_selectedFoods.Count; i++)
        {
            ItemUserData userData = m_selectedFoods[i];
            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(userData.id, "Food");
            if (itemInfo.id <= 0)
            {
                continue;
            }
            if (false == itemInfo.dicStat.ContainsKey("exp") || false == itemInfo.dicStat.ContainsKey("need_gold"))
            {
                continue;
            }
            exp += int.Parse(itemInfo.dicStat["exp"]) * userData.cnt;
            needGold += (int.Parse(itemInfo.dicStat["need_gold"]) * userData.cnt);
        }
        m_txtNeedGold.text = needGold.ToString();
        m_txtSumExp.text = "+Exp\n" + exp;
        // The preview shows only when the selection adds exp; its bar and text come from the
        // predicted level below.
        m_heroExpNext.gameObject.SetActive(exp != 0);
        m_txtHeroExpNext.text = string.Empty;
        UnitUserData userHero = DataManager.instance().get_unit_user_data(m_curHeroIndex, "Hero", false);

        // Predicts the level as on_btn_eat_food would set it. gExp 250 at gLv 1 plus 400 gives
        // 650, so level 3; the bar is (650-600)/500 = 0.1, and the text is given 4 and 10.
        float myExp = userHero.gExp + exp;
        int level = userHero.gLv;
        for (int i = level; i < s_expPerLevel.Length; i++)
        {
            if (s_expPerLevel[i] < myExp)
            {
                level = i + 1;
            }
        }

        int maxExp = 0;
        if (level > 0)
        {
            maxExp = s_expPerLevel[level - 1];
        }
        myExp -= maxExp;

        // At the top level (9) the preview bar is full.
        if (s_expGapPerLevel.Length > level)
        {
            m_heroExpNext.value = (myExp / s_expGapPerLevel[level]);
        }
        else
        {
            m_heroExpNext.value = 1;
        }
        m_txtHeroExpNext.text = string.Format(LocalTextLoader.instance().get_string("hero_exp_next"), level + 1, (int)(m_heroExpNext.value * 100));
    }
    //--------------------------------------------------------------
    public void update_hero_scroll()
    {
        // Every child of the toggle group except the last is a hero slot named with its hero id.
        int childCount = m_selectHero.transform.childCount - 1;
        for (int i = 0; i < childCount; i++)
        {
            Transform heroSlot = m_selectHero.transform.GetChild(i);
            int index = int.Parse(heroSlot.name);
            UnitUserData userData = DataManager.instance().get_unit_user_data(index, "Hero", false);
            if (null == userData)
            {
                // Heroes with no user data get a locked slot that cannot be clicked.
                lock_hero(heroSlot);
                continue;
            }
            Text txt = heroSlot.Find("Image_Level/Text").GetComponent<Text>();
            if (null != txt)
            {
                txt.text = "Lv." + (userData.gLv + 1);
            }
            // Each slot's bar uses the same in-level progress formula as update_hero.
            Slider slider = heroSlot.Find("Slider_Exp").GetComponent<Slider>();
            if (null != slider)
            {
                int maxExp = 0;
                if (userData.gLv > 0)
                {
                    maxExp = s_expPerLevel[userData.gLv - 1];
                }
                float exp = userData.gExp - maxExp;
                if (s_expGapPerLevel.Length > userData.gLv)
                {
                    slider.value = (exp / s_expGapPerLevel[userData.gLv]);
                }
                else
                {
                    slider.value = 1;
                }
            }
        }
        // The current index is clamped to the limit before its toggle is found by name and turned
        // on.
        if (Globals.instance().m_heroLimit < m_curHeroIndex)
        {
            m_curHeroIndex = Globals.instance().m_heroLimit;
        }
        Transform child = m_selectHero.transform.Find(m_curHeroIndex.ToString());
        if (null != child)
        {
            Toggle toggle = child.GetComponent<Toggle>();
            if (null != toggle)
            {
                toggle.isOn = true;
            }
        }
    }
    //--------------------------------------------------------------
    void lock_hero(Transform hero)
    {
        Transform imgLock = hero.Find("lock");
        if (imgLock != null)
        {
            imgLock.gameObject.SetActive(true);
        }
        Transform imgIcon = hero.Find("Raw_Icon");
        if (imgIcon != null)
        {
            imgIcon.gameObject.SetActive(false);
        }
        // Unlike the other lookups, this one assumes the "Image_Level" child exists.
        Transform txtLev = hero.Find("Image_Level");
        txtLev.gameObject.SetActive(false);
        Slider exp = hero.Find("Slider_Exp").GetComponent<Slider>();
        if (null != exp)
        {
            exp.gameObject.SetActive(false);
        }
        Button btn = hero.GetComponent<Button>();
        if (btn != null)
        {
            btn.interactable = false;
        }
        Toggle tog = hero.GetComponent<Toggle>();
        if (tog != null)
        {
            tog.interactable = false;
        }
    }
    //--------------------------------------------------------------
    void update_hon_ui(int _index)
    {
        // Unlike the hero and mercenary versions, this always redraws, even for the same id.
        m_curHonIndex = _index;
        update_hon();
        update_hon_info();
    }
    //--------------------------------------------------------------
    void update_hon()
    {
        int honID = m_curHonIndex;
        UnitUserData unitUserData = DataManager.instance().get_unit_user_data(honID, "Hon", false);
        // The hon level is shown as stored, without the +1 used for heroes.
        m_honLevel.text = "Lv." + unitUserData.gLv;

        string honName = "mon" + honID;
        // For example, hon 7 loads "M07" from the Monster folder and uses text keys starting with
        // "mon7".
        string avatarName = string.Format("M{0:D2}", honID);
        m_spineHon.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", avatarName, "/Monster/");
        m_spineHon.Initialize(true);

        m_listHonMotion.Clear();
        ExposedList<Spine.Animation> anims = m_spineHon.SkeletonData.Animations;
        for (int i = 0; i < anims.Count; i++)
        {
            Spine.Animation anim = anims.Items[i];
            if (anim.Name != "idle" && anim.Name != "death" && anim.Name != "revive")
            {
                m_listHonMotion.Add(anim.Name);
            }
        }
        ItemUserData card = DataManager.instance().m_userData.find_item(honID, "HonPiece", true);
        _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(honID, "Hon");
        // Once gExp is above zero, the button needs the "piece" count from the item table's entry
        // for gLv; before that, one piece enables it.
        if (unitUserData.gExp > 0)
        {
            int needPieces = int.Parse(itemInfo.levels[unitUserData.gLv].dicInfo["piece"]);
            m_btnHonUpgrade.interactable = (card.cnt >= needPieces);
        }
        else
        {
            m_btnHonUpgrade.interactable = (card.cnt >= 1);
        }
        m_honCost.text = itemInfo.dicStat["cost"];
        // At gLv 10 and above the gold cost shows "0".
        if (unitUserData.gLv >= 10)
        {
            m_txtHonNeedGold.text = "0";
        }
        else
        {
            m_txtHonNeedGold.text = s_needGoldPerHonLevel[unitUserData.gLv].ToString("n0");
        }
        // Shows the first grade stars, e.g. grade 3 lights stars 0 to 2.
        for (int j = 0; j < m_honStars.Length; j++)
        {
            m_honStars[j].SetActive(j < itemInfo.grade);
        }
        m_nameHon.text = LocalTextLoader.instance().get_string(honName + ".name");
        m_descriptionHon.text = LocalTextLoader.instance().get_string(honName + ".desc");
    }
    //--------------------------------------------------------------
    void update_hon_info()
    {
        int honID = m_curHonIndex;
        UnitUserData unitUserData = DataManager.instance().get_unit_user_data(honID, "Hon", false);
        string honName = "mon" + honID;
        _Fighter fighter = FighterInfoLoader.instance().get_data(honName);
        // Starts from an empty stat block instead of fighter.stat, so only the growth data fills
        // it.
        _UnitStat unitStatus = new _UnitStat();
        if(unitUserData.gLv > 0)
        {
            // Owned levels use growth index gLv-1 at the matching rate: gLv 4 uses index 3 at 0.4,
            // and gLv 0 uses index 0 at rate 1. The arrays are then read at gLv, clamped to their
            // last element.
            fighter.add_growth_data(ref unitStatus, (int)unitUserData.gLv - 1, s_statRatePerHonLevel[unitUserData.gLv - 1]);
        }
        else
        {
            fighter.add_growth_data(ref unitStatus, 0, 1);
        }
        

        int temp = unitUserData.gLv;
        if (temp >= unitStatus.fHp.Length)
        {
            temp = unitStatus.fHp.Length - 1;
        }
        int hp = (int)unitStatus.fHp[temp];
        m_hpHon.text = hp.ToString();

        if (null != unitStatus.fMapMax)
        {
            temp = unitUserData.gLv;
            if (temp >= unitStatus.fMap.Length)
            {
                temp = unitStatus.fMap.Length - 1;
            }
            int minAttack = (int)unitStatus.fMap[temp];
            int maxAttack = (int)unitStatus.fMapMax[temp];
            m_attackHon.text = minAttack.ToString() + "~" + maxAttack.ToString();
        }
        else
        {
            temp = unitUserData.gLv;
            if (temp >= unitStatus.fAp.Length)
            {
                temp = unitStatus.fAp.Length - 1;
            }
            int minAttack = (int)unitStatus.fAp[temp];
            int maxAttack = (int)unitStatus.fApMax[temp];
            m_attackHon.text = minAttack.ToString() + "~" + maxAttack.ToString();
        }
        // Same bow-row rule as the hero view, except that a fighter with fewer than two skills
        // hides the row here.
        if(fighter.info.arrSkills.Length > 1)
        {
            if (fighter.info.arrSkills[1].weapon == "Arrow" && fighter.info.arrSkills[1].funcs.ContainsKey(fighter.info.arrSkills[1].bullet))
            {
                _FuncParam arrow = fighter.info.arrSkills[1].funcs[fighter.info.arrSkills[1].bullet];
                int addStat = 0;
                if (fighter.info.arrSkills[1].growth.ContainsKey("ap"))
                {
                    int index = fighter.info.arrSkills[1].growth["ap"].Length - 1;
                    if (index > unitUserData.gLv)
                    {
                        index = unitUserData.gLv;
                    }
                    addStat = (int)fighter.info.arrSkills[1].growth["ap"][index];
                }
                int minAttackBow = 0;
                if (arrow.param.ContainsKey("aap"))
                {
                    minAttackBow = int.Parse(arrow.param["aap"][0]) + addStat;
                }
                else
                {
                    minAttackBow = int.Parse(arrow.param["ap"][0]) + addStat;
                }
                int maxAttackBow = int.Parse(arrow.param["ap_max"][0]) + addStat;
                m_attackBowHon.text = minAttackBow.ToString() + "~" + maxAttackBow.ToString();
                m_bowHon.SetActive(true);
            }
            else
            {
                m_bowHon.SetActive(false);
            }
        }
        else
        {
            m_bowHon.SetActive(false);
        }
        int defence = 0;
        temp = unitUserData.gLv;
        if (temp >= unitStatus.fDp.Length)
        {
            temp = unitStatus.fDp.Length - 1;
        }
        defence += (int)(100 - (10000 / (100 + unitStatus.fDp[temp])));
        m_defenceHon.text = defence + "%";

        int magicDefence = 0;
        temp = unitUserData.gLv;
        if (temp >= unitStatus.fMdp.Length)
        {
            temp = unitStatus.fMdp.Length - 1;
        }
        magicDefence += (int)(100 - (10000 / (100 + unitStatus.fMdp[temp])));
        m_magicDefenceHon.text = magicDefence + "%";

        int mobility = 0;
        temp = unitUserData.gLv;
        if (temp >= unitStatus.fSpeed.Length)
        {
            temp = unitStatus.fSpeed.Length - 1;
        }
        mobility += (int)unitStatus.fSpeed[temp];
        m_mobilityHon.text = mobility.ToString();
    }
    //--------------------------------------------------------------
    void refresh_hon_list()
    {
        // The hon list has a fixed 26 rows, and row i shows hon id i+1.
        int honCount = 26;
        m_honList.m_noOfItems = honCount;
        m_honList.initialize_list(true);
        Transform content = m_honList.m_scrollContent.transform;
        for (int i = 0; i < content.childCount; i++)
        {
            ScrollViewItem item = content.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == item)
            {
                continue;
            }
            int honID = i + 1;
            item.m_index = i;
            UnitUserData userData = DataManager.instance().get_unit_user_data(honID, "Hon", true);
            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(userData.id, "Hon");
            if (itemInfo.id <= 0)
            {
                continue;
            }
            Transform slot = item.transform.Find("Image_Card");
            if (null != slot)
            {
                ItemCard ic = slot.GetComponent<ItemCard>();
                if(ic)
                {
                    // Records the level so it can tell when the card's init raised it from 0 to 1;
                    // in that case the header is redrawn if this hon is the one shown.
                    int prevLevel = userData.gLv;
                    ic.init(userData, itemInfo.levels[userData.gLv]);
                    if(prevLevel == 0 && userData.gLv == 1)
                    {
                        if (userData.id == m_curHonIndex)
                        {
                            update_hon();
                        }
                    }
                }
                Button btn = slot.GetComponent<Button>();
                if (null != btn)
                {
                    int index = i;
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(() => on_click_hon_list(index));
                }
            }
            // The row keeps the hon's gExp as its count.
            item.m_count = userData.gExp;
        }
    }
    //--------------------------------------------------------------
    void update_mercenary(int _index)
    {
        // Selecting the shown mercenary again does nothing.
        if (m_curMercenaryIndex == _index)
        {
            return;
        }
        m_curMercenaryIndex = _index;
        update_mercenary();
        update_mercenary_info();
    }
    //--------------------------------------------------------------
    void update_mercenary()
    {
        int mercenaryID = m_curMercenaryIndex;
        UnitUserData unitUserData = DataManager.instance().get_unit_user_data(mercenaryID, "Mercenary", false);
        m_mercenaryLevel.text = "Lv." + unitUserData.gLv;

        // For example, mercenary 2 loads "D02" from the Warrior folder.
        string avatarName = string.Format("D{0:D2}", mercenaryID);
        m_mercenaryAvatar.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", avatarName, "/Warrior/");
        m_mercenaryAvatar.Initialize(true);

        m_listMercenaryMotion.Clear();
        ExposedList<Spine.Animation> anims = m_mercenaryAvatar.SkeletonData.Animations;
        for (int i = 0; i < anims.Count; i++)
        {
            Spine.Animation anim = anims.Items[i];
            if (anim.Name != "idle" && anim.Name != "death" && anim.Name != "revive")
            {
                m_listMercenaryMotion.Add(anim.Name);
            }
        }

        // The mercenary equal to Globals firstMercenaryIndex shows as selected: its select button
        // is disabled, and its shadow uses skin "W" playing "play" instead of skin "B" playing
        // "idle".
        bool isSelect = mercenaryID == Globals.instance().firstMercenaryIndex;
        m_mercenarySelect.enabled = !isSelect;
        if (isSelect)
        {
            m_mercenarySelectText.text = LocalTextLoader.instance().get_string("hero_selected");
            m_mercenaryShadow.initialSkinName = "W";
            m_mercenaryShadow.Skeleton.SetToSetupPose();
            m_mercenaryShadow.AnimationState.SetAnimation(0, "play", true);
        }
        else
        {
            m_mercenarySelectText.text = LocalTextLoader.instance().get_string("select_hero");
            m_mercenaryShadow.initialSkinName = "B";
            m_mercenaryShadow.Skeleton.SetToSetupPose();
            m_mercenaryShadow.AnimationState.SetAnimation(0, "idle", true);
        }
        m_mercenaryName.text = LocalTextLoader.instance().get_string("Mercenary" + mercenaryID + ".name");
        m_mercenaryDescription.text = LocalTextLoader.instance().get_string("Mercenary" + mercenaryID + ".desc");

        // Levels 0 and 10 and up show no cost and a grey, disabled upgrade button, matching the
        // guard in on_btn_upgrade_mercenary.
        if (unitUserData.gLv >= 10 || unitUserData.gLv <= 0)
        {
            m_txtMercenaryNeedGold.text = "0";
            m_btnMercenaryUpgrade.interactable = false;
            m_btnMercenaryUpgrade.GetComponent<Image>().color = Color.gray;
        }
        else
        {
            m_txtMercenaryNeedGold.text = s_needGoldPerMerLevel[unitUserData.gLv].ToString("n0");
            m_btnMercenaryUpgrade.interactable = true;
            m_btnMercenaryUpgrade.GetComponent<Image>().color = Color.white;
        }
    }
    //--------------------------------------------------------------
    void update_mercenary_info()
    {
        int meridx = m_curMercenaryIndex;
        
        UnitUserData unitUserData = DataManager.instance().get_unit_user_data(meridx, "Mercenary", false);
        // Growth uses gLv-1 floored at 0, so gLv 3 uses index 2, and gLv 0 and gLv 1 both use 0.
        int mer_lv = unitUserData.gLv - 1; 
        if (mer_lv < 0)
        {
            mer_lv = 0;
        }

        string merName = "mer" + meridx;
        _Fighter fighter = FighterInfoLoader.instance().get_data(merName);
        _UnitStat unitStatus = fighter.stat;
        fighter.add_growth_data(ref unitStatus, mer_lv, 1);

        int hp = 0;
        // Hp, defence, magic defence and mobility are read from element 0; attack uses mer_lv
        // clamped to its array.
        hp += (int)unitStatus.fHp[0];
        m_mercenaryHp.text = hp.ToString();
        int temp = 0;
        if (null != unitStatus.fMapMax)
        {
            temp = mer_lv;
            if (temp >= unitStatus.fMap.Length)
            {
                temp = unitStatus.fMap.Length - 1;
            }
            int minAttack = (int)unitStatus.fMap[temp];
            int maxAttack = (int)unitStatus.fMapMax[temp];
            m_mercenaryAttack.text = minAttack.ToString() + "~" + maxAttack.ToString();
        }
        else
        {
            temp = mer_lv;
            if (temp >= unitStatus.fAp.Length)
            {
                temp = unitStatus.fAp.Length - 1;
            }
            int minAttack = (int)unitStatus.fAp[temp];
            int maxAttack = (int)unitStatus.fApMax[temp];
            m_mercenaryAttack.text = minAttack.ToString() + "~" + maxAttack.ToString();
        }
        if (fighter.info.arrSkills.Length > 1)
        {
            _AgentSkill skill = fighter.info.arrSkills[1];
            // Mercenaries get a bow row when their second skill's weapon is "Bow"; the range is
            // built as in the hero view, using mer_lv.
            if (skill.weapon == "Bow" && skill.funcs.ContainsKey(skill.bullet))
            {
                _FuncParam arrow = skill.funcs[skill.bullet];
                int addStat = 0;
                if (skill.growth.ContainsKey("ap"))
                {
                    int index = skill.growth["ap"].Length - 1;
                    if (index > mer_lv)
                    {
                        index = mer_lv;
                    }
                    addStat = (int)skill.growth["ap"][index];
                }
                int minAttackBow = 0;
                if (arrow.param.ContainsKey("aap"))
                {
                    minAttackBow = int.Parse(arrow.param["aap"][0]) + addStat;
                }
                else
                {
                    minAttackBow = int.Parse(arrow.param["ap"][0]) + addStat;
                }
                int maxAttackBow = int.Parse(arrow.param["ap_max"][0]) + addStat;
                m_mercenaryAttackBow.text = minAttackBow.ToString() + "~" + maxAttackBow.ToString();
                m_mercenaryBow.SetActive(true);
            }
            else
            {
                m_mercenaryBow.SetActive(false);
            }
        }
        int defence = 0;
        // Same percent formula as the hero view: dp 25 gives 20%.
        defence += (int)(100 - (10000 / (100 + unitStatus.fDp[0])));
        m_mercenaryDefence.text = defence + "%";

        int magicDefence = 0;
        magicDefence += (int)(100 - (10000 / (100 + unitStatus.fMdp[0])));
        m_mercenaryMagicDefence.text = magicDefence + "%";

        int mobility = 0;
        mobility += (int)unitStatus.fSpeed[0];
    }
    //--------------------------------------------------------------
    void refresh_mercenary_list()
    {
        // The mercenary list has a fixed 4 rows for ids 1 to 4; each card's button selects its row
        // through on_click_mercenary_list.
        int mercenaryCount = 4;
        m_mercenaryList.m_noOfItems = mercenaryCount;
        m_mercenaryList.initialize_list(true);
        Transform content = m_mercenaryList.m_scrollContent.transform;
        for (int i = 0; i < content.childCount; i++)
        {
            ScrollViewItem item = content.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == item)
            {
                continue;
            }
            int mercenaryID = i + 1;
            item.m_index = i;
            UnitUserData userData = DataManager.instance().get_unit_user_data(mercenaryID, "Mercenary", true);
            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(userData.id, "Mercenary");
            if (itemInfo.id <= 0)
            {
                continue;
            }
            Transform slot = item.transform.Find("Image_Card");
            if (null != slot)
            {
                ItemCard ic = slot.GetComponent<ItemCard>();
                if (ic)
                {
                    // Mercenary cards get only the user data, without the per-level table entry
                    // that hon cards receive.
                    ic.init(userData);
                }
                Button btn = slot.GetComponent<Button>();
                if (null != btn)
                {
                    int index = i;
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(() => on_click_mercenary_list(index));
                }
            }
            // The row keeps the mercenary's gExp, which is the total gold spent on upgrades, as
            // its count.
            item.m_count = userData.gExp;
        }
    }
}
