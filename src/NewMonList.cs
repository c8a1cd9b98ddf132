/*
 * Keeps an ordered list of monster keys and mirrors it into a DynamicScrollView. Each add or
 * remove rebuilds the view and rebinds every item's icon and click handler, and a click opens the
 * monster info popup for that item's key.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class NewMonList : MonoBehaviour
{
    public DynamicScrollView m_newMonList;

    [HideInInspector] public string m_key;
    /// <summary>
    /// Duplicates are allowed; remove_new_monster drops only the first matching key.
    /// </summary>
    [HideInInspector] public List<string> m_curMonList = new List<string>();
	
    public void add_new_monster(string _key)
    {
        m_curMonList.Add(_key);
		update_ui();
    }
    public void remove_new_monster(string _key)
    {
        m_curMonList.Remove(_key);
        update_ui();
    }

    public void show_monster_info( string _key )
    {
        Transform tfPopup = KgGameLogic.instance().m_scenePlay.show_popup("popupMonInfo");
        // If no popup is returned, the click does nothing.
        if (tfPopup != null)
        {
             PopupOneMonInfo info = tfPopup.GetComponent<PopupOneMonInfo>();
             info.set_key(_key);
        }
    }

    private void update_ui()
    {
		m_newMonList.m_noOfItems = m_curMonList.Count;
		m_newMonList.initialize_list();

		Transform ScrollView = m_newMonList.m_scrollContent.transform; //this is your ScrollView

		// Child i is paired with m_curMonList[i], so the content must not hold more children than
		// keys.
		for (int i = 0; i < ScrollView.childCount; i++)
		{
			ScrollViewItem item = ScrollView.GetChild(i).GetComponent<ScrollViewItem>();
			if (null == item)
				continue;

			item.m_index = i;

            string curKey = m_curMonList[i];
            FighterInfo fighter = FighterInfoLoader.instance().get_data(curKey);
            // Items whose loaded data id differs from the key keep their previous icon and
            // handler.
            if (fighter.id != curKey)
                continue;

            Image imgThumb = item.transform.Find("imgIcon").GetComponent<Image>();
            if (null != imgThumb)
            {
                imgThumb.sprite = BundleManager.instance().load_resource<Sprite>("image", "Icon_" + curKey, "/Picture/");
            }

            Button btnThumb = item.transform.Find("imgBG").GetComponent<Button>();
            if( null != btnThumb )
            {
                // Clearing first stops listeners stacking up across rebuilds; curKey is declared
                // inside the loop, so each closure keeps its own key.
                btnThumb.onClick.RemoveAllListeners();
                btnThumb.onClick.AddListener(() => 
                {
                    show_monster_info( curKey );
                });
            }
		}
    }
}
