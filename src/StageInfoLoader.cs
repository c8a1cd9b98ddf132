/*
 * Parses an encrypted level XML into m_stage and, for battles, registers the prefab pools the
 * level will need. The singleton is created on demand; its GameObject's Awake runs the
 * StaticObject prefab copy through _Awake. Each load overload turns its arguments into a resource
 * name and passes the parsed document to load_xml. load_xml fills a local _StageLevel with level
 * attributes, rewards, events and waves, and assigns it to m_stage only at the end. With isBattle
 * it then calls PrefabPool.init_pool for every monster in the waves and for tower and bullet
 * prefabs up to nMaxTowerGrade, so a PrefabPool instance must already exist.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

using CodeStage.AntiCheat.ObscuredTypes;

public class StageInfoLoader : StaticObject
{
    static private StageInfoLoader  s_instance      = null;
    /// <summary>
    /// Set when the application quits, so during shutdown instance() returns null and callers
    /// must check for it.
    /// </summary>
    private static bool s_appIsQuitting = false;

    /// <summary>
    /// The last level parsed by load_xml, replaced as a whole after each parse that completes.
    /// </summary>
    [HideInInspector]
    public _StageLevel m_stage;
    public static StageInfoLoader instance()
    {
        if (s_appIsQuitting)
        {
            return null;
        }
        if (null == s_instance)
        {
            GameObject _gameObject = new GameObject();
            // The name is set before AddComponent because AddComponent runs Awake at once, and
            // _Awake loads the "/Prefabs/" resource named after this GameObject.
            _gameObject.name = "StageInfoLoader";
            s_instance = _gameObject.AddComponent(typeof(StageInfoLoader)) as StageInfoLoader;
        }
        return s_instance;
    }

    void Awake()
    {
        // _Awake instantiates that prefab and copies this component's public fields and writable
        // properties onto the same component type on the copy.
        _Awake();

		// Until a level is loaded, the stage id reads 0.
		m_stage.idLevel = 0;
    }

    /// <summary>
    /// Destroying the singleton clears it, so the next instance() call builds a new one.
    /// </summary>
    void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    void OnApplicationQuit()
    {
        s_appIsQuitting = true;
    }

    public void load(string _name, bool isBattle = true)
    {
        XmlDocument _xmlDoc = new XmlDocument();
        // For example, _name "boss" reads resource "common/Data/levelData_boss", and
        // "levelData_boss" is also passed as the second argument.
        string _path = string.Format("levelData_{0}", _name);
        _xmlDoc.LoadXml(Helper.getTextFromEncryptedResource("common/Data/" + _path, _path));
        load_xml(_xmlDoc, isBattle);
    }

    public void load(int nLevel, Globals.DIFFICULTY _mode, bool isBattle = true)
    {
        Debug.Log("stage load 1");

        // Hard appends "H", Challenge appends "C" and any other difficulty appends nothing. Level
        // 12 on Hard reads "levelData_12H"; on another difficulty it reads "levelData_12".
        string _modeName = string.Empty;
        if (_mode == Globals.DIFFICULTY.Hard)
        {
            _modeName = "H";
        }
        else if (_mode == Globals.DIFFICULTY.Challenge)
        {
            _modeName = "C";
        }

        XmlDocument _xmlDoc = new XmlDocument();
        string _path = string.Format("levelData_{0}{1}", nLevel, _modeName);
        _xmlDoc.LoadXml(Helper.getTextFromEncryptedResource("common/Data/" + _path, _path));
        load_xml(_xmlDoc, isBattle);
    }

    private void load_xml(XmlDocument xmlDoc, bool isBattle)
    {
        Debug.Log("stage load 2");

        // Only the first <level> element is read. With none, the method returns before it touches
        // m_stage or any pool.
        XmlNodeList _nodes = xmlDoc.GetElementsByTagName("level");
        if (_nodes.Count < 1) return;

        Debug.Log("stage load 3");

        // Set of every monster name used in any wave of the level; its values are always 1 and
        // only the keys are read.
        Dictionary<string, int> _dicMonPool = new Dictionary<string, int>();

        _StageLevel _level_store;
        _level_store = new _StageLevel();
        _level_store.listWaves  = new List<_StageWave>();
        _level_store.listEvents = new List<_StageEvent>();
        _level_store.listMonster = new List<Dictionary<string, int>>();

        // Defaults for attributes the XML leaves out: a tower grade cap of 6 and every feature
        // enabled.
        _level_store.nMaxTowerGrade = 6;
		_level_store.disableSummon = false;
		_level_store.disableThunder = false;
        _level_store.disableHero1 = false;
        _level_store.disableHero2 = false;
        _level_store.disablePet = false;
        _level_store.disableHon = false;
        _level_store.disableItem = false;

        XmlNode _node = _nodes[0];
        XmlAttributeCollection _attrs = _node.Attributes;
        // Unknown attribute names are ignored. Numeric values go through int.Parse, so a
        // non-integer value throws and the level is not stored.
        for (int i = 0; i < _attrs.Count; i++)
        {
            Debug.Log("stage load 4");

            XmlAttribute _attr = _attrs[i];
            if (_attr.Name == "id")         
            { _level_store.idLevel = int.Parse(_attr.InnerText); }
            else if (_attr.Name == "life")  
            { _level_store.nLife = int.Parse(_attr.InnerText); }
            else if (_attr.Name == "gold")  
            { _level_store.nGold = int.Parse(_attr.InnerText); }
            else if (_attr.Name == "star3") 
            { _level_store.star3 = int.Parse(_attr.InnerText); }
            else if (_attr.Name == "star2") 
            { _level_store.star2 = int.Parse(_attr.InnerText); }
            else if (_attr.Name == "star1") 
            { _level_store.star1 = int.Parse(_attr.InnerText); }
            else if (_attr.Name == "max_tower_grade")
            { _level_store.nMaxTowerGrade = int.Parse(_attr.InnerText); }
            else if (_attr.Name == "disable_tower")
            {
                // Tower names are separated by colons, so "AT:CT" gives {"AT", "CT"}. Without the
                // attribute, disableTower is not assigned here.
                string[] _strTowerNames = _attr.InnerText.Split(':');
                _level_store.disableTower = new string[_strTowerNames.Length];
                for (int j = 0; j < _strTowerNames.Length; ++j)
                {
                    _level_store.disableTower[j] = _strTowerNames[j];
                }

            }
            else if (_attr.Name == "disable_summon")
            {
                // Only the exact lowercase text "true" sets a flag; "True" or "1" leave it false.
                _level_store.disableSummon  = _attr.InnerText == "true";
            }
            else if (_attr.Name == "disable_thunder")
            {
                _level_store.disableThunder = _attr.InnerText == "true";
            }
            else if (_attr.Name == "disable_hero1")
            {
                _level_store.disableHero1 = (_attr.InnerText == "true");
            }
            else if (_attr.Name == "disable_hero2")
            {
                _level_store.disableHero2 = (_attr.InnerText == "true");
            }
            else if (_attr.Name == "disable_pet")
            {
                _level_store.disablePet = (_attr.InnerText == "true");
            }
            else if (_attr.Name == "disable_hon")
            {
                _level_store.disableHon = (_attr.InnerText == "true");
            }
            else if (_attr.Name == "disable_item")
            {
                _level_store.disableItem = (_attr.InnerText == "true");
            }
		}

        Debug.Log("stage load 5");
        

        // GetElementsByTagName searches the whole document, so <reward> elements at any depth are
        // read, not only children of <level>.
        XmlNodeList _rewards = xmlDoc.GetElementsByTagName("reward");
        for (int n = 0; n < _rewards.Count; ++n)
        {
            XmlNode _reward = _rewards[n];
            _StageReward _rewardInfo;
            _rewardInfo = new _StageReward();
            XmlAttributeCollection _attrs_reward = _reward.Attributes;
            for (int i = 0; i < _attrs_reward.Count; i++)
            {
                XmlAttribute _attr = _attrs_reward[i];
                if (_attr.Name == "id")         
                {
                    _rewardInfo.id = int.Parse(_attr.InnerText);
                }
                else if (_attr.Name == "type")  
                {
                    _rewardInfo.type = _attr.InnerText;
                }
            }


            // SelectNodes("item") takes only direct <item> children. Deeper nesting is read by
            // load_sub_item_xml.
            XmlNodeList _nodeItems = _reward.SelectNodes("item");
            _rewardInfo.subItem = new List<_SubReward>();
            for (int i = 0; i < _nodeItems.Count; ++i)
            {
                XmlNode _nodeItem = _nodeItems[i];

                _SubReward _subItem; 
                _subItem = new _SubReward();
                // Percent is 100 when the attribute is absent. Parsing uses the invariant culture,
                // so "12.5" reads the same under every device locale.
                _subItem.percent = 100f;
                XmlAttributeCollection _attrs_item = _nodeItem.Attributes;
                for (int j = 0; j < _attrs_item.Count; j++)
                {
                    XmlAttribute _attrItem = _attrs_item[j];
                    if (_attrItem.Name == "id")         
                    {
                        _subItem.id = int.Parse(_attrItem.InnerText);
                    }
                    else if (_attrItem.Name == "type")  
                    {
                        _subItem.type = _attrItem.InnerText;
                    }
                    else if (_attrItem.Name == "count") 
                    {
                        _subItem.count = System.Int32.Parse(_attrItem.InnerText);
                    }
                    else if (_attrItem.Name == "max")   
                    {
                        _subItem.max = System.Int32.Parse(_attrItem.InnerText);
                    }
                    else if (_attrItem.Name == "percent")
                    {
                        _subItem.percent = float.Parse(_attrItem.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }

                // Passed by ref so that the nested list built by the recursion is in _subItem
                // before _subItem is added to the reward.
                load_sub_item_xml(ref _subItem, _nodeItem);

                _rewardInfo.subItem.Add(_subItem);
            }

            // Types "first" and "random" fill their own slots, and any other or missing type
            // becomes defaultReward. A later reward of the same kind overwrites an earlier one.
            if(_rewardInfo.type == "first")
            {
                _level_store.firstReward = _rewardInfo;
            }
            else if(_rewardInfo.type == "random")
            {
                _level_store.randomReward = _rewardInfo;
            }
            else
            {
                _level_store.defaultReward = _rewardInfo;
            }
        }



		// Only direct children of the first <level> named "event" or "wave" are read, in document
		// order; other children are skipped.
		XmlNodeList _events = _node.ChildNodes;
		for (int j = 0; j < _events.Count; ++j)
		{
            Debug.Log("stage load 6");

            if (_events[j].Name == "event")
            {
                _StageEvent _event;
                _event = new _StageEvent();
                XmlNode _childNode = _events[j];
                XmlAttributeCollection _attrs_child = _childNode.Attributes;
                // Event attributes give source and destination path ids, a path point index and a
                // monster id string. Missing ones keep their defaults, and int.Parse throws on a
                // non-integer.
                for (int i = 0; i < _attrs_child.Count; i++)
                {
                    XmlAttribute _attrEvent = _attrs_child[i];
                    if (_attrEvent.Name == "src_path_id")           { _event.id_src_path        = int.Parse(_attrEvent.InnerText); }
                    else if (_attrEvent.Name == "dest_path_id")     { _event.id_dest_path       = int.Parse(_attrEvent.InnerText); }
                    else if (_attrEvent.Name == "event_path_point_idx") { _event.idx_event_point = int.Parse(_attrEvent.InnerText); }
                    else if (_attrEvent.Name == "dest_path_mon")    { _event.strEventMonId      = _attrEvent.InnerText;            }
                }
                _level_store.listEvents.Add(_event);
            }
			else if (_events[j].Name == "wave")
			{
				_StageWave _wave;
				_wave = new _StageWave();
				
				_wave.listPathAttacks = new List<_StagePathAttack>();

                // A wave is a boss wave only when its boss attribute parses to exactly 1.
                _wave.isBoss = false;

				// Monster counts for this wave: three attacks with id "mon1" give _mon["mon1"] =
				// 3. It is appended to listMonster alongside the wave, so both lists share
				// indexes.
				Dictionary<string,int> _mon = new Dictionary<string, int>();

				XmlNode _childNode = _events[j];
				XmlAttributeCollection _attrs_child = _childNode.Attributes;
				for (int i = 0; i < _attrs_child.Count; i++)
				{
					XmlAttribute _attrEvent = _attrs_child[i];
					if (_attrEvent.Name == "delay")             { _wave.fDelay = float.Parse(_attrEvent.InnerText, System.Globalization.CultureInfo.InvariantCulture); }
					else if (_attrEvent.Name == "time_scale")   { _wave.fTimeScale = float.Parse(_attrEvent.InnerText, System.Globalization.CultureInfo.InvariantCulture); }
                    else if (_attrEvent.Name == "boss")         { _wave.isBoss = (1 == int.Parse(_attrEvent.InnerText)); }
				}

                Debug.Log("stage load 7");
				
				float _accumDelay = 0;
                int _lastPath = 0;

                // Attacks grouped by path id, filled across all path nodes of the wave.
                Dictionary<int, List<_StageAttack>> _dicPath = new Dictionary<int, List<_StageAttack>>();

				XmlNodeList _attacks = _childNode.ChildNodes;
				for (int k = 0; k < _attacks.Count; ++k)
				{
					// A path node with no id attribute counts as path 1.
					int _path = 1;

					XmlNode _path_node = _attacks[k];
                    XmlAttributeCollection _attrs_path = _path_node.Attributes;
                    for (int i = 0; i < _attrs_path.Count; i++)
                    {
						if (_attrs_path[i].Name == "id")
						{
							_path = int.Parse(_attrs_path[i].InnerText);
						}
					}

                    // The list is created even for a node with no attacks, which is why the
                    // last-attack marking checks for an empty list.
                    if (!_dicPath.ContainsKey(_path))
                    {
                        _dicPath[_path] = new List<_StageAttack>();
                    }

                    // Delays add up within one path node: delays 1, 2 and 0.5 give fDelay 1, 3 and
                    // 3.5. An attack with no delay attribute keeps its default fDelay and does not
                    // advance the sum.
                    float _accumDelay_perPath = 0;
					XmlNodeList _nodeList = _path_node.ChildNodes;
					for (int ii = 0; ii < _nodeList.Count; ++ii)
					{
						_StageAttack _attack;
						_attack = new _StageAttack();

                        // An attack's own path attribute moves it to another path's list, but its
                        // delay still adds up on the enclosing node's counter.
                        int _tmpPath = _path;

						XmlNode _childNode2 = _nodeList[ii];
						XmlAttributeCollection _attrs_child_child = _childNode2.Attributes;
						for (int l = 0; l < _attrs_child_child.Count; l++)
						{
							XmlAttribute _attrEvent = _attrs_child_child[l];
							if (_attrEvent.Name == "id")         
							{ 
								_attack.strMonName  = _attrEvent.InnerText;
								_dicMonPool[_attack.strMonName] = 1;
								if (_mon.ContainsKey(_attack.strMonName))
									_mon[_attack.strMonName] += 1;
								else
									_mon[_attack.strMonName] = 1;
							}
                            else if (_attrEvent.Name == "path")         
                            { 
                                _tmpPath = int.Parse(_attrEvent.InnerText); 
                            }
							else if (_attrEvent.Name == "delay")        
							{ 
                                _accumDelay_perPath += float.Parse(_attrEvent.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                _attack.fDelay = _accumDelay_perPath;
							}
						}
                        if (ii == _events.Count - 1)
						{
                            if (_attack.fDelay > _accumDelay)
							    _accumDelay = _attack.fDelay;
						}
                        // Every attack starts unflagged; after grouping, at most one attack per
                        // wave is flagged.
                        _attack.isLastAttackInThisWave = false;
                        if (_path != _tmpPath)
                        {
                            if (!_dicPath.ContainsKey(_tmpPath)) _dicPath[_tmpPath] = new List<_StageAttack>();
                            _dicPath[_tmpPath].Add(_attack);
                            // _lastPath records the path of the most recently read attack. After
                            // the loop it names the path that holds the wave's last attack in
                            // document order.
                            _lastPath = _tmpPath;
                        }
                        else
                        {
                            _dicPath[_path].Add(_attack);
                            _lastPath = _path;
                        }

					}
				}

                // Each grouped path becomes one _StagePathAttack. In the one matching _lastPath,
                // the final entry is the wave's last-read attack, and that entry gets flagged.
                foreach (int _pathKey in _dicPath.Keys)
                {
                    _StagePathAttack _pathAttack;
                    _pathAttack = new _StagePathAttack();
                    _pathAttack.id = _pathKey;
                    _pathAttack.listttacks = _dicPath[_pathKey];
                    if (_lastPath == _pathKey)
					{
						int _last = _pathAttack.listttacks.Count - 1;

						if(_last >= 0)
						{
							// The element is copied to a local, changed and stored back, so the
							// flag reaches the list even if _StageAttack is a value type.
							_StageAttack _attack = _pathAttack.listttacks[_last];
							_attack.isLastAttackInThisWave = true;
							_pathAttack.listttacks[_last] = _attack;
						}
					}
                    _wave.listPathAttacks.Add(_pathAttack);
                }

				_level_store.listWaves.Add(_wave);
				_level_store.listMonster.Add(_mon);

                Debug.Log("stage load 8");
			}
		}

		// m_stage is replaced only here, after the whole document has parsed, so an exception
		// thrown earlier leaves the previous stage in place.
		m_stage = _level_store;

        if (isBattle)
        {
            // Monster pools use "avatar" with "/Monster/". init_pool ignores keys that are already
            // registered, so a repeated load only adds monsters that are new.
            foreach (string _monKey in _dicMonPool.Keys)
            {
                PrefabPool.instance().init_pool(_monKey, 3, 3, "avatar", "/Monster/");

                // Using "mon11" in a level also registers a pool for "mon12".
                if (_monKey == "mon11")
                {
                    PrefabPool.instance().init_pool("mon12", 3, 3, "avatar", "/Monster/");
                }
            }


            // Each grade block runs when nMaxTowerGrade is at least its number, so a cap of 3
            // registers grades 1 to 3 and a cap of 0 registers none. Names that PrefabPool.Start
            // already registered keep their earlier counts.
            if (m_stage.nMaxTowerGrade >= 1)
            {
                PrefabPool.instance().init_pool("AT_1", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_arrow_1", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("BT_1", 1, 3, "tower");
                PrefabPool.instance().init_pool("war1", 3, 3, "avatar", "/Warrior/");
                PrefabPool.instance().init_pool("CT_1", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_bomb_1", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("MT_1", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_magic_1", 3, 3, "prefab", "/Bullet/");
            }

            if (m_stage.nMaxTowerGrade >= 2)
            {
                PrefabPool.instance().init_pool("AT_2", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_arrow_2", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("BT_2", 1, 3, "tower");
                PrefabPool.instance().init_pool("war2", 3, 3, "avatar", "/Warrior/");
                PrefabPool.instance().init_pool("CT_2", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_bomb_2", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("MT_2", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_magic_2", 3, 3, "prefab", "/Bullet/");
            }

            if (m_stage.nMaxTowerGrade >= 3)
            {
                PrefabPool.instance().init_pool("AT_3", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_arrow_3", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("BT_3", 1, 3, "tower");
                PrefabPool.instance().init_pool("war3", 3, 3, "avatar", "/Warrior/");
                PrefabPool.instance().init_pool("CT_3", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_bomb_3", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("MT_3", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_magic_3", 3, 3, "prefab", "/Bullet/");
            }

            if (m_stage.nMaxTowerGrade >= 4)
            {
                PrefabPool.instance().init_pool("AT_4", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_arrow_4", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("BT_4", 1, 3, "tower");
                PrefabPool.instance().init_pool("war4", 3, 3, "avatar", "/Warrior/");
                PrefabPool.instance().init_pool("CT_4", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_bomb_4", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("MT_4", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_magic_4", 3, 3, "prefab", "/Bullet/");
            }

            if (m_stage.nMaxTowerGrade >= 5)
            {
                PrefabPool.instance().init_pool("AT_5", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_arrow_5", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("BT_5", 1, 3, "tower");
                PrefabPool.instance().init_pool("war5", 3, 3, "avatar", "/Warrior/");
                PrefabPool.instance().init_pool("CT_5", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_bomb_3", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("blt_cannon_mine", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("MT_5", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_magic_5", 3, 3, "prefab", "/Bullet/");
            }

            if (m_stage.nMaxTowerGrade >= 6)
            {
                PrefabPool.instance().init_pool("AT_6", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_arrow_6", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("BT_6", 1, 3, "tower");
                PrefabPool.instance().init_pool("war6", 3, 3, "avatar", "/Warrior/");
                PrefabPool.instance().init_pool("CT_6", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_bomb_5", 3, 3, "prefab", "/Bullet/");
                PrefabPool.instance().init_pool("MT_6", 1, 3, "tower");
                PrefabPool.instance().init_pool("blt_magic_6", 3, 3, "prefab", "/Bullet/");
            }
        }
        Debug.Log("stage load 9");
	}

	/// <summary>
	/// Reads the direct &lt;item&gt; children of nodeItem into _subItem.subItem, with the same
	/// attributes and 100 percent default as top-level items. Each call assigns a new list, which
	/// stays empty when there are no children.
	/// </summary>
	private void load_sub_item_xml(ref _SubReward _subItem, XmlNode nodeItem)
	{
		XmlNodeList _nodeItems = nodeItem.SelectNodes("item");
		_subItem.subItem = new List<_SubReward>();
		for (int i = 0; i < _nodeItems.Count; ++i)
		{
		    XmlNode _nodeItem = _nodeItems[i];
		    
		    _SubReward _childItem; 
		    _childItem = new _SubReward();
            _childItem.percent = 100f;
		    XmlAttributeCollection _attrs_item = _nodeItem.Attributes;
		    for (int j = 0; j < _attrs_item.Count; j++)
		    {
		    	XmlAttribute _attrItem = _attrs_item[j];
		    	if (_attrItem.Name == "id")         
		    	{
		    		_childItem.id = int.Parse(_attrItem.InnerText);
		    	}
		    	else if (_attrItem.Name == "type")  
		    	{
		    		_childItem.type = _attrItem.InnerText;
		    	}
		    	else if (_attrItem.Name == "count") 
		    	{
		    		_childItem.count = System.Int32.Parse(_attrItem.InnerText);
		    	}
		    	else if (_attrItem.Name == "max")   
		    	{
		    		_childItem.max = System.Int32.Parse(_attrItem.InnerText);
		    	}
                else if (_attrItem.Name == "percent")
                {
                    _childItem.percent = float.Parse(_attrItem.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
		    }

		    // Recurses depth first, so nesting is limited only by the depth of the XML.
		    load_sub_item_xml(ref _childItem, _nodeItem);

		    _subItem.subItem.Add(_childItem);
		}
	}
}
