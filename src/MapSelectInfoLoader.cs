/*
 * Loads per-level map placement data from an encrypted XML resource into a list, and serves
 * lookups by level id. A lazily created singleton owns the list. Awake fills it, find_stage_by_id
 * searches it, and OnDestroy clears the static reference so that the next instance() call builds a
 * fresh object that reloads the data.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class MapSelectInfoLoader : MonoBehaviour
{
    [HideInInspector]
    public List<_MapSelectInfo> m_mapInfos = new List<_MapSelectInfo>();

    //
    // singletone object
    //
    private static MapSelectInfoLoader s_instance = null;

    public static MapSelectInfoLoader instance()
    {
        if (s_instance == null)       
        {
            s_instance = new GameObject("MapSelectInfoLoader").AddComponent(typeof(MapSelectInfoLoader)) as MapSelectInfoLoader;
        }
        return s_instance;  
    }

    void Awake()
    {
        m_mapInfos.Clear();

        XmlDocument _doc = new XmlDocument();
        // With no resolver, external DTDs or entities named in the text are not fetched while
        // parsing.
        _doc.XmlResolver = null;

        _doc.LoadXml(Helper.getTextFromEncryptedResource("common/Data/levelDisplayInfo", "levelDisplayInfo"));

        // value
        XmlNodeList valueNodeList = _doc.GetElementsByTagName("level");
        for(int i = 0; i < valueNodeList.Count; ++i)
        {
            XmlNode node = valueNodeList[i];
            _MapSelectInfo info = new _MapSelectInfo();
            // cz stays -1000 when the element has no cz attribute. Unrecognised attributes are
            // ignored, and int.Parse throws on a non-numeric value.
            info.cz = -1000;
            
            XmlAttributeCollection coll = node.Attributes;
            for (int j = 0; j < coll.Count; ++j)
            {
                XmlAttribute _attr = coll[j];
                if(_attr.Name == "id")
                {
                    info.id = int.Parse(_attr.InnerText);
                }
                else if(_attr.Name == "area")
                {
                    // Area numbers in the data are 1-based and stored 0-based, so area="3" gives
                    // areaID 2.
                    info.areaID = int.Parse(_attr.InnerText)-1;
                }
                else if(_attr.Name == "x")
                {
                    info.x = int.Parse(_attr.InnerText);
                }
                else if(_attr.Name == "y")
                {
                    info.y = int.Parse(_attr.InnerText);
                }
                else if(_attr.Name == "cx")
                {
                    info.cx = int.Parse(_attr.InnerText);
                }
                else if(_attr.Name == "cy")
                {
                    info.cy = int.Parse(_attr.InnerText);
                }
                else if(_attr.Name == "cz")
                {
                    info.cz = int.Parse(_attr.InnerText);
                }
            }

            m_mapInfos.Add(info);
        }
    }

    void OnDestroy()
    {
        s_instance = null;
    }

    public _MapSelectInfo find_stage_by_id(int _id)
    {
        for (int i = 0; i < m_mapInfos.Count; ++i)
        {
            if (m_mapInfos[i].id == _id)
                return m_mapInfos[i];
        }
        // Returns the first match. A miss yields a new entry with id -1, which callers can test in
        // place of null.
        return new _MapSelectInfo() { id = -1 };
    }
}
