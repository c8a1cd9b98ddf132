/*
 * Runs an archer-type tower as an Agent. When enabled outside simulation, the tower joins two
 * static tower lists. init_data loads the tower's data by key, sums upgrade buffs and cooldown
 * modifiers, and sizes the attack-range indicator. init then picks a stand-by point and builds the
 * tower, immediately or after a delayed smoke effect, and on_start launches the state machine.
 * From there co_state_idle waits for targets and hands the chosen skill to co_state_attack, which
 * plays the animations, starts the skill's function, arms a cooldown tween and returns to idle.
 * The at*_ coroutines take the skill as param[0] and fire through the launchers, add damage over
 * time, raise critical stats, or run periodic strikes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules;

public class ArcherTower : Agent
{
    /// <summary>
    /// Launch points indexed by launcher index; the side is chosen by whether the target lies right
    /// of the tower. Each array needs at least as many entries as m_launchers, and co_at6_s1_1
    /// reads index 1.
    /// </summary>
    public Transform[] m_posLeft;
    public Transform[] m_posRight;
    public Transform m_posOver;

	/// <summary>
	/// Optional second skeleton that mirrors the tower's animations and time scale; every use
	/// checks it for null first.
	/// </summary>
	public SkeletonAnimation    m_skeletonInsignia;

	[HideInInspector]
    
	public _TowerData           m_data;

    public int[] m_curSkillLevel
    {
        get;
        set;
    }

    /// <summary>
    /// Cooldown modifiers for normal skills: A is flat seconds, P is a fraction. For a 2 s cooldown
    /// with P 0.1 and A -0.5, the wait is 2 + 0.2 - 0.5 = 1.7 s.
    /// </summary>
    private float m_cooltimeA;
    private float m_cooltimeP;

    /// <summary>
    /// Same pair of modifiers for the at5_s1_1 strike interval, which works out to 5 + 5·P + A
    /// seconds.
    /// </summary>
    private float m_cooltimeSkill1A;
    private float m_cooltimeSkill1P;

    //-----------------------------------------------------------
    private string              m_curIdle = "idle";
	/// <summary>
	/// Registry of live archer towers, kept in step with s_listTower by OnEnable and OnDisable.
	/// </summary>
	public static List<ArcherTower> s_listArcherTower = new List<ArcherTower>();
	//-----------------------------------------------------------
	void OnEnable()
    {
        // Simulated instances only enable as a unit and never join the static lists.
        if (m_isSimulate)
        {
            enable_unit();
            return;
        }

        s_listTower.Add(this);
        s_listArcherTower.Add(this);

        enable_agent(false);
    }

    /// <summary>
    /// Mirrors OnEnable: simulated instances skip deregistration, and the others disable the agent
    /// before leaving both lists.
    /// </summary>
    void OnDisable()
    {
        if (m_isSimulate)
        {
            disable_unit();
            return;
        }

        disable_agent();

        s_listTower.Remove(this);
        s_listArcherTower.Remove(this);
    }

	public override Vector3 get_base_pos()
	{
		return transform.localPosition;
	}

	/// <summary>
	/// The insignia speed is the unit's own scale times the given scale, so it stays in step with
	/// the tower body.
	/// </summary>
	protected override void _set_speed_agent(float _timeScale)
	{
		if(m_skeletonInsignia)
			m_skeletonInsignia.timeScale = m_unitTimeScale * _timeScale;
	}

    //-----------------------------------------------------------
    public override void init_data(string strKey, bool _simulate = false)
    {
        // Summed buff rates are cleared before the upgrade lists are read again, so each call
        // builds them afresh from m_dicUpgradeBuff.
        m_strDataKey = strKey;
        m_data = TowerInfoLoader.instance().get_data(strKey);

        m_unitStat = m_data.stat;
        // Copies the stat values for the current level into m_curData.
        m_unitStat.copy_data(ref m_curData, m_nLevel);

        m_unitInfo = m_data.info;
        m_unitInfo.reset_data(m_nLevel);

		m_grade = m_data.nGrade;

        m_curRate.clear();
        m_skillBuff.Clear();

        // Upgrade buffs with a negative skill index change base stats. Others are summed in one
        // rate object per skill index.
        if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("Archer"))
        {
            List<_UpgradeBuff> temp = KgGameLogic.instance().m_dicUpgradeBuff["Archer"];
            for (int i = 0; i < temp.Count; ++i)
            {
                if (temp[i].skill < 0)
                    m_curRate.update_buff(temp[i], strKey);
                else
                {
                    // Skill-specific buffs get one rate object per skill index, created on first
                    // use and then added to.
                    if (!m_skillBuff.ContainsKey(temp[i].skill))
                        m_skillBuff[temp[i].skill] = new _UnitCurStatRate();
                    m_skillBuff[temp[i].skill].update_buff(temp[i], strKey);
                }
            }
        }
        // Applied after the loop so every base-stat buff in the "Archer" list is counted.
        m_curData.update_rate(m_curRate);

        // Only the first string of each stat is read. "cooltime" adds seconds as is, while
        // "cooltime_p" is a percentage, so 20 becomes 0.2. An entry holding both keys counts only
        // "cooltime". The invariant culture makes "0.5" parse the same in every locale.
        m_cooltimeA = 0.0f; m_cooltimeP = 0.0f;
        if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("ArcherCooltime"))
        {
            List<_UpgradeBuff> temp = KgGameLogic.instance().m_dicUpgradeBuff["ArcherCooltime"];
            for(int i = 0; i < temp.Count; ++i)
            {
                if(temp[i].dicStat.ContainsKey("cooltime"))
                    m_cooltimeA += float.Parse(temp[i].dicStat["cooltime"][0], System.Globalization.CultureInfo.InvariantCulture);
                else if (temp[i].dicStat.ContainsKey("cooltime_p"))
                    m_cooltimeP += (float.Parse(temp[i].dicStat["cooltime_p"][0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f);
            }
        }

        // Same summing as above, but for the "ArcherSkill1" list, which feeds the at5_s1_1
        // interval.
        m_cooltimeSkill1A = 0.0f; m_cooltimeSkill1P = 0.0f;
        if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("ArcherSkill1"))
        {
            List<_UpgradeBuff> temp = KgGameLogic.instance().m_dicUpgradeBuff["ArcherSkill1"];
            for (int i = 0; i < temp.Count; ++i)
            {
                if (temp[i].dicStat.ContainsKey("cooltime"))
                    m_cooltimeSkill1A += float.Parse(temp[i].dicStat["cooltime"][0], System.Globalization.CultureInfo.InvariantCulture);
                else if (temp[i].dicStat.ContainsKey("cooltime_p"))
                    m_cooltimeSkill1P += (float.Parse(temp[i].dicStat["cooltime_p"][0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f);
            }
        }

        // Range comes from the first skill's main target, at the tower level clamped to the last
        // entry. For example, with 3 entries and level 5 the index is 2.
        _TargetParam mainTarget = m_data.info.arrSkills[0].mainTarget;
        int nLevel = mainTarget.fRx.Length - 1;
        if (nLevel > m_nLevel)
            nLevel = m_nLevel;

        m_areaXrp = mainTarget.fRx[nLevel];
        // The percentage is applied before the flat bonus. With fRx 200, a 0.1 rate and a +20 flat
        // bonus, the result is 200 + 20 + 20 = 240, and the Y radius is 180.
        m_areaXrp += m_areaXrp * m_curRate.fAttackRangeP;
        m_areaXrp += m_curRate.fAttackRange;
        m_areaYrp = m_areaXrp * 0.75f;

        // Needs a child named imgArea with a RectTransform. A radius of 240 scales it to 1.2.
        RectTransform rect = (RectTransform)transform.Find("imgArea").transform;
        rect.localScale = new Vector3(m_areaXrp / 200.0f, m_areaXrp / 200.0f, 0);

        // From here both fields hold squared radii (240 becomes 57600), so the indicator scale
        // must be set before this step.
        m_areaXrp = m_areaXrp * m_areaXrp;
        m_areaYrp = m_areaYrp * m_areaYrp;

        // Simulated towers draw on the Effect layer at order 100. Otherwise the order falls as y
        // rises, so a tower at y 100.3 gets 380 and its front canvas gets 390.
        if (_simulate)
        {
            m_meshUnit.sortingLayerName = "Effect";
            m_meshUnit.sortingOrder = 100;
        }
        else
        {
            m_meshUnit.sortingOrder = 480 - (int)(transform.localPosition.y + 0.5f);

            if (m_front)
            {
                Canvas canvas = m_front.GetComponent<Canvas>();
                canvas.sortingOrder = 480 - (int)(transform.localPosition.y + 0.5f) + 10;
                m_front.localPosition = Vector3.zero;
            }
        }
    }

    //-----------------------------------------------------------
    public void init(string strKey, Vector3 vStandByPos, Button site, 
					int idSite, bool isSkipBuildTime)
    {
        // Must run before init_data so the tower is typed as TOWER when its data loads.
        m_unitType = KgUnit.E_UNIT_TYPE.TOWER;
        m_btnSite = site;
        m_idSite = idSite;

        init_data(strKey);

        if (m_skeletonInsignia)
        {
            MeshRenderer meshrctInsignia = m_skeletonInsignia.GetComponent<MeshRenderer>();
            // Draws the insignia one step above the body, which init_data has just sorted.
            meshrctInsignia.sortingOrder = m_meshUnit.sortingOrder + 1;

            m_skeletonInsignia.state.SetAnimation(0, "idle", true);
        }
		//최소거리를 가지는 point 찾기
                  
		if (vStandByPos.Equals(Vector3.zero))
		{
            float closest = 100000.0f;
			int nMaxPath = AMap.instance().max_path();
			Vector2 point = Vector2.zero;
			for (int i = 0; i < nMaxPath; i++)
			{
				Vector2 closest_point = calculate_closest_point_through_path(transform.localPosition, AMap.instance().get_path_points(i));
				float fDist = Vector2.Distance(transform.localPosition, closest_point);
				if (closest > fDist)
				{
					closest = fDist;
					point = closest_point;
				}
			}

			m_vStandByPos = new Vector3(point.x, point.y, 0.0f);
		}
		else
			m_vStandByPos = vStandByPos;


		// The button and range image stay off while the tower builds; on_start turns the button
		// back on.
		m_btnTower.interactable = false;
        transform.Find("imgArea").gameObject.SetActive(false);
        if (isSkipBuildTime)
        {
            gameObject.SetActive(true);
            on_start();
        }
        else
        {
            // After 0.3 s the site's Par_Site child is hidden and the tower object is activated,
            // which registers it through OnEnable. Both delayed calls carry m_tagTween and take
            // the game speed current at their creation.
            DOVirtual.DelayedCall(0.3f, () =>
            {
                Transform parSite = m_btnSite.transform.Find("Par_Site");
                if (parSite != null)
                    parSite.gameObject.SetActive(false);

                gameObject.SetActive(true);
            }).SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();

            GameObject fxBuildSmoke = PrefabPool.instance().pop_unit("Eff_Build", "tower");

            // The smoke is placed 16 world units above the tower.
            fxBuildSmoke.transform.position = new Vector2(transform.position.x, transform.position.y + 16.0f);
            fxBuildSmoke.SetActive(true);

            // After 1 s the build sound plays, the smoke returns to the pool a second later, and
            // the tower starts.
            DOVirtual.DelayedCall(1.0f, () =>
            {
                SoundPool.instance().play_sound("tower_build_2-1");
                PrefabPool.instance().return_to_pool("Eff_Build", fxBuildSmoke, 1.0f);

                on_start();
            }).SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();
        }
    }

    /// <summary>
    /// Gives each launcher the tower grade, sets up passives, starts the state machine and only
    /// then makes the tower clickable again.
    /// </summary>
    protected void on_start()
    {
        for (int i = 0; i < m_launchers.Length; ++i)
        {
            m_launchers[i].init(m_grade);
        }

        init_passive();
        start_state();

        m_btnTower.interactable = true;
    }

    //-----------------------------------------------------------
    protected override IEnumerator co_state_idle()
    {
        yield return StartCoroutine(co_wait_for_time(0));

        m_skeletonUnit.state.SetAnimation(0, m_curIdle, true);

        // A negative next-skill id falls back to the first skill.
        int nIndex = get_next_skill_id();
        if (nIndex < 0)
            nIndex = 0;

        _AgentSkill skill = m_unitInfo.arrSkills[nIndex];
        float fEndTime = 0;
        if(m_curIdle != m_idle)
        {
            fEndTime = 3;
        }

        // Repeats once per yield for as long as search_target returns true. The targets are used
        // only after it returns false.
        while (search_target(ref skill))
        {
            yield return StartCoroutine(co_wait_for_time(0));
            if(fEndTime > 0)
            {
                fEndTime -= Time.deltaTime * KgGameLogic.get_game_speed();
                if (fEndTime <= 0)
                {
                    m_skeletonUnit.state.SetAnimation(0, "attack_end", false);
                    if (m_skeletonInsignia)
                        m_skeletonInsignia.state.SetAnimation(0, "attack_end", false);
                    m_curIdle = m_idle;
                    m_skeletonUnit.state.AddAnimation(0, m_curIdle, true, 0.0f);
                    if (m_skeletonInsignia)
                        m_skeletonInsignia.state.AddAnimation(0, "idle", true, 0.0f);
                }
            }
        }

        // The queued skill id is consumed only once a target exists, so waiting never skips a
        // skill.
        pop_next_skill_id();

        // Critical is rolled once per attack and stored on the skill, so every projectile and
        // strike from this attack shares it.
        skill.isCritical = m_rand.rand() <= m_curData.fCriticalRate;

        m_stateSequence.new_state("attack", co_state_attack(skill));
    }

    protected override IEnumerator co_state_attack(_AgentSkill skill, bool isMoveToStandByPos = false, string stateName = "attack")
    {
        yield return StartCoroutine(co_wait_for_time(0));

        // Blocks while the previous cooldown tween is still running.
        while (m_isCoolTime)
        {
            yield return StartCoroutine(co_wait_for_time(0));
        }

        // Tower "AT_5" skips the wind-up and wind-down. Other towers wind up only from the plain
        // idle, not from a held attack idle.
        if (m_curIdle == m_idle && m_strDataKey != "AT_5")
        {
            if (m_skeletonInsignia)
                m_skeletonInsignia.state.SetAnimation(0, "attack_start", false);
            yield return StartCoroutine(co_wait_for_time(set_ani("attack_start", false)));
        }

        if (skill.execFunc != null)
        {
            // The skill function is started alongside the attack animation, not awaited.
            StartCoroutine(co_execute_func(skill));
        }

        if (skill.motion.Length > 0)
        {
            // UnityEngine.Random.Range with int arguments excludes the upper bound; with one
            // motion, Range(0, 0) gives index 0.
            int nRandIndex = UnityEngine.Random.Range(0, skill.motion.Length - 1);
            string strMotion = skill.motion[nRandIndex];

            if (m_skeletonInsignia)
                m_skeletonInsignia.state.AddAnimation(0, "attack_idle", true, 0.0f);

            m_skeletonUnit.state.SetAnimation(0, strMotion, false);
            Spine.Animation ani = m_skeletonUnit.skeletonDataAsset.GetSkeletonData(true).FindAnimation(strMotion);
            // The skill is attached to the animation object taken from the skeleton data before
            // waiting out that animation's duration.
            ani.m_skill = skill;
            yield return StartCoroutine(co_wait_for_time(ani.duration));

            if (m_strDataKey != "AT_5")
            {
                if (m_skeletonInsignia)
                    m_skeletonInsignia.state.SetAnimation(0, "attack_end", false);
                m_skeletonUnit.state.AddAnimation(0, "attack_end", false, 0.0f);
                ani = m_skeletonUnit.skeletonDataAsset.GetSkeletonData(true).FindAnimation("attack_end");
                yield return StartCoroutine(co_wait_for_time(ani.duration));
            }

            if (m_skeletonInsignia)
                m_skeletonInsignia.state.AddAnimation(0, "idle", true, 0.0f);

            m_skeletonUnit.state.AddAnimation(0, m_curIdle, true, 0.0f);
        }

        // Kill(false) stops an earlier cooldown without completing it, so only the new tween can
        // clear m_isCoolTime.
        if (m_tweenCoolTime != null)
        {
            m_tweenCoolTime.Kill(false);
        }

        m_isCoolTime = true;
        // Cooldown is base + base·P + A seconds. When it fires, the flag clears and the handle is
        // dropped. The game speed is applied only once, at creation.
        m_tweenCoolTime = DOVirtual.DelayedCall((skill.fCoolTime + skill.fCoolTime*m_cooltimeP + m_cooltimeA), () =>
        {
            m_isCoolTime = false;
        }).OnComplete(() =>
        {
            m_tweenCoolTime = null;
        });

        m_tweenCoolTime.timeScale = KgGameLogic.get_game_speed();

        m_stateSequence.new_state("idle", co_state_idle());
    }
    
    //------------------------------------------------------------------
    private IEnumerator co_state_neutralized()
    {
        // Yields once per iteration without end, holding the state machine in place until another
        // state replaces it.
        while (true)
        {
            yield return StartCoroutine(co_wait_for_time(0));
        }
    }

    //-------------------------------------------------------------------------------------
    private IEnumerator co_fire_archer(_AgentSkill skill)
    {
        yield return StartCoroutine(co_wait_for_time(0));

        // Each launcher in turn fires at every current target, then waits fBltGapTime before the
        // next launcher fires.
        Agent agtTarget = null;
        if (skill.launcher != null)
        {
            float fTweenSpeed = KgGameLogic.get_game_speed();

            for (int i = 0; i < m_launchers.Length; ++i)
            {
                for (int k = 0; k < skill.mainTarget.curTarget.Count; ++k)
                {
                    agtTarget = skill.mainTarget.curTarget[k];

                    if (agtTarget == null)
                        continue;

                    // A target that is dead, unattackable or out of range is released when the
                    // skill moves or keeps targets. Multi-target skills just skip it.
                    // Single-target skills search again and skip if search_target returns true;
                    // otherwise they shoot at the new first target.
                    if (agtTarget.is_dead() == true || agtTarget.m_isUnAttackable == true || check_area(agtTarget.transform.localPosition) == false)
                    {
                        if (skill.mainTarget.isMove || skill.mainTarget.isKeepTarget)
                            release_attacker(agtTarget);

                        if (skill.mainTarget.nCount[0] > 1)
                            continue;

                        //다른 애들 중에 가장 적정한 대상으로.
                        if (search_target(ref skill) == true)
                            continue;


                        agtTarget = skill.mainTarget.curTarget[0];
                        if (agtTarget.transform.localPosition.x > 800.0)
                            Debug.Log("?? ??");
                    }

                    Vector3 vPosFrom;
                    if (agtTarget.transform.localPosition.x > transform.localPosition.x)
                        vPosFrom = m_posRight[i].localPosition;
                    else
                        vPosFrom = m_posLeft[i].localPosition;

                    Vector3 vPosTo = agtTarget.transform.localPosition;

                    // Flight time is estimated from distance plus 240 at 700 units per half
                    // second. For a distance of 110 at speed 1 that is 350 / 700 · 2 = 1 s.
                    // Multiplying back by fTweenSpeed makes the lead distance independent of game
                    // speed: a target with move speed 30 is led by its direction times 30.
                    float duration = (Vector2.Distance(vPosFrom, vPosTo) + 240.0f) / 700f * 2 / fTweenSpeed;
                    vPosTo += agtTarget.get_direction() * (duration * fTweenSpeed * agtTarget.get_move_speed());
                    vPosTo.z = 0.0f;

                    m_launchers[i].transform.localPosition = vPosFrom;
                    // Sound plays only when enabled and when a clip is assigned.
                    if(Globals.instance().soundOn && m_audioSource && m_audioClip != null && m_audioClip.Length > 0)
                        m_audioSource.PlayOneShot(m_audioClip[0]);
                    m_launchers[i].fire(agtTarget, ref skill, vPosTo);
                }

                yield return StartCoroutine(co_wait_for_time(m_data.fBltGapTime));
            }
        }
    }

    private IEnumerator co_fire_gun_shot(_AgentSkill skill)
    {
        yield return StartCoroutine(co_wait_for_time(0));

        Agent agtTarget = null;
        if (skill.launcher != null)
        {
            // Gun shots use a fixed 0.25 s lead time with no game-speed factor. Otherwise they
            // follow the same target checks as co_fire_archer.
            float duration = 0.25f;

            for (int i = 0; i < m_launchers.Length; ++i)
            {
                for (int k = 0; k < skill.mainTarget.curTarget.Count; ++k)
                {
                    agtTarget = skill.mainTarget.curTarget[k];

                    if (agtTarget == null)
                        continue;

                    if (agtTarget.is_dead() == true || agtTarget.m_isUnAttackable == true || check_area(agtTarget.transform.localPosition) == false)
                    {
                        if (skill.mainTarget.isMove || skill.mainTarget.isKeepTarget)
                            release_attacker(agtTarget);

                        if (skill.mainTarget.nCount[0] > 1)
                            continue;

                        //다른 애들 중에 가장 적정한 대상으로.
                        if (search_target(ref skill) == true)
                            continue;


                        agtTarget = skill.mainTarget.curTarget[0];
                        if (agtTarget.transform.localPosition.x > 800.0)
                            Debug.Log("?? ??");
                    }

                    Vector3 vPosFrom;
                    if (agtTarget.transform.localPosition.x > transform.localPosition.x)
                        vPosFrom = m_posRight[i].localPosition;
                    else
                        vPosFrom = m_posLeft[i].localPosition;

                    Vector3 vPosTo = agtTarget.transform.localPosition;
                    
                    vPosTo += agtTarget.get_direction() * (duration * agtTarget.get_move_speed());
                    vPosTo.z = 0.0f;

                    m_launchers[i].transform.localPosition = vPosFrom;
                    if (Globals.instance().soundOn && m_audioSource && m_audioClip != null && m_audioClip.Length > 0)
                        m_audioSource.PlayOneShot(m_audioClip[0]);
                    m_launchers[i].fire(agtTarget, ref skill, vPosTo);
                }

                yield return StartCoroutine(co_wait_for_time(m_data.fBltGapTime));
            }
        }
    }
    #region [ archer ]

    //--------------------------------------------------------------------
    IEnumerator at1_a_1(object[] param)
    {
        // Unpacks the skill from the first parameter and fires arrows; at2, at3 and at5 do the
        // same.
        _AgentSkill skill = (_AgentSkill)param[0];

        yield return StartCoroutine(co_fire_archer(skill));
    }

    //---------------------------------------------------------------------
    IEnumerator at2_a_1(object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];

        yield return StartCoroutine(co_fire_archer(skill));
    }

    //---------------------------------------------------------------------
    IEnumerator at3_a_1(object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];

        yield return StartCoroutine(co_fire_archer(skill));
    }

    //---------------------------------------------------------------------
    IEnumerator at4_a_1(object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];

        yield return StartCoroutine(co_fire_gun_shot(skill));

        // Random.Range(1, 100) yields 1 to 99. The follow-up triggers when the roll is at most the
        // level's "rate", so 30 triggers on 30 of 99 rolls and 100 or more always triggers.
        int nRand = UnityEngine.Random.Range(1, 100);

        _FuncParam func = skill.funcs["at4_a_2"];
        int nLevel = func.param["rate"].Length - 1;
        if (nLevel > m_nLevel)
            nLevel = m_nLevel;

        int nRate = int.Parse(func.param["rate"][nLevel]);
        if (nRand <= nRate)
        {
            StartCoroutine(at4_a_2(new object[] { skill }));
        }
    }

    IEnumerator at4_a_2(object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];

        for (int i = 0; i < skill.mainTarget.curTarget.Count; ++i)
        {
            Agent agent = skill.mainTarget.curTarget[i];
            if (Agent.is_valid(agent) == true)
            {
                // Each damage-over-time coroutine runs on the target agent itself, so it follows
                // that agent's lifetime rather than the tower's.
                agent.StartCoroutine(agent.co_dot_damage(skill, "at4_a_2"));
            }
        }

        yield return null;
    }

    //---------------------------------------------------------------------
    IEnumerator at4_s1_1(object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];

        // Each list is clamped to the level separately. Every run adds both values to m_curData
        // again.
        _FuncParam func = skill.funcs["at4_s1_1"];
        int nLevel = func.param["critical"].Length - 1;
        if (nLevel > m_nLevel)
            nLevel = m_nLevel;

        float fCritical = float.Parse(func.param["critical"][nLevel], System.Globalization.CultureInfo.InvariantCulture);
        nLevel = func.param["cri_rate"].Length - 1;
        if (nLevel > m_nLevel)
            nLevel = m_nLevel;

        float fCriticalRate = float.Parse(func.param["cri_rate"][nLevel], System.Globalization.CultureInfo.InvariantCulture);
        m_curData.fCritical += fCritical;
        m_curData.fCriticalRate += fCriticalRate;

        yield return StartCoroutine(co_wait_for_time(0));
    }

    //---------------------------------------------------------------------
    IEnumerator at5_a_1(object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];

        yield return StartCoroutine(co_fire_archer(skill));
    }

    //---------------------------------------------------------------------
    IEnumerator at5_s1_1(object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        _FuncParam func = skill.funcs["at5_s1_1"];

        // The radius defaults to 100 when the data has no "radius" entry.
        float fRadius = 100.0f;
        if (func.param.ContainsKey("radius"))
        {
            int nLevel = func.param["radius"].Length - 1;
            if (nLevel > m_nLevel)
                nLevel = m_nLevel;

            fRadius = float.Parse(func.param["radius"][nLevel], System.Globalization.CultureInfo.InvariantCulture);
        }

        // Runs until game over. Whenever search_target returns false, it strikes each valid
        // target, then waits 5 + 5·P + A seconds; for example, P -0.2 and A 0 give 4 s.
        while (KgGameLogic.s_isGameOver == false)
        {
            if (search_target(ref skill) == false)
            {
                for (int i = 0; i < skill.mainTarget.curTarget.Count; ++i)
                {
                    Agent agtTarget = skill.mainTarget.curTarget[i];

                    if (agtTarget != null && Agent.is_valid(agtTarget) == true)
                    {
                        StartCoroutine(co_at5_s1_1(agtTarget.transform.localPosition, fRadius, func, skill));
                    }
                }
            }

            yield return StartCoroutine(co_wait_for_time(5.0f + 5.0f * m_cooltimeSkill1P + m_cooltimeSkill1A));
        }
    }

    /// <summary>
    /// The blast stays at the position captured at cast time, not on the moving target. After 0.25
    /// s it damages every living, attackable monster strictly inside the radius, so one exactly at
    /// the radius is missed. The effect returns to the pool after 3.25 s.
    /// </summary>
    IEnumerator co_at5_s1_1(Vector3 _pos, float radius, _FuncParam func, _AgentSkill skill)
    {
        //생성.
        GameObject fx = PrefabPool.instance().pop_unit("AT5_skill1", "prefab", "/Bullet/");
        fx.transform.localPosition = _pos;
        fx.SetActive(true);

        PrefabPool.instance().return_to_pool("AT5_skill1", fx, 3.25f);
        yield return StartCoroutine(co_wait_for_time(0.25f));

        float dist;
        for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
        {
            MonProc mon = MonProc.s_listMonster[i];

            if (mon == null)
                continue;

            dist = Vector2.Distance(mon.transform.localPosition, _pos);

            if (mon.is_dead() == false && mon.m_isUnAttackable == false && radius > dist)
            {
                calc_damage(ref func, mon, false, skill.growth, 1f, skill.isCritical, KgUnit.eTowerType.eTYPE_NONE, gameObject);
            }
        }
    }


    //---------------------------------------------------------------------
    IEnumerator at6_a_1(object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];

        yield return StartCoroutine(co_fire_gun_shot(skill));

        int nRand = UnityEngine.Random.Range(1, 100);

        _FuncParam func = skill.funcs["at6_a_2"];
        int nLevel = func.param["rate"].Length - 1;
        if (nLevel > m_nLevel)
            nLevel = m_nLevel;

        int nRate = int.Parse(func.param["rate"][nLevel]);
        if (nRand <= nRate)
        {
            StartCoroutine(at6_a_2(new object[] { skill }));
        }
    }

    IEnumerator at6_a_2(object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        for (int i = 0; i < skill.mainTarget.curTarget.Count; ++i)
        {
            Agent agent = skill.mainTarget.curTarget[i];
            if (Agent.is_valid(agent) == true)
            {
                agent.StartCoroutine(agent.co_dot_damage(skill, "at6_a_2"));
            }
        }

        yield return null;
    }

    //---------------------------------------------------------------------
    IEnumerator at6_s1_1(object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        _FuncParam func = skill.funcs["at6_s1_1"];

        // Same loop as at5_s1_1, but with a fixed 5 s interval that the skill-1 cooldown upgrades
        // do not change. It passes the target agent itself, so the effects follow it.
        float fRadius = 100.0f;
        if (func.param.ContainsKey("radius"))
        {
            int nLevel = func.param["radius"].Length - 1;
            if (nLevel > m_nLevel)
                nLevel = m_nLevel;

            fRadius = float.Parse(func.param["radius"][nLevel], System.Globalization.CultureInfo.InvariantCulture);
        }

        while (KgGameLogic.s_isGameOver == false)
        {
            if (search_target(ref skill) == false)
            {
                for (int i = 0; i < skill.mainTarget.curTarget.Count; ++i)
                {
                    Agent agtTarget = skill.mainTarget.curTarget[i];

                    if (agtTarget != null && Agent.is_valid(agtTarget) == true)
                    {
                        StartCoroutine(co_at6_s1_1(agtTarget, fRadius, func, skill));
                    }
                }
            }

            yield return StartCoroutine(co_wait_for_time(5.0f));
        }
    }

    IEnumerator co_at6_s1_1(Agent _mon, float radius, _FuncParam func, _AgentSkill skill)
    {
        //생성.
        GameObject fx = PrefabPool.instance().pop_unit("Eff_Archer_eff_gun", "prefab", "/Effect/");
        // The muzzle flash starts from the second launch point on the target's side.
        if (_mon.transform.localPosition.x > this.transform.localPosition.x)
            fx.transform.position = m_posRight[1].position;
        else
            fx.transform.position = m_posLeft[1].position;

        Vector3 vDir = fx.transform.localPosition - _mon.transform.localPosition;
        // Rotates the flash along the line from the target to the muzzle, plus 270 degrees. A
        // target straight below gives 90 + 270 = 360, which means no tilt.
        float fAngle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
        fx.transform.eulerAngles = new Vector3(0, 0, fAngle + 270);
        SortingLayer layer = fx.GetComponent<SortingLayer>();
        layer.set_order(m_meshUnit.sortingOrder + 1);
        fx.SetActive(true);
        PrefabPool.instance().return_to_pool("Eff_Archer_eff_gun", fx, 0.75f);
        yield return StartCoroutine(co_wait_for_time(0.25f));

        // Integer Range excludes the upper bound, so the offset is -30 to 29 in x and -60 to -31
        // in y. It is used at +offset first and -offset last.
        Vector3 pos = new Vector3(Random.Range(-30, 30), Random.Range(-60, -30), 0);
        fx = PrefabPool.instance().pop_unit("Eff_Archer_hit_gun", "prefab", "/Effect/");
        fx.transform.localPosition = _mon.transform.localPosition + pos;
        layer = fx.GetComponent<SortingLayer>();
        layer.set_order(_mon.m_meshUnit.sortingOrder + 1);
        fx.SetActive(true);
        PrefabPool.instance().return_to_pool("Eff_Archer_hit_gun", fx, 1.0f);
        yield return StartCoroutine(co_wait_for_time(0.25f));

        fx = PrefabPool.instance().pop_unit("Eff_Archer_hit_gun", "prefab", "/Effect/");
        fx.transform.localPosition = _mon.transform.localPosition;
        layer = fx.GetComponent<SortingLayer>();
        // The three impact flashes are drawn 30 above, then 30 below the target's own order to
        // layer around it.
        layer.set_order(_mon.m_meshUnit.sortingOrder + 30);
        fx.SetActive(true);
        PrefabPool.instance().return_to_pool("Eff_Archer_hit_gun", fx, 1.0f);

        // Non-boss targets lose 10000 HP and get an arrow-hit effect at their damage point, while
        // bosses see only the flashes.
        if (_mon.m_unitType != KgUnit.E_UNIT_TYPE.BOSS)
        {
            _mon.add_hp(-10000);
            _mon.update_hp();
            fx = PrefabPool.instance().pop_unit("Eff_Hit_Arrow", "prefab", "/Effect/");
            fx.transform.localPosition = _mon.transform.localPosition + _mon.get_damage_pos();
            fx.SetActive(true);
            PrefabPool.instance().return_to_pool("Eff_Hit_Arrow", fx, 0.75f);
        }
        yield return StartCoroutine(co_wait_for_time(0.25f));

        fx = PrefabPool.instance().pop_unit("Eff_Archer_hit_gun", "prefab", "/Effect/");
        fx.transform.localPosition = _mon.transform.localPosition - pos;
        layer = fx.GetComponent<SortingLayer>();
        layer.set_order(_mon.m_meshUnit.sortingOrder - 30);
        fx.SetActive(true);
        PrefabPool.instance().return_to_pool("Eff_Archer_hit_gun", fx, 1.0f);
    }
    #endregion
}
