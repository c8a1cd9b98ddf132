/*
 * Draws one upgrade row: an icon, a base skill slot and a set of further skill slots. Each slot is
 * filled from this row's _UpgradeInfo and from the player's stored levels in DataManager.
 * init_info keeps the info and draws the row at once. update_ui can be called again later to
 * redraw from the same info after levels change.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuUpgradeUnit : MonoBehaviour
{
    public RawImage m_rawIcon;
    public MenuUpgradeSkill m_upgradeBase;
    /// <summary>
    /// Slot i shows skills[i + 1], because skills[0] goes to m_upgradeBase. Slots past the end of
    /// the skill list get set_locked(false) instead.
    /// </summary>
    public MenuUpgradeSkill[] m_upgradeSkills;

    _UpgradeInfo m_upgradeInfo;

    private void Start()
    {
    }

    public void init_info(_UpgradeInfo _upgradeInfo)
    {
        m_upgradeInfo = _upgradeInfo;

        update_ui();
    }

    public void update_ui()
    {
        m_rawIcon.texture = BundleManager.instance().load_resource<Texture>("image", m_upgradeInfo.icon, "/03_Icon/");
        m_rawIcon.SetNativeSize();

        m_upgradeBase.init_info(m_upgradeInfo.skills[0], 0, m_upgradeInfo.type, false);
        m_upgradeBase.m_imageDone.gameObject.SetActive(true);

        // Reads the stored level of the base skill. When no record is stored, the skill is shown
        // at level 0.
        UpgradeUserData _skill = DataManager.instance().get_upgrade_user_data(m_upgradeInfo.skills[0].id, m_upgradeInfo.type);
        if (_skill == null)
        {
            m_upgradeBase.init_info(m_upgradeInfo.skills[0], 0, m_upgradeInfo.type, false);
        }
        else
        {
            m_upgradeBase.init_info(m_upgradeInfo.skills[0], _skill.lv, m_upgradeInfo.type, false);
        }

        // The flag is true only when there are more than five skills and skills 0 to 4 all have a
        // stored lv of at least their levels.Count. Example: with 7 skills, if skill 3 has 5
        // levels and a stored lv of 4, the loop stops and the flag is false.
        bool _expensionOpen = true;
        if (m_upgradeInfo.skills.Count > 5)
        {
            for (int i = 0; i < 5; ++i)
            {
                UpgradeUserData _skill2 = DataManager.instance().get_upgrade_user_data(m_upgradeInfo.skills[i].id, m_upgradeInfo.type);
                if (_skill2 == null)
                {
                    _expensionOpen = false;
                    break;
                }
                else
                {
                    if (_skill2.lv < m_upgradeInfo.skills[i].levels.Count)
                    {
                        _expensionOpen = false;
                        break;
                    }
                }
            }
        }
        else
        {
            _expensionOpen = false;
        }

        for (int i = 0; i < m_upgradeSkills.Length; ++i)
        {
            // Example: with 4 skills and 6 slots, slots 0 to 2 get skills 1 to 3, and slots 3 to 5
            // take the else branch.
            if (m_upgradeInfo.skills.Count > (i + 1))
            {
                UpgradeUserData _skill2 = DataManager.instance().get_upgrade_user_data(m_upgradeInfo.skills[i + 1].id, m_upgradeInfo.type);
                if (_skill2 == null)
                {
                    m_upgradeSkills[i].init_info(m_upgradeInfo.skills[i + 1], 0, m_upgradeInfo.type, _expensionOpen);
                }
                else
                {
                    m_upgradeSkills[i].init_info(m_upgradeInfo.skills[i + 1], _skill2.lv, m_upgradeInfo.type, _expensionOpen);
                }
            }
            else
            {
                m_upgradeSkills[i].set_locked(false);
            }

            m_upgradeSkills[i].m_imageDone.gameObject.SetActive(false);
        }
    }
}
