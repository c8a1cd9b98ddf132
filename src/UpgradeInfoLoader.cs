/*
 * Parses an XML text resource of upgrade trees for towers and units into two dictionaries keyed by
 * each entry's type attribute, and answers lookups by 1-based skill and level numbers. Awake runs
 * when instance() first adds the component. It clears both dictionaries and passes the
 * root/upgradeTower and root/upgradeUnit node lists to load_xml. load_xml builds nested data: each
 * entry holds skills, each skill holds levels, and each level holds buffs and required items. The
 * find methods only read these dictionaries, and a miss returns a newly constructed default
 * object.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

public class UpgradeInfoLoader : StaticObject
{
	/// <summary>
	/// Once the singleton is destroyed, this stays true and instance() returns null.
	/// </summary>
	private static bool s_appIsQuitting = false;
	private static UpgradeInfoLoader s_instance;
	
	/// <summary>
	/// Filled from root/upgradeTower and read by find_skill_by_id and both find_level_by_id
	/// overloads.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, _UpgradeInfo> m_upgradeTower = new Dictionary<string, _UpgradeInfo>();
	/// <summary>
	/// Filled from root/upgradeUnit and read by the find_unit_* methods.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, _UpgradeInfo> m_upgradeUnit = new Dictionary<string, _UpgradeInfo>();

	public static UpgradeInfoLoader instance()
	{
		if ( s_appIsQuitting ) return null;
		if ( null == s_instance )
		{
			GameObject obj = new GameObject();
			obj.name = "UpgradeInfoLoader";
			s_instance = obj.AddComponent( typeof(UpgradeInfoLoader) ) as UpgradeInfoLoader;
		}
		return s_instance;
	}

	void Awake()
	{
		_Awake();

		m_upgradeTower.Clear();
		m_upgradeUnit.Clear();

		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml( Helper.getTextFromEncryptedResource( "common/Data/upgradeInfo", "upgradeInfo" ) );
		{
			// Only these elements directly under root are read.
			XmlNodeList upgradeTower = doc.SelectNodes( "root/upgradeTower" );
			XmlNodeList upgradeUnit = doc.SelectNodes( "root/upgradeUnit" );

			load_xml( upgradeTower, m_upgradeTower );
			load_xml( upgradeUnit, m_upgradeUnit );
		}
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_appIsQuitting = true;
	}

	/// <summary>
	/// Each node adds one entry to _dicUpgrade under its type attribute, and an entry whose type
	/// repeats overwrites the earlier one.
	/// </summary>
	void load_xml( XmlNodeList listUpgrade, Dictionary<string, _UpgradeInfo> _dicUpgrade )
	{
		// 업그레이드 정보 등록
		for ( int i=0; i<listUpgrade.Count; ++i )
		{
			XmlNode nodeUpgrade = listUpgrade[i];

			_UpgradeInfo upInfo;
			upInfo = new _UpgradeInfo();

			XmlAttributeCollection collectInfo = nodeUpgrade.Attributes;
			for ( int j=0; j<collectInfo.Count; ++j )
			{
				XmlAttribute attr = collectInfo[j];

				if ( attr.Name == "id" )
				{
					upInfo.id = int.Parse( attr.InnerText );
				}
				else if ( attr.Name == "type" )
				{
					upInfo.type = attr.InnerText;
				}
				else if ( attr.Name == "pic" )
				{
					upInfo.icon = attr.InnerText;
				}
			}

			// A relative name selects only direct skill children in document order, and that order
			// sets the 1-based skill numbers the find methods use.
			XmlNodeList listSkill = nodeUpgrade.SelectNodes( "skill" );

			upInfo.skills = new List<_UpgradeSkill>();
			for ( int j=0; j<listSkill.Count; ++j )
			{
				XmlNode nodeSkill = listSkill[j];

				_UpgradeSkill upSkill;
				upSkill = new _UpgradeSkill();
				upSkill.isLocked = false;

				XmlAttributeCollection collectSkill = nodeSkill.Attributes;
				for ( int l=0; l<collectSkill.Count; ++l )
				{
					XmlAttribute attr = collectSkill[l];

					if ( attr.Name == "id" )
					{
						upSkill.id = int.Parse( attr.InnerText );
					}
					else if ( attr.Name == "pic" )
					{
						upSkill.icon = attr.InnerText;
					}
					else if ( attr.Name == "lock" )
					{
						// Only the exact text "true" locks the skill, so "True" or "1" leaves it
						// unlocked.
						upSkill.isLocked = attr.InnerText == "true";
					}
				}

				// Levels keep document order, and lookups index them by position, not by their
				// level attribute.
				XmlNodeList listLevel = nodeSkill.SelectNodes( "upgrade" );

				upSkill.levels = new List<_UpgradeLevel>();
				for ( int l=0; l<listLevel.Count; ++l )
				{
					XmlNode nodeLevel = listLevel[l];

					_UpgradeLevel upLevel;
					upLevel = new _UpgradeLevel();
					// The value and prev fields keep these defaults when the acc or prev attribute
					// is absent.
					upLevel.value = string.Empty;
					upLevel.prev = 0.0f;

					XmlAttributeCollection collectLevel = nodeLevel.Attributes;
					for ( int m=0; m<collectLevel.Count; m++ )
					{
						XmlAttribute attr = collectLevel[m];

						if ( attr.Name == "level" )
						{
							upLevel.level = int.Parse( attr.InnerText );
						}
						else if ( attr.Name == "money" )
						{
							upLevel.money = (ObscuredInt)int.Parse( attr.InnerText );
						}
						else if ( attr.Name == "cash" )
						{
							upLevel.cash = (ObscuredInt)int.Parse( attr.InnerText );
						}
						else if ( attr.Name == "stone" )
						{
							upLevel.gateStone = (ObscuredInt)int.Parse( attr.InnerText );
						}
						else if ( attr.Name == "acc" )
						{
							upLevel.value = attr.InnerText;
						}
						else if ( attr.Name == "prev" )
						{
							upLevel.prev = float.Parse( attr.InnerText, System.Globalization.CultureInfo.InvariantCulture );
						}
					}

					XmlNodeList listBuff = nodeLevel.SelectNodes( "buff" );

					upLevel.buffs = new List<_UpgradeBuff>();
					for ( int m=0; m<listBuff.Count; ++m )
					{
						XmlNode nodeBuff = listBuff[m];

						_UpgradeBuff upBuff;
						upBuff = new _UpgradeBuff();
						upBuff.dicStat = new Dictionary<string, string[]>();
						// A skill of -1 marks a buff without a skill attribute.
						upBuff.skill = -1;

						XmlAttributeCollection collectBuff = nodeBuff.Attributes;
						for ( int n=0; n<collectBuff.Count; ++n )
						{
							XmlAttribute attr = collectBuff[n];

							if ( attr.Name == "target" )
							{
								// Colon-separated, so "a:b" gives a two-element array.
								upBuff.target = attr.InnerText.Split(':');
							}
							else if ( attr.Name == "id" )
							{
								upBuff.id = attr.InnerText.Split(':');
							}
							else if ( attr.Name == "skill" )
							{
								upBuff.skill = int.Parse( attr.InnerText );
							}
							else
							{
								// Any other attribute becomes a stat keyed by its name, so
								// attack="10:20" gives dicStat["attack"] = {"10","20"}.
								upBuff.dicStat[attr.Name] = attr.InnerText.Split(':');
							}
						}

						upLevel.buffs.Add( upBuff );
					}

					XmlNodeList listItem = nodeLevel.SelectNodes( "item" );

					upLevel.needItems = new List<_UpgradeNeedItem>();
					for ( int m=0; m<listItem.Count; ++m )
					{
						XmlNode nodeItem = listItem[m];

						_UpgradeNeedItem upItem;
						upItem = new _UpgradeNeedItem();
						
						XmlAttributeCollection collectItem = nodeItem.Attributes;
						for ( int n=0; n<collectItem.Count; ++n )
						{
							XmlAttribute attr = collectItem[n];
							
							if ( attr.Name == "id" )
							{
								upItem.id = int.Parse( attr.InnerText );
							}
							else if ( attr.Name == "type" )
							{
								upItem.type = attr.InnerText;
							}
							else if ( attr.Name == "count" )
							{
								upItem.amount = (ObscuredInt)int.Parse( attr.InnerText );
							}
						}

						upLevel.needItems.Add( upItem );
					}

					upSkill.levels.Add( upLevel );
				}

				upInfo.skills.Add( upSkill );
			}

			_dicUpgrade[upInfo.type] = upInfo;
		}
	}

	/// <summary>
	/// Searches only tower entries, and _skill is 1-based. With three skills, _skill 3 returns
	/// skills[2], while 4 fails the Count check and yields a new _UpgradeSkill.
	/// </summary>
	public _UpgradeSkill find_skill_by_id( int _skill, string _type )
	{
		if ( m_upgradeTower.ContainsKey( _type ) )
		{
			_UpgradeInfo upInfo = m_upgradeTower[_type];

			if ( upInfo.skills.Count >= _skill )
			{
				return upInfo.skills[_skill-1];
			}
		}

		_UpgradeSkill ret;
		ret = new _UpgradeSkill();
		return ret;
	}

	/// <summary>
	/// Both numbers are 1-based within a tower entry, so _skill 2 with _level 1 returns
	/// skills[1].levels[0]. A miss at any step returns a new _UpgradeLevel.
	/// </summary>
	public _UpgradeLevel find_level_by_id( int _level, int _skill, string _type )
	{
		if ( m_upgradeTower.ContainsKey( _type ) )
		{
			_UpgradeInfo upInfo = m_upgradeTower[_type];

			if ( upInfo.skills.Count >= _skill )
			{
				_UpgradeSkill upSkill = upInfo.skills[_skill-1];

				if ( upSkill.levels.Count >= _level )
				{
					return upSkill.levels[_level-1];
				}
			}
		}

		_UpgradeLevel ret;
		ret = new _UpgradeLevel();
		return ret;
	}

	/// <summary>
	/// Reads the levels of the first skill of a tower entry.
	/// </summary>
	public _UpgradeLevel find_level_by_id( int _level, string _type )
	{
		if ( m_upgradeTower.ContainsKey( _type ) )
		{
			_UpgradeInfo upInfo = m_upgradeTower[_type];

			if ( upInfo.skills[0].levels.Count >= _level )
			{
				return upInfo.skills[0].levels[_level-1];
			}
		}
		
		_UpgradeLevel ret;
		ret = new _UpgradeLevel();
		return ret;
	}

	/// <summary>
	/// The unit counterpart of find_skill_by_id, searching m_upgradeUnit with the same 1-based
	/// rule.
	/// </summary>
	public _UpgradeSkill find_unit_skill_by_id( int _skill, string _type )
	{
		if ( m_upgradeUnit.ContainsKey( _type ) )
		{
			_UpgradeInfo upInfo = m_upgradeUnit[_type];
			
			if ( upInfo.skills.Count >= _skill )
			{
				return upInfo.skills[_skill-1];
			}
		}
		
		_UpgradeSkill ret;
		ret = new _UpgradeSkill();
		return ret;
	}
	
	/// <summary>
	/// The unit counterpart of the three-argument find_level_by_id, searching m_upgradeUnit.
	/// </summary>
	public _UpgradeLevel find_unit_level_by_id( int _level, int _skill, string _type )
	{
		if ( m_upgradeUnit.ContainsKey( _type ) )
		{
			_UpgradeInfo upInfo = m_upgradeUnit[_type];
			
			if ( upInfo.skills.Count >= _skill )
			{
				_UpgradeSkill upSkill = upInfo.skills[_skill-1];
				
				if ( upSkill.levels.Count >= _level )
				{
					return upSkill.levels[_level-1];
				}
			}
		}
		
		_UpgradeLevel ret;
		ret = new _UpgradeLevel();
		return ret;
	}
	
	/// <summary>
	/// Reads the levels of the first skill of a unit entry.
	/// </summary>
	public _UpgradeLevel find_unit_level_by_id( int _level, string _type )
	{
		if ( m_upgradeUnit.ContainsKey( _type ) )
		{
			_UpgradeInfo upInfo = m_upgradeUnit[_type];
			
			if ( upInfo.skills[0].levels.Count >= _level )
			{
				return upInfo.skills[0].levels[_level-1];
			}
		}
		
		_UpgradeLevel ret;
		ret = new _UpgradeLevel();
		return ret;
	}
}
