/*
 * Keeps a player's items, units and upgrades in memory and raises dirty flags when they change.
 * Items sit in per-type lists in m_itemUserData and units in per-type lists in m_units, with a
 * matching id counting as a duplicate. Upgrades live in one flat list keyed by the id and type
 * pair. Reward lists enter through add_item(List), which sends Money and Cash to the Globals gold
 * and gem totals, Hero, Pet and Mercenary to add_unit, and everything else to the item store.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public struct _DataKV {

    public string key;
    public ObscuredString value;

    public _DataKV(string _key, ObscuredString _value) {
        key = _key;
        value = _value;
    }
}

[System.Serializable]
public class UserData {
    /// <summary>
    /// Change markers: m_dirty1 is raised by item changes, m_dirty5 by unit additions and m_dirty6
    /// by upgrade changes; no method in this class sets m_dirty2, m_dirty3 or m_dirty4.
    /// </summary>
    public bool m_dirty1 = false;

    public Dictionary<string, List<ItemUserData>> m_itemUserData = new Dictionary<string, List<ItemUserData>>();
    public List<UpgradeUserData> m_upgrades = new List<UpgradeUserData>();
    public Dictionary<string, List<UnitUserData>> m_units = new Dictionary<string, List<UnitUserData>>();

    public bool m_dirty2 = false;

    public List<_DataIC> m_listClearedStage = new List<_DataIC>();

    public bool m_dirty3 = false;

    public Dictionary<string, ObscuredString> m_seure = new Dictionary<string, ObscuredString>();

    public bool m_dirty4 = false;

    public Dictionary<string, ObscuredString> m_coupon = new Dictionary<string, ObscuredString>();



    public bool m_dirty5 = false;
    public bool m_dirty6 = false;



    /// <summary>
    /// Leaves every collection empty, so the InGame and Food lists exist only after clear() runs.
    /// </summary>
    public UserData() {

    }

    /// <summary>
    /// Resets items, upgrades and units only; cleared stages, m_seure, m_coupon and all dirty flags
    /// keep their values.
    /// </summary>
    public virtual void clear() {
        m_itemUserData.Clear();
        m_itemUserData["InGame"] = new List<ItemUserData>();
        m_itemUserData["Food"] = new List<ItemUserData>();

        m_upgrades.Clear();

        m_units.Clear();
    }
    #region ItemUserData
    /// <summary>
    /// Currency entries change Globals totals directly and set no dirty flag here; Hon goes to the
    /// item store before its Globals hook runs.
    /// </summary>
    public void add_item(List<ItemUserData> _items) {
        if (_items == null)
            return;
        for (int i = 0; i < _items.Count; i++) {
            var item = Helper.DeepCopy<ItemUserData>(_items[i]);
            if (item.type == "Money") {
                var g = Globals.instance();
                g.curGold += item.cnt;
            }
            else if (item.type == "Cash") {
                var g = Globals.instance();
                g.curGems += item.cnt;
            }
            else if (item.type == "Hero") {
                this.add_unit(item);
                Globals.instance().on_add_hero();
            }
            else if (item.type == "Pet") {
                this.add_unit(item);
            }
            else if (item.type == "Hon") {
                this.add_item(item);
                Globals.instance().on_add_hon();
            }
            else if (item.type == "Mercenary") {
                this.add_unit(item);
                Globals.instance().on_add_mercenary();
            }
            else {
                this.add_item(item);
            }
        }
    }
    /// <summary>
    /// Only counts above 1 are scaled, truncating toward zero: cnt 3 at rate 1.5 becomes 4, while
    /// cnt 1 stays 1 at any rate. Unlike the unscaled overload, Hero, Pet and Mercenary types are
    /// not routed to add_unit here and land in the item store.
    /// </summary>
    public void add_item(List<ItemUserData> _items, float _rate) {
        if (_items == null)
            return;
        for (int i = 0; i < _items.Count; i++) {
            var item = Helper.DeepCopy<ItemUserData>(_items[i]);
            if (item.cnt > 1) {
                item.cnt = (int)(item.cnt * _rate);
                m_dirty1 = true;
            }

            if (item.type == "Money") {
                var g = Globals.instance();
                g.curGold += item.cnt;
            }
            else if (item.type == "Cash") {
                var g = Globals.instance();
                g.curGems += item.cnt;
            }
            else {
                this.add_item(item);
            }
        }
    }
    /// <summary>
    /// A non-unique item (unique 0) merges its count into the first entry with the same type and
    /// id; a unique item is always appended as a separate entry, even if that id is already
    /// present.
    /// </summary>
    public void add_item(ItemUserData _item) {
        if (_item.unique == 0) {
            var item = this.find_item(_item);
            if (item != null) {
                item.cnt += _item.cnt;  m_dirty1 = true;
                return;
            }
        }

        if (!m_itemUserData.ContainsKey(_item.type)) {
            m_itemUserData[_item.type] = new List<ItemUserData>();
        }
        m_itemUserData[_item.type].Add(Helper.DeepCopy<ItemUserData>(_item)); m_dirty1 = true;
    }
    /// <summary>
    /// Same merge rule as the overload above, but builds the new entry from the given fields
    /// instead of copying an object.
    /// </summary>
    public void add_item(int _id, string _type, int _count, int _unique = 0) {
        if (_unique == 0) {
            var item = this.find_item(_id, _type);
            if (item != null) {
                item.cnt = item.cnt + _count; m_dirty1 = true;
                return;
            }
        }
        if (!m_itemUserData.ContainsKey(_type)) {
            m_itemUserData[_type] = new List<ItemUserData>();
        }
        m_itemUserData[_type].Add(new ItemUserData(_id, _type, _count, _unique)); m_dirty1 = true;
    }

    /// <summary>
    /// Returns the live stored entry, not a copy, so callers that change its cnt change the
    /// inventory.
    /// </summary>
    public ItemUserData find_item(ItemUserData _item) {
        if (m_itemUserData.ContainsKey(_item.type)) {
            var l = m_itemUserData[_item.type];
            for (int i = 0; i < l.Count; i++)
                if (l[i].id == _item.id)
                    return l[i];
        }
        return null;
    }
    /// <summary>
    /// With _add, a missing entry is created with count 0 (get_item_user_data creates it with count
    /// 1); the m_dirty1 flag is not raised either way.
    /// </summary>
    public ItemUserData find_item(int _id, string _type, bool _add = false) {
        if (m_itemUserData.ContainsKey(_type)) {
            var l = m_itemUserData[_type];
            for (int i = 0; i < l.Count; i++) {
                if (l[i].id == _id)
                    return l[i];
            }
            if (_add) {
                l.Add(new ItemUserData(_id, _type, 0, 0));
                return l[l.Count - 1];
            }
        }
        else if (_add) {
            List<ItemUserData> m = new List<ItemUserData>();
            m.Add(new ItemUserData(_id, _type, 0, 0));
            m_itemUserData[_type] = m;
            return m[m.Count - 1];
        }

        return null;
    }

    /// <summary>
    /// Sets m_dirty1 even when the type has no list.
    /// </summary>
    public void delete_item(ItemUserData _item) {
        if (m_itemUserData.ContainsKey(_item.type)) {
            m_itemUserData[_item.type].Remove(_item);
        }
        m_dirty1 = true;
    }
    /// <summary>
    /// Counts are clamped at zero and the entry stays in the list: cnt 2 minus 5 leaves cnt 0
    /// rather than removing it (delete_food does remove).
    /// </summary>
    public void delete_item(ItemUserData _item, int _count) {
        var item = this.find_item(_item);
        if (item == null)
            return;

        item.cnt -= _count;
        if (item.cnt < 0) {
            item.cnt = 0;
        }
        m_dirty1 = true;
    }
    /// <summary>
    /// Looks up by id and type, then passes the found entry to the overload above, which looks it
    /// up again by the same type and id.
    /// </summary>
    public void delete_item(int _id, string _type, int _count) {
        var item = this.find_item(_id, _type);
        if (item == null)
            return;

        this.delete_item(item, _count);
    }

    public int get_item_count(string _type) {
        if (m_itemUserData.ContainsKey(_type)) {
            return m_itemUserData[_type].Count;
        }
        return 0;
    }

    /// <summary>
    /// Returns null when the type is absent or _index is at or past the end of the list.
    /// </summary>
    public ItemUserData get_item_by_index(string _type, int _index) {
        if (m_itemUserData.ContainsKey(_type)) {
            if (m_itemUserData[_type].Count > _index)
                return m_itemUserData[_type][_index];
        }
        return null;
    }

    /// <summary>
    /// Each request subtracts from the first Food entry with the same id, and the entry is removed
    /// once its count reaches zero or below. For example, a stored cnt of 3 minus a request of 5
    /// gives -2, which is logged and then removed. Requests with no matching id are skipped, and
    /// m_dirty1 is set whenever a Food list exists, even if nothing matched.
    /// </summary>
    public void delete_food(List<ItemUserData> _list) {
        if (m_itemUserData.ContainsKey("Food")) {
            for (int i = _list.Count - 1; i >= 0; i--) {//인벤토리의 마지막에서 제거
                var item = m_itemUserData["Food"].Find(z => {
                    return z.id == _list[i].id;
                });
                if (item == null)
                    continue;

                item.cnt -= _list[i].cnt;
                if (item.cnt <= 0) {
                    if (item.cnt < 0) {
                        Debug.Log("Not Match Item Count!");
                    }
                    m_itemUserData["Food"].Remove(item);
                }
            }
            m_dirty1 = true;
        }
    }

    /// <summary>
    /// Returns the result of Helper.DeepCopy on the stored list rather than the list itself, or
    /// null when the type has no list.
    /// </summary>
    public List<ItemUserData> get_item_list(string _type) {
        if (m_itemUserData.ContainsKey(_type)) {
            return Helper.DeepCopy<List<ItemUserData>>(m_itemUserData[_type]);
        }
        return null;
    }

    /// <summary>
    /// Same lookup as find_item, but a newly added entry starts at count 1 instead of 0.
    /// </summary>
    public ItemUserData get_item_user_data(int _id, string _type, bool _add) {
        if (m_itemUserData.ContainsKey(_type)) {
            var l = m_itemUserData[_type];
            for (int i = 0; i < l.Count; i++) {
                if (l[i].id == _id)
                    return l[i];
            }
            if (_add) {
                l.Add(new ItemUserData(_id, _type, 1, 0));
                return l[l.Count - 1];
            }
        }
        else if (_add) {
            List<ItemUserData> m = new List<ItemUserData>();
            m.Add(new ItemUserData(_id, _type, 1, 0));
            m_itemUserData[_type] = m;
            return m[m.Count - 1];
        }

        return null;
    }

    #endregion

    #region UnitUserData
    /// <summary>
    /// Stores the passed object itself; if a unit with the same type and id exists, the call does
    /// nothing and no flag is raised.
    /// </summary>
    public void add_unit(UnitUserData _item) {
        var item = this.find_unit(_item);
        if (item != null) {
            return;
        }

        if (!m_units.ContainsKey(_item.type)) {
            m_units[_item.type] = new List<UnitUserData>();
        }
        m_units[_item.type].Add(_item); m_dirty5 = true;
    }
    /// <summary>
    /// Only the item's id and type are used; its count is discarded and the new unit gets 0 for the
    /// last two constructor arguments.
    /// </summary>
    public void add_unit(ItemUserData _item) {
        var item = this.find_unit(_item.id, _item.type);
        if (item != null) {
            return;
        }

        if (!m_units.ContainsKey(_item.type)) {
            m_units[_item.type] = new List<UnitUserData>();
        }
        m_units[_item.type].Add(new UnitUserData(_item.id, _item.type, 0, 0)); m_dirty5 = true;
    }
    public UnitUserData find_unit(UnitUserData _item) {
        if (m_units.ContainsKey(_item.type)) {
            var l = m_units[_item.type];
            for (int i = 0; i < l.Count; i++)
                if (l[i].id == _item.id)
                    return l[i];
        }
        return null;
    }
    /// <summary>
    /// Entries created through _add do not raise m_dirty5.
    /// </summary>
    public UnitUserData find_unit(int _id, string _type, bool _add = false) {
        if (m_units.ContainsKey(_type)) {
            var l = m_units[_type];
            for (int i = 0; i < l.Count; i++) {
                if (l[i].id == _id)
                    return l[i];
            }
            if (_add) {
                l.Add(new UnitUserData(_id, _type, 0, 0));
                return l[l.Count - 1];
            }
        }
        else if (_add) {
            List<UnitUserData> m = new List<UnitUserData>();
            m.Add(new UnitUserData(_id, _type, 0, 0));
            m_units[_type] = m;
            return m[m.Count - 1];
        }

        return null;
    }
    /// <summary>
    /// Behaves the same as find_unit with an explicit _add flag.
    /// </summary>
    public UnitUserData get_unit_user_data(int _id, string _type, bool _add) {
        if (m_units.ContainsKey(_type)) {
            var l = m_units[_type];
            for (int i = 0; i < l.Count; i++) {
                if (l[i].id == _id)
                    return l[i];
            }
            if (_add) {
                l.Add(new UnitUserData(_id, _type, 0, 0));
                return l[l.Count - 1];
            }
        }
        else if (_add) {
            List<UnitUserData> m = new List<UnitUserData>();
            m.Add(new UnitUserData(_id, _type, 0, 0));
            m_units[_type] = m;
            return m[m.Count - 1];
        }

        return null;
    }
    public int get_unit_count(string _type) {
        if (m_units.ContainsKey(_type)) {
            return m_units[_type].Count;
        }
        return 0;
    }
    #endregion
    #region UpgradeUserData
    /// <summary>
    /// Linear search for the first upgrade with the given id and type; returns its index, or -1
    /// when there is none.
    /// </summary>
    public int find_upgrade_user_data(int _id, string _type) {
        for (int i = 0; i < m_upgrades.Count; i++) {
            if (m_upgrades[i].id == _id && m_upgrades[i].type == _type)
                return i;
        }

        return -1;
    }
    public UpgradeUserData get_upgrade_user_data(int _id, string _type) {
        int n = find_upgrade_user_data(_id, _type);
        if (n >= 0) {
            return m_upgrades[n];
        }
        return null;
    }

    /// <summary>
    /// An existing id and type pair is overwritten in place, so each pair keeps at most one entry
    /// added through this method.
    /// </summary>
    public void add_upgrade_user_data(int _id, string _type, int _level) {
        int n = find_upgrade_user_data(_id, _type);
        // Updating an existing level and adding a new entry both set m_dirty6.
        if (n >= 0) {
            m_upgrades[n].lv = _level; m_dirty6 = true;
            return;
        }
        m_upgrades.Add(new UpgradeUserData(_id, _type, _level)); m_dirty6 = true;

    }

    #endregion
}
