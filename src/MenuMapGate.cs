/*
 * Sets up one lobby map gate from the stored star count of its map and of the map before it. A map
 * is unlocked when it is the first one or when its predecessor has at least one star, and only an
 * unlocked gate has a clickable body button. Textures, mode icon, fires, trophy and gate stones
 * are then picked by star tier. Clicking opens the shared map-select popup for this map and
 * registers that popup with the popup manager.
 */
using UnityEngine;

using UnityEngine.UI;

public class MenuMapGate : MonoBehaviour
{
    public Text m_textMapID;
    public Button m_btnBody;

    public GameObject m_portal;
    public RawImage m_rawBottom;
    public RawImage m_rawTop;
    public GameObject m_fireLeft; 
    public GameObject m_fireRight;
    public RawImage m_rawMode;

    public GameObject[] m_gateStones;

    public GameObject m_trophy;

    public Animation m_aniGatestone;

    public RawImage m_select;

    /// <summary>
    /// Set by init_map_gate and read later when the button is clicked.
    /// </summary>
    int m_mapID;

    bool m_isLocked = true;

    // Use this for initialization
    void Start() 
    {

    }

    public void init_map_gate(int _mapID)
    {
        m_mapID = _mapID;

        // MapID
        m_textMapID.text = m_mapID.ToString();

        // Star count for this map; the branches below treat 0, 1–2, 3, 4 and 5 or more as separate
        // tiers.
        int nClearStar = Globals.instance().get_clear_state_star(m_mapID);


        // Lock
        m_portal.SetActive(false);
        m_isLocked = true;
        // Map IDs of 1 or less are always open; otherwise the previous map needs a star, so map 7
        // opens once map 6 has 1 star.
        if (_mapID <= 1 || Globals.instance().get_clear_state_star(m_mapID - 1) > 0)
        {
            m_isLocked = false;
            // The portal shows only on an unlocked gate that has not yet reached 5 stars.
            m_portal.SetActive(nClearStar < 5);
        }

        m_btnBody.interactable = !(m_isLocked);




        // Icon
        m_rawMode.gameObject.SetActive(true);

        // Optional visuals are reset first so each call starts from the same state and only the
        // matching branch turns some back on.
        m_fireLeft.SetActive(false);
        m_fireRight.SetActive(false);
        m_trophy.SetActive(false);

        m_select.gameObject.SetActive(false);

        if (nClearStar == 0)
        {
            m_rawBottom.texture = BundleManager.instance().load_resource<Texture>("image", "UI_MapGate_Bottom_4", "/04_UI/");
            m_rawTop.texture = BundleManager.instance().load_resource<Texture>("image", "UI_MapGate_Top_4", "/04_UI/");

            // At zero stars, a locked gate shows the lock icon, while an unlocked one hides the
            // mode icon and shows the selection marker instead.
            if (m_isLocked)
            {
                m_rawMode.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Lock_Alpha", "/03_Icon/");
            }
            else
            {
                m_rawMode.gameObject.SetActive(false);

                m_select.gameObject.SetActive(true);
            }
        }
        else if (nClearStar < 3)
        {
            m_rawBottom.texture = BundleManager.instance().load_resource<Texture>("image", "UI_MapGate_Bottom_3", "/04_UI/");
            m_rawTop.texture = BundleManager.instance().load_resource<Texture>("image", "UI_MapGate_Top_3", "/04_UI/");
            m_rawMode.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_ModeScroll", "/03_Icon/");
        }
        else if (nClearStar < 4)
        {
            m_rawBottom.texture = BundleManager.instance().load_resource<Texture>("image", "UI_MapGate_Bottom_2", "/04_UI/");
            m_rawTop.texture = BundleManager.instance().load_resource<Texture>("image", "UI_MapGate_Top_2", "/04_UI/");
            m_rawMode.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_ModeSword", "/03_Icon/");
        }
        else if (nClearStar < 5)
        {
            m_rawBottom.texture = BundleManager.instance().load_resource<Texture>("image", "UI_MapGate_Bottom_1", "/04_UI/");
            m_rawTop.texture = BundleManager.instance().load_resource<Texture>("image", "UI_MapGate_Top_1", "/04_UI/");
            m_rawMode.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_ModeSkull", "/03_Icon/");

            m_fireLeft.SetActive(true);
            m_fireRight.SetActive(true);
        }
        else
        {
            // At five or more stars, the trophy takes the place of the mode icon.
            m_rawBottom.texture = BundleManager.instance().load_resource<Texture>("image", "UI_MapGate_Bottom_1", "/04_UI/");
            m_rawTop.texture = BundleManager.instance().load_resource<Texture>("image", "UI_MapGate_Top_1", "/04_UI/");

            m_rawMode.gameObject.SetActive(false);
            m_trophy.SetActive(true);

            m_fireLeft.SetActive(true);
            m_fireRight.SetActive(true);
        }


        // Gatestone
        m_aniGatestone.gameObject.SetActive(nClearStar > 0 && nClearStar < 5);
        m_aniGatestone.Play();

        // The first nClearStar stones are shown; for example, 3 stars shows stones 0–2 and hides
        // the rest.
        for (int i = 0; i < m_gateStones.Length; i++)
        {
            m_gateStones[i].SetActive(i < nClearStar);
        }
    }

    public void on_btn_show_map_select()
    {
        // The popup receives the map ID before it is added to the popup manager.
        SceneLobby.instance().m_popupMapSelect.on_btn_show(m_mapID);
        PopupManager.instance().on_add_popup(SceneLobby.instance().m_popupMapSelect.gameObject);
    }
}
