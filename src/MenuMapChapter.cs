/*
 * Fills a chapter panel with a localized title formatted with the group ID and a per-chapter
 * description. It then gives each child MenuMapInfo a consecutive map ID.
 */
using UnityEngine;

using TMPro;
using UnityEngine.UI;

public class MenuMapChapter : MonoBehaviour
{
    public TextMeshProUGUI m_title;
    public Text m_desc;

    public MenuMapInfo[] m_maps;

    int m_id;

    // Use this for initialization
    void Start() 
    {
        
    }

    public void init_map_group(int _groupID, MenuMission _menuMission)
    {
        m_id = _groupID;

        // Title
        string szTitle = LocalTextLoader.instance().get_string("ui_mission_title");
        m_title.text = string.Format(szTitle, m_id);

        // Desc
        m_desc.text = LocalTextLoader.instance().get_string("map_chapter_" + m_id);

        // Map
        int nStartMapID = (_groupID - 1) * _menuMission.MAX_MAP_COUNT_IN_CHAPTER + 1;
        // Chapters count from 1: with a chapter size of 10, group 2 starts at map 11, and its
        // slots get 11, 12 and so on.
        for (int i = 0; i < m_maps.Length; i++)
        {
            m_maps[i].init_map_info(nStartMapID + i, _menuMission);
        }
    }
}
