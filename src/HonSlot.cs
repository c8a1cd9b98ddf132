/*
 * Fills one hon slot with an icon, cost, grade stars and an enabled state, using item data looked
 * up through singleton loaders. Both init overloads set the display and m_isDiable, and both leave
 * the button non-interactable with m_disable shown. update_cost then enables the button only for
 * slots not marked m_isDiable whose cost the given amount covers. on_btn_disable shows a localized
 * ticker message, choosing between two keys by whether the lock is visible.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class HonSlot : MonoBehaviour
{
    public RawImage m_rawIcon;
    public Text m_cost;
    public GameObject[] m_stars;
    public Image m_imgProg;
    public Button m_button;
    public GameObject m_disable;
    public GameObject m_lock;

    /// <summary>
    /// The key "mon" plus the hon item id and its parsed cost; both keep their defaults when no hon
    /// item is found.
    /// </summary>
    [HideInInspector]
    public string m_hon = string.Empty;
    [HideInInspector]
    public int m_honCost = 0;

    private bool m_isDiable;

	// Use this for initialization
	void Start () {
	
	}

    public void init(UnitUserData pet, int _level)
    {
        _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(pet.id, pet.type);
        // The hon comes from the "Hon" entry of the pet's data for _level; a _level past the end
        // of the level list leaves the icon and cost unchanged.
        if(info.levels.Count > _level)
        {
            _ItemLevel level = info.levels[_level];
            UnitUserData data = DataManager.instance().get_unit_user_data(int.Parse(level.dicInfo["Hon"]), "Hon", true);
            _ItemInfo hon = ItemInfoLoader.instance().find_item_by_id(data.id, data.type);
            if(hon.id > 0)
            {
                m_hon = "mon" + hon.id;

                m_rawIcon.texture = BundleManager.instance().load_resource<Texture>("image", hon.strPicFile, "/Picture/");
                m_cost.text = hon.dicStat["cost"];
                m_honCost = int.Parse(hon.dicStat["cost"]);
                for(int i = 0; i < m_stars.Length; ++i)
                {
                    m_stars[i].gameObject.SetActive((i < hon.grade));
                }
            }
        }
        // Levels above the pet's current level are disabled: with gLv 2, levels 0 to 2 are usable
        // and 3 upward are grayed.
        if((pet.gLv + 1) <= _level)
        {
            m_isDiable = true;
            m_cost.color = Color.gray;
        }
        else
        {
            m_isDiable = false;
            m_cost.color = Color.white;
        }
        m_button.interactable = false;
        m_disable.SetActive(true);
        m_lock.SetActive(false);
    }

    public void init(int _limit, int _level)
    {
        UnitUserData data = null;
        // The slot is usable only when _limit > _level and the hon's user data was found.
        int hon_id = Globals.instance().get_hon_index(_level);
        if (hon_id > 0)
        {
            _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(hon_id, "Hon");
            if (info.id > 0)
            {
                m_hon = "mon" + info.id;

                m_rawIcon.texture = BundleManager.instance().load_resource<Texture>("image", info.strPicFile, "/Picture/");
                m_cost.text = info.dicStat["cost"];
                m_honCost = int.Parse(info.dicStat["cost"]);
                for (int i = 0; i < m_stars.Length; ++i)
                {
                    m_stars[i].gameObject.SetActive((i < info.grade));
                }
            }

            data = DataManager.instance().get_unit_user_data(hon_id, "Hon", true);
        }
        if (_limit > _level && data != null)
        {
            m_lock.SetActive(false);
            m_isDiable = false;
            m_cost.color = Color.white;
        }
        else
        {
            // The lock shows only at or past _limit; with limit 3, level 3 is locked, while a
            // level within the limit but with no user data is disabled without the lock.
            m_lock.SetActive((_limit <= _level));
            m_isDiable = true;
            m_cost.color = Color.gray;
        }
        m_button.interactable = false;
        m_disable.SetActive(true);
    }

    public void update_cost(int _cost)
    {
        if(m_isDiable == true)
        {
            return;
        }

        // An amount equal to the cost is enough.
        if (_cost >= m_honCost)
        {
            m_button.interactable = true;
            m_disable.SetActive(false);
        }
        else
        {
            m_button.interactable = false;
            m_disable.SetActive(true);
        }
    }

    public void on_btn_disable()
    {
        if (m_isDiable)
        {
            if (m_lock.activeSelf)
            {
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_need_hon_slot_upgrade"));
            }
            else
            {
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_need_available_hon_change"));
            }
        }
    }
}
