using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Card showing one item or unit: icon, name, grade stars, level and count. Used by the book
/// (monsters), the hero room and map select (hons, mercenaries) and the chest and win rewards.
/// </summary>
public class ItemCard : MonoBehaviour
{
    public RawImage m_icon;
    public Text m_name;
    public Text m_level;
    public Text m_count;
    public GameObject[] m_stars;
    public GameObject m_lock;

    /// <summary>
    /// Card for an id of a type, e.g. a monster of the book. A monster the player has not met yet
    /// is shown locked.
    /// </summary>
    public void init(int _id, string _type)
    {
        _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(_id, _type);
        set_card(_id, _type, info);
        set_text(m_level, string.Empty);
        set_text(m_count, string.Empty);
        set_lock(_type == "Monster" && Globals.instance().get_showMonsterInfo("mon" + _id) == "0");
    }

    /// <summary>
    /// Card for a hon with the level entry of its current level. A hon still at level 0 opens at
    /// level 1 (saved) once the player holds the pieces that entry asks for; the count shows the
    /// pieces held.
    /// </summary>
    public void init(UnitUserData _unit, _ItemLevel _level)
    {
        ItemUserData piece = DataManager.instance().m_userData.find_item(_unit.id, "HonPiece");
        int have = (piece != null) ? (int)piece.cnt : 0;
        int need = 1;
        string strNeed;
        if (_level.dicInfo != null && _level.dicInfo.TryGetValue("piece", out strNeed))
        {
            int.TryParse(strNeed, out need);
        }

        if (_unit.gLv == 0 && have >= need && have > 0)
        {
            _unit.gLv = 1;
            DataManager.instance().save_etc_data5();
        }

        _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(_unit.id, _unit.type);
        set_card(_unit.id, _unit.type, info);
        set_text(m_level, "Lv." + (int)_unit.gLv);
        set_text(m_count, have.ToString());
        set_lock(_unit.gLv < 1);
    }

    /// <summary>
    /// Card for a unit with its level, e.g. a mercenary; level 0 is shown locked.
    /// </summary>
    public void init(UnitUserData _unit)
    {
        _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(_unit.id, _unit.type);
        set_card(_unit.id, _unit.type, info);
        set_text(m_level, "Lv." + (int)_unit.gLv);
        set_text(m_count, string.Empty);
        set_lock(_unit.gLv < 1);
    }

    /// <summary>
    /// Card for a reward: the item and how many were given.
    /// </summary>
    public void init(ItemUserData _item)
    {
        _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(_item.id, _item.type);
        set_card(_item.id, _item.type, info);
        set_text(m_level, string.Empty);
        set_text(m_count, "x" + ((int)_item.cnt).ToString("n0"));
        set_lock(false);
    }

    void set_card(int _id, string _type, _ItemInfo _info)
    {
        if (m_icon)
        {
            m_icon.texture = load_icon(_id, _type, _info);
        }
        set_text(m_name, LocalTextLoader.instance().get_item_name(_id.ToString(), _type));
        if (m_stars != null)
        {
            // As many stars as the item grade; unknown items (id 0) show none.
            for (int i = 0; i < m_stars.Length; i++)
            {
                m_stars[i].SetActive(i < _info.grade);
            }
        }
    }

    /// <summary>
    /// Monsters and hons use their monster picture, mercenaries theirs; other items their picture
    /// file, from the item folder first.
    /// </summary>
    Texture load_icon(int _id, string _type, _ItemInfo _info)
    {
        switch (_type)
        {
            case "Monster":
            case "Hon":
            case "HonPiece":
                return BundleManager.instance().load_resource<Texture>("image", "Icon_mon" + _id, "/Picture/");
            case "Mercenary":
                return BundleManager.instance().load_resource<Texture>("image", "Icon_Mercenary" + _id, "/Picture/");
        }
        if (string.IsNullOrEmpty(_info.strPicFile))
        {
            return null;
        }
        Texture tex = BundleManager.instance().load_resource<Texture>("image", _info.strPicFile, "/03_Item/");
        if (tex == null)
        {
            tex = BundleManager.instance().load_resource<Texture>("image", _info.strPicFile, "/Picture/");
        }
        return tex;
    }

    void set_text(Text _text, string _str)
    {
        if (_text)
        {
            _text.text = _str;
        }
    }

    void set_lock(bool _locked)
    {
        if (m_lock)
        {
            m_lock.SetActive(_locked);
        }
    }
}
