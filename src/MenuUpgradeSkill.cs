/*
 * Shows one upgrade skill slot. init_info stores the skill data, current level and type, then
 * update_ui loads the icon and picks either a locked look or an active one with a level slider. A
 * slot is locked when the skill has no levels, or when it is marked locked and _open is false.
 * on_selected and on_unselected only switch the selection highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MenuUpgradeSkill : MonoBehaviour
{
	// Public member variables.
	public Button m_button;
	public Image m_imageDone;
	public RawImage m_rawIcon;
	public SliderWholeNumber m_sliderLevel;
	public RawImage m_rawSelected;
	public RawImage m_rawMax;
	public RawImage m_rawLock;

	[HideInInspector]
	public _UpgradeSkill m_upgradeSkill;

	public string m_type { get; set; }
	public int m_level { get; set; }

	// Use this for initialization.
	void Start()
	{
	}

	public void init_info(_UpgradeSkill _upgradeSkill, int _curLevel, string _type, bool _open)
	{
		m_upgradeSkill = _upgradeSkill;
		m_level = _curLevel;
		m_type = _type;

		update_ui(_open);
	}

	public void set_locked(bool _icon)
	{
		m_rawIcon.gameObject.SetActive(_icon);
		// A locked slot always dims the icon to 62.5% alpha and hides the slider, the highlight
		// and the max badge.
		m_rawIcon.color = new Color(1, 1, 1, 0.625f);
		m_button.enabled = false;
		m_sliderLevel.gameObject.SetActive(false);
		m_rawSelected.gameObject.SetActive(false);
		m_rawMax.gameObject.SetActive(false);
		m_rawLock.gameObject.SetActive(true);
	}

	public void update_ui(bool _open)
	{
		m_rawIcon.texture = BundleManager.instance().load_resource<Texture>("image", m_upgradeSkill.icon, "/03_Skill/");
		
		if (m_upgradeSkill.levels.Count == 0 || (m_upgradeSkill.isLocked && !_open))
		{
			// On a locked slot the icon stays visible only when the skill has at least one level.
			set_locked(m_upgradeSkill.levels.Count > 0);
			return;
		}

		m_rawIcon.color = Color.white;
		m_button.enabled = true;
		m_sliderLevel.gameObject.SetActive(true);
		m_rawSelected.gameObject.SetActive(false);
		// The max badge shows once the current level reaches the level count, e.g. level 3 of 3.
		m_rawMax.gameObject.SetActive(m_upgradeSkill.levels.Count <= m_level);
		m_rawLock.gameObject.SetActive(false);

		// The slider's range is set to the level count before its value, so the current level
		// lands within that range.
		m_sliderLevel.init_slider(m_upgradeSkill.levels.Count);
		m_sliderLevel.set_value(m_level);
	}

	public void on_selected()
	{
		m_rawSelected.gameObject.SetActive(true);
	}

	public void on_unselected()
	{
		m_rawSelected.gameObject.SetActive(false);
	}
}
