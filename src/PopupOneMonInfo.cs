/*
 * Info popup for the unit whose key looks like "mon12": set_key takes the number after the first
 * three characters, then update_hon loads the Spine skeleton, stars and localized texts and
 * update_hon_info fills the stat labels. Showing the popup pauses the game and clears the play
 * scene's selection. Hiding it resumes play unless the game is over, and removes the key from the
 * new-monster list. Tapping the unit plays a random motion from those collected when the skeleton
 * loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupOneMonInfo : PopupBase
{
    // for mon and hon info
    public Spine.Unity.SkeletonGraphic m_spineMon;
    public Text m_nameMon;
    public Text m_descriptionMon;
    public GameObject[] m_monStars;
    public Text m_hpMon;
    public Text m_attackMon;
    public GameObject m_bowMon;
    public Text m_attackBowMon;
    public Text m_defenceMon;
    public Text m_magicDefenceMon;
    public Text m_mobilityMon;

    private string m_key = null;
    private int m_honIndex = 0;
    private List<string> m_listHonMotion = new List<string>();

    // Use this for initialization
    IEnumerator Start()
    {
        yield return null;
    }

    void Awake()
    {
    }

    public void OnEnable()
    {
        on_pause();
    }

    public void OnDisable()
    {
        if(!KgGameLogic.s_isGameOver)
        {
            on_play();
        }
        KgGameLogic.instance().m_newMonList.remove_new_monster(m_key);
    }

    public void set_key(string _key)
    {
        m_key = _key;
        // "mon12".Substring(3) gives "12"; the key needs a three-character prefix followed by an
        // integer, or int.Parse throws.
        m_honIndex = int.Parse(m_key.Substring(3));

        update_hon();
        update_hon_info();
    }

    public void on_pause()
    {
        TutorialProc.instance().hide();
        KgGameLogic.instance().m_scenePlay.clear_selected();
        KgGameLogic.instance().pause();
    }

	public void on_play()
	{
        KgGameLogic.instance().resume();
	}

    public void on_btn_mon_clicked()
    {
        // The integer Random.Range excludes its upper bound, so any collected motion can be
        // picked; idle is queued to loop after it.
        int rand = UnityEngine.Random.Range(0, m_listHonMotion.Count);
        m_spineMon.AnimationState.SetAnimation(0, m_listHonMotion[rand], false);
        m_spineMon.AnimationState.AddAnimation(0, "idle", true, 0f);
    }

    void update_hon()
    {
        // D2 pads the index: 5 gives "M05", 12 gives "M12".
        string strName = string.Format("M{0:D2}", m_honIndex);
        m_spineMon.skeletonDataAsset = BundleManager.instance().load_resource<Spine.Unity.SkeletonDataAsset>("sp_avatar", strName, "/Monster/");
        m_spineMon.Initialize(true);

        // Cleared before refilling, so loading another key does not mix in motions from the
        // previous skeleton.
        m_listHonMotion.Clear();

        Spine.ExposedList<Spine.Animation> animations = m_spineMon.SkeletonData.Animations;

        for (int i = 0; i < animations.Count; ++i)
        {
            Spine.Animation anim = animations.Items[i];

            // idle, death and revive are left out, so a tap plays one of the other motions.
            if (anim.Name != "idle" && anim.Name != "death" && anim.Name != "revive")
            {
                m_listHonMotion.Add(anim.Name);
            }
        }

        m_spineMon.AnimationState.SetAnimation(0, "idle", true);

        _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(m_honIndex, "Hon");

        for (int i = 0; i < m_monStars.Length; ++i)
        {
            m_monStars[i].SetActive((i < info.grade));
        }
        
        m_nameMon.text = LocalTextLoader.instance().get_string(m_key + ".name");
        m_descriptionMon.text = LocalTextLoader.instance().get_string(m_key + ".desc");
    }

    void update_hon_info()
    {
        int temp = m_honIndex;
        // The fighter data key is rebuilt from the parsed index.
        string sKey = "mon" + temp;
        _Fighter fighter = FighterInfoLoader.instance().get_data(sKey);
        _UnitStat stat = fighter.stat;

        int value = 0;
        value = (int)stat.fHp[0];
        m_hpMon.text = value.ToString();

        // Index 0 of each stat array is used throughout; the magic range is shown when fMapMax
        // exists, otherwise the physical range.
        if (stat.fMapMax != null) // Mage
        {
            int fMinValue = (int)stat.fMap[0];
            int fMaxValue = (int)stat.fMapMax[0];
            m_attackMon.text = fMinValue.ToString() + "~" + fMaxValue.ToString();
        }
        else
        {
            int fMinValue = (int)stat.fAp[0];
            int fMaxValue = (int)stat.fApMax[0];
            m_attackMon.text = fMinValue.ToString() + "~" + fMaxValue.ToString();
        }

        if (fighter.info.arrSkills.Length > 1)
        {
            // The bow line shows only when the second skill uses the Arrow weapon and defines a
            // func for its bullet.
            if (fighter.info.arrSkills[1].weapon == "Arrow" && fighter.info.arrSkills[1].funcs.ContainsKey(fighter.info.arrSkills[1].bullet))
            {
                _FuncParam arrow = fighter.info.arrSkills[1].funcs[fighter.info.arrSkills[1].bullet];

                int nGrowth = 0;
                if (fighter.info.arrSkills[1].growth.ContainsKey("ap"))
                {
                    // The last growth value is added to both ends: aap 10, ap_max 15 and growth 3
                    // give "13~18".
                    int nGrowthIndex = fighter.info.arrSkills[1].growth["ap"].Length - 1;
                    nGrowth = (int)fighter.info.arrSkills[1].growth["ap"][nGrowthIndex];
                }

                int nMin = 0;
                if (arrow.param.ContainsKey("aap"))
                {
                    nMin = int.Parse(arrow.param["aap"][0]) + nGrowth;
                }
                else
                {
                    nMin = int.Parse(arrow.param["ap"][0]) + nGrowth;
                }

                int nMax = int.Parse(arrow.param["ap_max"][0]) + nGrowth;

                m_attackBowMon.text = nMin.ToString() + "~" + nMax.ToString();

                m_bowMon.SetActive(true);
            }
            else
            {
                m_bowMon.SetActive(false);
            }
        }
        else
        {
            m_bowMon.SetActive(false);
        }

        value = 0;
        // 100 - 10000 / (100 + dp), truncated: dp 0 gives 0%, dp 25 gives 20% and dp 100 gives
        // 50%, approaching but staying under 100 for positive values.
        value += (int)(100f - (10000.0f / (100.0f + stat.fDp[0])));
        m_defenceMon.text = value + "%";

        value = 0;
        value += (int)(100f - (10000.0f / (100.0f + stat.fMdp[0])));
        m_magicDefenceMon.text = value + "%";

        value = 0;
        value += (int)stat.fSpeed[0];
        m_mobilityMon.text = value.ToString();
    }
}
