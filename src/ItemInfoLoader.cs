/*
 * Builds an in-memory item catalogue from an encrypted XML resource and rolls random rewards from
 * it. ItemInfoLoader is a lazily created singleton component whose Awake parses every root/item
 * element into an _ItemInfo and groups the results by type in m_items. Each parsed item carries
 * stats, upgrade levels with buffs and required items, upgrade costs and a tree of _SubItem reward
 * entries. At runtime, get_reward walks that tree: guaranteed entries are always granted, and one
 * weighted entry is picked from the rest. Lookups search m_items by type and then scan linearly
 * for an id.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using CodeStage.AntiCheat;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// One buff granted by an upgrade level; target and id hold the colon-separated parts of their
/// attributes, and skill stays -1 when the attribute is absent.
/// </summary>
public struct _UpgradeBuff
{
	public string[] target;
	public string[] id;
	public int skill;
	public Dictionary<string, string[]> dicStat;
}

public struct _ItemUpgradeInfo
{
	public int id;
	public string type;
	public ObscuredInt money;
	public ObscuredInt cash;
	public float percent;
	public List<_SubItem> subItem;
}

public struct _ItemLevel
{
	public int level;
	public ObscuredInt money;
	public ObscuredInt cash;
	public List<_UpgradeBuff> buff;
	public List<_UpgradeNeedItem> subItem;
	/// <summary>
	/// Holds every level attribute other than level, money and cash, keyed by attribute name.
	/// </summary>
	public Dictionary<string, string> dicInfo;
}

public struct _UpgradeNeedItem
{
	public int id;
	public string type;
	public ObscuredInt amount;
}

/// <summary>
/// A reward entry that can nest further entries, forming a tree that mirrors nested item elements.
/// </summary>
public struct _SubItem
{
	public int id;
	public string type;
	public ObscuredInt count;
	public ObscuredInt max;
	public float percent;
	public List<_SubItem> subItem;

	/// <summary>
	/// Entries with percent 100 or more are always granted; the others share one roll. Their
	/// percents accumulate in list order, and the first entry whose running total exceeds the roll
	/// wins, after which no other weighted entry is checked. Example: weights 30 and 50 with a roll
	/// of 40 give 30 (no), then 80 (yes), so the second entry is granted. Assumes subItem is not
	/// null, which set_reward checks before recursing.
	/// </summary>
	public List<ItemUserData> get_reward()
	{
		List<ItemUserData> _rewards = new List<ItemUserData>();

		float r = UnityEngine.Random.Range(0.0f, 99.0f);
		float prob = 0.0f;
		bool find = false;

		for(int i = 0 ; i < this.subItem.Count ; i++)
		{
			_SubItem _item = this.subItem[i];
			
			if(_item.percent < 100.0f)
			{
				if(find)
				{
					continue;
				}
				
				prob += _item.percent;
		
				if(r < prob)
				{
					find = true;
					set_reward(ref _rewards, _item);
				}
			}
			else
			{
				set_reward(ref _rewards, _item);
			}
		}
		
		return _rewards;
	}
	
	/// <summary>
	/// Draws the amount, then either adds a leaf reward or expands a nested group and scales each
	/// nested amount by it.
	/// </summary>
	void set_reward(ref List<ItemUserData> _rewards, _SubItem item)
	{
		int cnt = item.count;

		if(item.max > cnt)
		{
			// The integer Range excludes its upper bound, so count 1 and max 4 yields 1, 2 or 3;
			// max at or below count keeps count unchanged.
			cnt = UnityEngine.Random.Range(cnt, (int)item.max);
		}

		if(item.subItem != null && item.subItem.Count > 0)
		{
			List<ItemUserData> _subRewards = item.get_reward();
			for(int i = 0 ; i < _subRewards.Count ; i++)
			{
				ItemUserData _ritem = _subRewards[i];
				// Example: a group rolled at 2 that contains an entry rolled at 5 adds 10 of that
				// entry.
				_ritem.cnt = _ritem.cnt * cnt;
				_rewards.Add(_ritem);
			}
		}
		else
		{
			_rewards.Add(new ItemUserData(item.id, item.type, cnt, 0));
		}

	}
}


public struct _ItemInfo 
{
	public int id;
	public string type;
	public string strName;
	public string strPicFile;
	public bool isOpen;
	public ObscuredInt nPrice;
	public ObscuredFloat fValue;
	public ObscuredFloat fValue2;
	public int grade;
	public Dictionary<string, string> dicStat;

	public List<_SubItem> subItem;
	public List<_ItemLevel> levels;
	public _ItemUpgradeInfo upgradeInfo;


	/// <summary>
	/// Same weighted roll as _SubItem.get_reward, but it returns null rather than an empty list
	/// when the item has no reward entries.
	/// </summary>
	public List<ItemUserData> get_reward()
	{
		if(this.subItem == null)
			return null;

		List<ItemUserData> _rewards = new List<ItemUserData>();
		
		float r = UnityEngine.Random.Range(0.0f, 99.0f);
		float prob = 0.0f;
		bool find = false;
		
		for(int i = 0 ; i < this.subItem.Count ; i++)
		{
			_SubItem _item = this.subItem[i];

			if(_item.percent < 100.0f)
			{
				if(find)
				{
					continue;
				}

				prob += _item.percent;

				if(r < prob)
				{
					find = true;
					set_reward(ref _rewards, _item);
				}
			}
			else
			{
				set_reward(ref _rewards, _item);
			}
		}

		return _rewards;
	}

	public void set_reward(ref List<ItemUserData> _rewards, _SubItem item)
	{
		int cnt = item.count;
		
		if(item.max > cnt)
		{
			cnt = UnityEngine.Random.Range(cnt, (int)item.max);
		}
		
		if(item.subItem != null && item.subItem.Count > 0)
		{
			List<ItemUserData> _subRewards = item.get_reward();
			for(int i = 0 ; i < _subRewards.Count ; i++)
			{
				ItemUserData _ritem = _subRewards[i];
				_ritem.cnt = _ritem.cnt * cnt;
				_rewards.Add(_ritem);
			}
		}
		else
		{
			_rewards.Add(new ItemUserData(item.id, item.type, cnt, 0));
		}
		
	}

};

/// <summary>
/// Items are reachable only through instance(), which creates the hosting GameObject on first use.
/// </summary>
public class ItemInfoLoader : StaticObject
{
	public ItemInfoLoader()
	{

	}

	private static ItemInfoLoader s_instance;
	private static bool s_appIsQuitting = false;

	[HideInInspector]
	public Dictionary<string, List<_ItemInfo>> m_items = new Dictionary<string, List<_ItemInfo>>();

	/// <summary>
	/// Returns null once the singleton has been destroyed, so a call made during shutdown cannot
	/// create a fresh GameObject.
	/// </summary>
	public static ItemInfoLoader instance()
	{
		if (s_appIsQuitting)
		{
			return null;
		}
		else if (null == s_instance)
		{
			GameObject o = new GameObject();
			o.name = "ItemInfoLoader";
			// AddComponent runs Awake on the new component, so the catalogue is already loaded
			// when this returns.
			s_instance = o.AddComponent(typeof(ItemInfoLoader)) as ItemInfoLoader;
		}

		return s_instance;
	}

	/// <summary>
	/// Parses the whole catalogue in one pass, in file order. Because every item is added to
	/// m_items as soon as it is parsed, the Pet and Hon back-links below only find items that
	/// appear earlier in the file.
	/// </summary>
	void Awake()
	{
		_Awake();

		m_items.Clear();

		XmlDocument doc = new XmlDocument(); 
		doc.LoadXml(Helper.getTextFromEncryptedResource("common/Data/itemData", "itemData"));
		XmlNodeList itemList = doc.SelectNodes("root/item");

		for(int i = 0 ; i < itemList.Count ; i ++)
		{
			_ItemInfo info = new _ItemInfo();
			// Defaults for attributes the element may omit: items are open unless open is present
			// and not exactly "true".
			info.isOpen = true;
			info.nPrice = 0;
			info.fValue = 0.0f;
			info.fValue2 = 0.0f;

			XmlNode node = itemList[i];

			XmlAttributeCollection attrs = node.Attributes;
			for(int j = 0 ; j < attrs.Count ; j ++)
			{
				XmlAttribute attr = attrs[j];

				if(attr.Name == "id")
				{
					info.id = int.Parse(attr.InnerText);
				}
				else if(attr.Name == "type")
				{
					info.type = attr.InnerText;
				}
				else if(attr.Name == "name")
				{
					info.strName = attr.InnerText;
				}
				else if(attr.Name == "open")
				{
					info.isOpen = attr.InnerText == "true";	
				}
				else if(attr.Name == "price")
				{
					info.nPrice = int.Parse(attr.InnerText);
				}
				else if(attr.Name == "pic")
				{
					info.strPicFile = attr.InnerText;
				}
				else if(attr.Name == "value")
				{
					info.fValue = float.Parse(attr.InnerText, System.Globalization.CultureInfo.InvariantCulture);
				}
				else if(attr.Name == "value2")
				{
					info.fValue2 = float.Parse(attr.InnerText, System.Globalization.CultureInfo.InvariantCulture);
				}
			}

			XmlNodeList stats = node.SelectNodes("stat");
			if(stats.Count > 0)
			{
				info.dicStat = new Dictionary<string, string>();
				for(int j = 0 ; j < stats.Count ; j ++)
				{
					XmlNode item = stats[j];
					
					XmlAttributeCollection items = item.Attributes;
					
					for(int k = 0 ; k < items.Count ; k++)
					{
						XmlAttribute _item = items[k];

						// grade is pulled out into its own field; every other stat attribute
						// becomes a dictionary entry. Attributes repeated across several stat
						// elements overwrite earlier values.
						if(_item.Name == "grade")
						{
							info.grade = int.Parse(_item.InnerText);
							continue;
						}
						else
						{
							info.dicStat[_item.Name] = _item.InnerText;
						}
					}
				}
			}

			XmlNodeList levels = node.SelectNodes("level");
			if(levels.Count > 0)
			{
				info.levels = new List<_ItemLevel>();

				for(int j = 0 ; j < levels.Count ; j ++)
				{
					XmlNode level = levels[j];
				
					_ItemLevel _level = new _ItemLevel();
					_level.dicInfo = new Dictionary<string, string>();

					XmlAttributeCollection level_items = level.Attributes;

					for(int k = 0 ; k < level_items.Count ; k++)
					{
						XmlAttribute _item = level_items[k];

						if(_item.Name == "level")
						{
							_level.level = int.Parse(_item.InnerText);
						}
						else if(_item.Name == "money")
						{
							_level.money = int.Parse(_item.InnerText);
						}
						else if(_item.Name == "cash")
						{
							_level.cash = int.Parse(_item.InnerText);
						}
						else
						{
							_level.dicInfo[_item.Name] = _item.InnerText;

							// A Pet or Hon attribute names an existing item of that type by id.
							// That item's stats then record this item's id under this item's type.
							// The write reaches the stored item even though the list indexer
							// returns a struct copy, because the copy shares the same dictionary
							// instance.
							if(_item.Name == "Pet" || _item.Name == "Hon")
							{
								int unlock_item_index = find_item_index_by_id(int.Parse(_item.InnerText), _item.Name);

								if(unlock_item_index >= 0 && m_items[_item.Name][unlock_item_index].dicStat != null)
								{
									m_items[_item.Name][unlock_item_index].dicStat[ info.type ] = info.id.ToString();
								}
							}
						}
					}

					XmlNodeList buffs = level.SelectNodes("buff");

					_level.buff = new List<_UpgradeBuff>();

					for(int k = 0 ; k < buffs.Count ; k++)
					{
						XmlNode buff = buffs[k];

						_UpgradeBuff _buff = new _UpgradeBuff();
						_buff.dicStat = new Dictionary<string, string[]>();

						_buff.skill = -1;

						XmlAttributeCollection buff_items = buff.Attributes;
						
						for(int m = 0 ; m < buff_items.Count ; m++)
						{
							XmlAttribute _item = buff_items[m];
							
							if(_item.Name == "target")
							{
								_buff.target = _item.InnerText.Split(':');
							}
							else if(_item.Name == "id")
							{
								_buff.id = _item.InnerText.Split(':');
							}
							else if(_item.Name == "skill")
							{
								_buff.skill = int.Parse(_item.InnerText);
							}
							else
							{
								_buff.dicStat[_item.Name] = _item.InnerText.Split(':');
							}
						}

						_level.buff.Add(_buff);
					}

					// Only item elements nested inside this level are read here; count becomes
					// amount.
					XmlNodeList needs = level.SelectNodes("item");
					
					_level.subItem = new List<_UpgradeNeedItem>();
					
					for(int k = 0 ; k < needs.Count ; k++)
					{
						XmlNode need = needs[k];
						
						_UpgradeNeedItem _need = new _UpgradeNeedItem();
						
						XmlAttributeCollection need_items = need.Attributes;
						
						for(int m = 0 ; m < need_items.Count ; m++)
						{
							XmlAttribute _item = need_items[m];
						
							if(_item.Name == "id")
							{
								_need.id = int.Parse(_item.InnerText);
							}
							else if(_item.Name == "type")
							{
								_need.type = _item.InnerText;
							}
							else if(_item.Name == "count")
							{
								_need.amount = int.Parse(_item.InnerText);
							}
						}
						
						_level.subItem.Add(_need);
					}

					info.levels.Add(_level);
				}
			}

			XmlNodeList upgrade = node.SelectNodes("upgrade");
			if(upgrade.Count > 0)
			{
				info.upgradeInfo = new _ItemUpgradeInfo();

				// If several upgrade elements exist, each overwrites the same fields, so the last
				// one wins per attribute.
				for(int j = 0 ; j < upgrade.Count ; j ++)
				{
					XmlNode item = upgrade[j];
					
					XmlAttributeCollection items = item.Attributes;
					
					for(int k = 0 ; k < items.Count ; k++)
					{
						XmlAttribute _item = items[k];
						if(_item.Name == "id")
						{
							info.upgradeInfo.id = int.Parse(_item.InnerText);
						}
						else if(_item.Name == "type")
						{
							info.upgradeInfo.type = _item.InnerText;
						}
						else if(_item.Name == "money")
						{
							info.upgradeInfo.money = int.Parse(_item.InnerText);
						}
						else if(_item.Name == "cash")
						{
							info.upgradeInfo.cash = int.Parse(_item.InnerText);
						}
						else if(_item.Name == "percent")
						{
							info.upgradeInfo.percent = float.Parse(_item.InnerText, System.Globalization.CultureInfo.InvariantCulture);
						}
					}
				}

				// These are the item element's own item children, the same nodes that are parsed
				// into info.subItem further down.
				XmlNodeList needs = node.SelectNodes("item");

				info.upgradeInfo.subItem = new List<_SubItem>();

				for(int j = 0 ; j < needs.Count ; j ++)
				{
					XmlNode item = needs[j];
					
					_SubItem _item = new _SubItem();
					// Entries without a percent attribute default to 100 and are therefore always
					// granted by get_reward.
					_item.percent = 100.0f;

					XmlAttributeCollection items = item.Attributes;
					
					for(int k = 0 ; k < items.Count ; k++)
					{
						XmlAttribute _subItem = items[k];
						if(_subItem.Name == "id")
						{
							_item.id = int.Parse(_subItem.InnerText);
						}
						else if(_subItem.Name == "type")
						{
							_item.type = _subItem.InnerText;
						}
						else if(_subItem.Name == "count")
						{
							_item.count = int.Parse(_subItem.InnerText);
						}
						else if(_subItem.Name == "max")
						{
							_item.max = int.Parse(_subItem.InnerText);
						}
						else if(_subItem.Name == "percent")
						{
							_item.percent = float.Parse(_subItem.InnerText, System.Globalization.CultureInfo.InvariantCulture);
						}
					}

					info.upgradeInfo.subItem.Add(_item);
				}
			}


			XmlNodeList item_prefabs = node.SelectNodes("item");
			if(item_prefabs.Count > 0)
			{
				info.subItem = new List<_SubItem>();

				for(int j = 0 ; j < item_prefabs.Count ; j ++)
				{
					XmlNode item = item_prefabs[j];
					
					_SubItem _item = new _SubItem();
					_item.percent = 100.0f;
					
					XmlAttributeCollection items = item.Attributes;
					
					for(int k = 0 ; k < items.Count ; k++)
					{
						XmlAttribute _subItem = items[k];
						if(_subItem.Name == "id")
						{
							_item.id = int.Parse(_subItem.InnerText);
						}
						else if(_subItem.Name == "type")
						{
							_item.type = _subItem.InnerText;
						}
						else if(_subItem.Name == "count")
						{
							_item.count = int.Parse(_subItem.InnerText);
						}
						else if(_subItem.Name == "max")
						{
							_item.max = int.Parse(_subItem.InnerText);
						}
						else if(_subItem.Name == "percent")
						{
							_item.percent = float.Parse(_subItem.InnerText, System.Globalization.CultureInfo.InvariantCulture);
						}
					}

					// Recurses into nested item elements, so the reward tree is as deep as the XML
					// nesting.
					load_sub_item_xml(ref _item, item);
					
					info.subItem.Add(_item);
				}
			}

			// Dictionary keys cannot be null, so every item element needs a type attribute to be
			// stored.
			if(!m_items.ContainsKey(info.type))
			{
				m_items[info.type] = new List<_ItemInfo>();
			}
			
			m_items[info.type].Add(info);
		}
	}

	/// <summary>
	/// Only the live singleton sets the flag, so destroying a stray duplicate does not block
	/// instance().
	/// </summary>
	void OnDestroy()
	{
		if (s_instance == this)
			s_appIsQuitting = true;	
	}

	/// <summary>
	/// Fills _subItem.subItem from nodeItem's direct item children and recurses into each child. It
	/// leaves subItem null when there are none, which is what set_reward checks to tell a leaf from
	/// a group.
	/// </summary>
	public void load_sub_item_xml(ref _SubItem _subItem, XmlNode nodeItem)
	{
		XmlNodeList item_prefabs = nodeItem.SelectNodes("item");
		if(item_prefabs.Count > 0)
		{
			_subItem.subItem = new List<_SubItem>();
			
			for(int j = 0 ; j < item_prefabs.Count ; j ++)
			{
				XmlNode item = item_prefabs[j];
				
				_SubItem _item = new _SubItem();
				_item.percent = 100.0f;
				
				XmlAttributeCollection items = item.Attributes;
				
				for(int k = 0 ; k < items.Count ; k++)
				{
					XmlAttribute _attr = items[k];
					if(_attr.Name == "id")
					{
						_item.id = int.Parse(_attr.InnerText);
					}
					else if(_attr.Name == "type")
					{
						_item.type = _attr.InnerText;
					}
					else if(_attr.Name == "count")
					{
						_item.count = int.Parse(_attr.InnerText);
					}
					else if(_attr.Name == "max")
					{
						_item.max = int.Parse(_attr.InnerText);
					}
					else if(_attr.Name == "percent")
					{
						_item.percent = float.Parse(_attr.InnerText, System.Globalization.CultureInfo.InvariantCulture);
					}
				}
				
				load_sub_item_xml(ref _item, item);
				
				_subItem.subItem.Add(_item);
			}
		}
	}
	
	/// <summary>
	/// Indexes every Gem item that has a pid stat by that pid. Indexing m_items directly requires
	/// at least one Gem item to be loaded, and a repeated pid keeps the later item.
	/// </summary>
	public void set_iap_info()
	{
		List<_ItemInfo> _gem_items = m_items["Gem"];

		for(int i = 0 ; i < _gem_items.Count ; i++)
		{
			if(_gem_items[i].dicStat != null)
			{
				if(_gem_items[i].dicStat.ContainsKey("pid"))
				{
					IapManager.s_productInfo[ _gem_items[i].dicStat["pid"] ] = _gem_items[i];
				}
			}
		}
	}

	/// <summary>
	/// Returns the position of the first matching item within its type list, or -1 when the type or
	/// id is not found. This lets Awake reach the stored element rather than a copy.
	/// </summary>
	int find_item_index_by_id(int _id, string _type)
	{
		if(m_items.ContainsKey(_type))
		{
			List<_ItemInfo> _items = m_items[_type];
			
			for(int i = 0 ; i < _items.Count ; i++)
			{
				if(_items[i].id == _id)
					return i;
			}
		}
		
		return -1;
	}

	/// <summary>
	/// On a miss this returns a default struct (id 0, null type and collections), so callers can
	/// test type for null. A hit returns a copy whose dictionaries and lists are still shared with
	/// the stored item.
	/// </summary>
	public _ItemInfo find_item_by_id(int _id, string _type)
	{
		if(m_items.ContainsKey(_type))
		{
			List<_ItemInfo> _items = m_items[_type];

			for(int i = 0 ; i < _items.Count ; i++)
			{
				_ItemInfo _item = _items[i];

				if(_item.id == _id)
					return _item;
			}
		}

		return new _ItemInfo();
	}

	/// <summary>
	/// Same lookup as the id and type overload, using the id and type of the given item.
	/// </summary>
	public _ItemInfo find_item_by_id(_ItemInfo _item)
	{
		if(m_items.ContainsKey(_item.type))
		{
			List<_ItemInfo> _items = m_items[_item.type];
			
			for(int i = 0 ; i < _items.Count ; i++)
			{
				_ItemInfo _fitem = _items[i];
				if(_fitem.id == _item.id)
					return _fitem;
			}
		}
		
		return new _ItemInfo();
	}

	/// <summary>
	/// Returns 0 for an unknown type rather than throwing.
	/// </summary>
	public int get_item_count(string _type)
	{
		if(m_items.ContainsKey(_type))
		{
			return m_items[_type].Count;
		}
		
		return 0;
	}

}
