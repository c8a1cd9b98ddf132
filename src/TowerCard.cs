/*
 * Displays one tower card in a list. init looks up the item by id and replaces the icon with a
 * fresh tower prefab whose Spine animations are stopped. It fills the optional level label and
 * hides the select and cover overlays. Ids that resolve to an item with id 0 or less leave the
 * card as it was.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class TowerCard : MonoBehaviour {
    public Transform m_icon;
    public Text m_level;
	public GameObject m_select;
    public GameObject m_cover;
	/// <summary>
	/// Position in the list, set by the owner and reported back on click.
	/// </summary>
	[HideInInspector]
	public int m_index;

    void Start() {
	}

    public void init(int _id, string _type = "Tower") {
		_ItemInfo iteminfo = ItemInfoLoader.instance().find_item_by_id(_id, _type);
		if (0 >= iteminfo.id)
		{
			return;
		}

		// Old icons are removed first, so repeated init calls do not stack prefabs; Destroy runs
		// at frame end, so the loop bound stays valid.
		for (int i = 0; i < m_icon.childCount; i++)
		{
			Destroy(m_icon.GetChild(i).gameObject);
		}

        GameObject obj = BundleManager.instance().instantiate_resource<GameObject>("tower", "S" + iteminfo.dicStat["tower"]);
        obj.transform.SetParent(m_icon, false);
        obj.transform.localPosition = new Vector3(0, 0);
        obj.SetActive(true);

        for (int i = 0; i < obj.transform.childCount; i++)
        {
            SkeletonGraphic spine = obj.transform.GetChild(i).GetComponent<SkeletonGraphic>();
            if (spine)
            {
                // Clearing track 0 on each child skeleton leaves the icon unanimated.
                spine.AnimationState.ClearTrack(0);
            }
        }

        // The level label is optional; cards without one skip the tower data lookup.
        if (m_level != null)
        {
			_TowerData _towerdata = TowerInfoLoader.instance().get_data(iteminfo.dicStat["tower"]);
			m_level.text = "Lv." + _towerdata.nTier;
        }

        m_select.SetActive(false);
        m_cover.SetActive(false);
    }
}
