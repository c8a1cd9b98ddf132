/*
 * Fills one map entry with a localized name built from the map ID and its title key, and shows a
 * trophy at exactly 5 stars. It also sets a mode icon by star count and shows one gate stone per
 * star. Clicking the entry asks the lobby to show the map only once the stored last map ID has
 * reached this one.
 */
using UnityEngine;

using TMPro;
using UnityEngine.UI;

public class MenuMapInfo : MonoBehaviour
{
    public TextMeshProUGUI m_name;
    public GameObject m_trophy;

    public RawImage m_modeIcon;
    public GameObject[] m_gateStones;

    int m_mapID;
    MenuMission m_menuMission;

    // Use this for initialization
    void Start() 
    {
        
    }

    public void init_map_info(int _mapID, MenuMission _menuMission)
    {
        m_mapID = _mapID;
        m_menuMission = _menuMission;


        // Name
        string szTitle = LocalTextLoader.instance().get_string("ui_map_info_title");
        m_name.text = string.Format(szTitle, _mapID, LocalTextLoader.instance().get_string("map_title_" + _mapID));


        // Trophy
        int nClearStar = Globals.instance().get_clear_state_star(_mapID);
        m_trophy.SetActive(nClearStar == 5);


        // Mode
        // normal  0 ~ 3
        // hard    4
        // hell    5
        if (nClearStar <= 3)
        {
            m_modeIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_ModeScroll", "/03_Icon/");
        }
        else if (nClearStar == 4)
        {
            m_modeIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_ModeSword", "/03_Icon/");
        }
        else if (nClearStar == 5)
        {
            // A star count above 5 matches no branch and leaves the icon unchanged.
            m_modeIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_ModeSkull", "/03_Icon/");
        }


        // GateStone
        for (int i = 0; i < m_gateStones.Length; i++)
        {
            m_gateStones[i].SetActive(i < nClearStar);
        }
    }

    public void on_btn_go_map()
    {
        // For example, with a last map ID of 12, entries up to 12 respond and entries from 13
        // onward do nothing.
        if (Globals.instance().get_last_map_id() >= m_mapID)
        {
            SceneLobby.instance().on_show_map_selected(m_mapID);
        }
    }
}
