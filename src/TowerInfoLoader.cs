/*
 * Loads tower definitions from an XML text resource into a list and looks them up by id. A lazily
 * created singleton component holds the list. Unity runs Awake while instance() adds the
 * component, and Awake calls load, so the list is filled before instance() returns. Each tower
 * element's attributes fill a _TowerData, and KgUnit then reads unit stats and skills from the
 * same element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

public class TowerInfoLoader : StaticObject
{
	public int NUM_SKILL = 2;
	/// <summary>
	/// Once the singleton is destroyed, this stays true, so instance() returns null instead of
	/// creating a new object.
	/// </summary>
	private static bool s_appIsQuitting = false;
	private static TowerInfoLoader s_instance;

	[HideInInspector]
	public List<_TowerData> m_towers = new List<_TowerData>();

	public static TowerInfoLoader instance()
	{
		if ( s_appIsQuitting ) return null;
		if ( null == s_instance )
		{
			GameObject obj = new GameObject();
			obj.name = "TowerInfoLoader";
			s_instance = obj.AddComponent( typeof(TowerInfoLoader) ) as TowerInfoLoader;
		}
		return s_instance;
	}

	void Awake()
	{
		_Awake();
		load();
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_appIsQuitting = true;
	}

	public void load()
	{
		// Clearing first lets load run again without duplicating entries.
		m_towers.Clear();

		XmlDocument doc = new XmlDocument();
		// A null resolver stops the parser from fetching external DTDs or entities.
		doc.XmlResolver = null;
		doc.LoadXml( Helper.getTextFromEncryptedResource( "common/Data/towerData", "towerData" ) );
		{
			XmlNodeList nodes = doc.GetElementsByTagName( "tower" );
			for ( int i=0; i<nodes.Count; ++i )
			{
				_TowerData td;
				td = new _TowerData();
				// The icon stays empty when the element has no icon attribute.
				td.strIcon = string.Empty;

				XmlNode node = nodes[i];
				XmlAttributeCollection collection = node.Attributes;
				for ( int j=0; j<collection.Count; ++j )
				{
					XmlAttribute attr = collection[j];

				 	if ( attr.Name == "id" )
					{
						td.id = attr.InnerText;
					}
					else if ( attr.Name == "blt_gap" )
					{
						td.fBltGapTime = float.Parse( attr.InnerText, System.Globalization.CultureInfo.InvariantCulture );
					}
					else if ( attr.Name == "buy_price" )
					{
						td.nBuyGold = (ObscuredInt)int.Parse( attr.InnerText );
					}
					else if ( attr.Name == "sell_price" )
					{
						td.nSellGold = (ObscuredInt)int.Parse( attr.InnerText );
					}
					else if ( attr.Name == "grade" )
					{
						td.nGrade = int.Parse( attr.InnerText );
					}
					else if ( attr.Name == "tier" )
					{
						td.nTier = int.Parse( attr.InnerText );
					}
					else if ( attr.Name == "next" )
					{
						// A colon-separated value such as "a:b" yields two next-tower ids, and a
						// value without colons yields one.
						string[] arr = attr.InnerText.Split(':');
						td.strNextTower = new string[arr.Length];

						for ( int k=0; k<arr.Length; ++k )
							td.strNextTower[k] = arr[k];
					}
					else if ( attr.Name == "icon" )
					{
						td.strIcon = attr.InnerText;
					}
				}

				// 유닛 기본정보
				KgUnit.load_unit_info_xml( ref td.info, ref td.stat, node );
				// 스킬정보
				KgUnit.load_skill_xml( ref td.info, node );

				m_towers.Add( td );
			}
		}
	}

	public _TowerData get_data( string strId )
	{
		// A linear search that returns the first match, so an id repeated later in the data is
		// never returned.
		for ( int i=0; i<m_towers.Count; ++i )
		{
			if ( m_towers[i].id.Equals( strId ) )
			{
				return m_towers[i];
			}
		}

		// An unknown id gives a new _TowerData with an empty id, so a miss shows as an empty id
		// rather than null.
		_TowerData td;
		td = new _TowerData();
		td.id = string.Empty;
		return td;
	}
}
