/*
 * Runs a barrack tower. It loads the tower's stats and attack range, takes or computes a stand-by
 * point on the map paths, and, once the build delay is over, starts its BarrackLauncher slots one
 * after another so each spawns a warrior near that point. Warriors and their targets live in
 * parallel slot arrays: set_warrior and dead_warrior update them, and the idle state coroutine
 * rebuilds them each cycle from the monsters found around the stand-by point. reset_stand_by_pos
 * moves the point and passes per-slot offsets to the launchers. Two skill coroutines keep healing
 * targets or pushing monsters back until the game is over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BarrackTower : Agent
{
    /// <summary>
    /// One launcher per warrior; its length sizes every per-warrior array in Awake.
    /// </summary>
    public	BarrackLauncher[]	m_barrackLaunchers;
    [HideInInspector]
    public	WarriorProc[]		m_warriors;
    [HideInInspector]
    public	_TowerData			m_data;
    [HideInInspector]
    public	bool[]				m_availableTargets;	// 사용 가능한 타겟
    		/// <summary>
    		/// Slot k belongs to warrior k % warrior count, so warrior w owns slots w, w + count, w
    		/// + 2·count and so on, m_targetPerWarrior of them in total.
    		/// </summary>
    		public	Agent[]		m_assignedTargets;	// 배정된 타겟
    		public	int			m_targetPerWarrior = 1;
    
    /// <summary>
    /// Candidate list reused on every idle cycle and refilled by get_target_monster.
    /// </summary>
    private	List<Target>			m_listTarget = new List<Target>();
    /// <summary>
    /// Fixed stand-by offsets per launcher index, read by apply_random_offset; only indices 0 to 2
    /// exist.
    /// </summary>
    private	int[]				standPosX = new int[] { 0, -20, 20 };
    private	int[]				standPosY = new int[] { 20, -10, -15 };

    public int[] m_curSkillLevel{ get; set; }

    void Awake()
	{
		_Awake();

		// array of warriors
		m_warriors = new WarriorProc[m_barrackLaunchers.Length];

		// All slots start free. m_targetPerWarrior must be set before Awake, because later changes
		// do not resize these arrays.
		m_availableTargets = new bool[m_barrackLaunchers.Length * m_targetPerWarrior];
		for (int i=0; i<m_availableTargets.Length; i++)
		{
			m_availableTargets[i] = true;
		}

		m_assignedTargets = new Agent[m_barrackLaunchers.Length * m_targetPerWarrior];
	}

	void OnEnable()
	{
		// Simulated towers only enable their unit. Live towers join the global tower list and the
		// barrack list, and OnDisable undoes exactly these steps.
		if (m_isSimulate)
		{
			enable_unit();
		}
		else
		{
			Agent.s_listTower.Add(this);
			s_listBarrackTower.Add(this);

			this.enable_agent(false);
		}
	}

	void OnDisable()
	{
		if (m_isSimulate)
		{
			disable_unit();
		}
		else
		{
			this.disable_agent();

			Agent.s_listTower.Remove(this);
			s_listBarrackTower.Remove(this);
		}
	}

	public override Vector3 get_base_pos()
	{
		return transform.localPosition;
	}

	// shared by simulate mode and normal mode
	public override void init_data(string strKey, bool _simulate = false)
	{
		m_strDataKey = strKey;
		m_data = TowerInfoLoader.instance().get_data(strKey);

		m_unitStat = m_data.stat;
		// Stats and info are taken for the current m_nLevel, so the level has to be set before
		// this call.
		m_unitStat.copy_data(ref m_curData, m_nLevel);

		m_unitInfo = m_data.info;
		m_unitInfo.reset_data(m_nLevel);

		m_grade = m_data.nGrade;

		m_curRate.clear();
		m_skillBuff.Clear();

		// Upgrade buffs under "Barrack" with a negative skill index change the tower's own rates.
		// The others accumulate in a per-skill rate, created cleared on first use and written back
		// into m_skillBuff.
		if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("Barrack"))
		{
			List<_UpgradeBuff> listUpgrade = KgGameLogic.instance().m_dicUpgradeBuff["Barrack"];

			for (int i = 0; i < listUpgrade.Count; i++)
			{
				if (listUpgrade[i].skill < 0)
				{
					m_curRate.update_buff(listUpgrade[i], strKey);
				}
				else
				{
					_UnitCurStatRate statRate;
					if (!m_skillBuff.TryGetValue(listUpgrade[i].skill, out statRate))
					{
						statRate = new _UnitCurStatRate();
						statRate.clear();
					}
					statRate.update_buff(listUpgrade[i], strKey);

					m_skillBuff[listUpgrade[i].skill] = statRate;
				}
			}
		}
		// Applied only after all tower-wide buffs have been collected.
		m_curData.update_rate(m_curRate);

		_TargetParam targetParam = m_data.info.arrSkills[0].mainTarget;

		// The range entry is the level clamped to the last index; with three entries and level 5,
		// entry 2 is used.
		int rp = targetParam.fRx.Length - 1;
		if (rp > m_nLevel)
			rp = m_nLevel;

		m_areaXrp = targetParam.fRx[rp];
		// The percent bonus applies first and the flat bonus after it, and the vertical range is
		// three quarters of the horizontal one. For example, 140 with +10% and +10 gives 164 and
		// 123.
		m_areaXrp = m_areaXrp + m_areaXrp * m_curRate.fAttackRangeP;
		m_areaXrp = m_areaXrp + m_curRate.fAttackRange;
		m_areaYrp = m_areaXrp * 0.75f;

		RectTransform rt_imgArea = (RectTransform)transform.Find("imgArea").transform;
		// The area image is scaled relative to a 200-unit range, so a range of 164 gives a scale
		// of 0.82.
		rt_imgArea.localScale = new Vector3(m_areaXrp / 200.0f, m_areaXrp / 200.0f, 0.0f);

		// From here on both fields hold squared ranges, for example 26896 and 15129.
		m_areaXrp = m_areaXrp * m_areaXrp;
		m_areaYrp = m_areaYrp * m_areaYrp;

		// sort depth
		if( _simulate ) 
		{
			// front sorting layer
			m_meshUnit.sortingLayerName = "Effect";
			m_meshUnit.sortingOrder = 100;
		}
		else
		{
			// back
			m_meshUnit.sortingOrder = 480 - (int)(transform.localPosition.y + 0.5f);
			// The mesh order set above is 480 minus the rounded local y, so a tower lower on
			// screen draws over one above it; y 120 gives 360 for the mesh, and the front canvas
			// sits 10 higher at 370.
			if (m_front)
			{
				Canvas canvas = m_front.GetComponent<Canvas>();
				canvas.sortingOrder = 480 - (int)(transform.localPosition.y + 0.5f) + 10;
				m_front.localPosition = Vector3.zero;
			}
		}			
	}

    // shared code
    public void init(string strKey, Vector3 vStandByPos, Button site, int idSite, bool isSkipBuildTime)
    {
        // Data loads first, then the stand-by point, flag and disabled input are set up; on_start
        // runs either at once or after the build effect.
        m_unitType = KgUnit.E_UNIT_TYPE.TOWER;
        m_btnSite = site;
        m_idSite = idSite;

        init_data(strKey);

        // A zero vector means no point was given, so the nearest point on any map path to the
        // tower is used. 100000 is the starting best distance, and with no paths the point stays
        // at the origin.
        if (vStandByPos.Equals(Vector3.zero))
        {
            float distance = 100000;
            int totalPathCount = AMap.instance().max_path();
            Vector2 closestPoint = Vector2.zero;
            for (int i = 0; i < totalPathCount; i++)
            {
                // got closest point through the all paths
                Vector2 vPos = calculate_closest_point_through_path(transform.localPosition, AMap.instance().get_path_points(i));
                float fTwoDistance = Vector2.Distance(transform.localPosition, vPos);
                if (distance > fTwoDistance)
                {
                    distance = fTwoDistance;
                    closestPoint = vPos;
                }
            }

            m_vStandByPos = new Vector3(closestPoint.x, closestPoint.y, 0.0f);                       
        }
        else
        {
            m_vStandByPos = vStandByPos;
        }        

        Transform flagPos = transform.Find("imgFlag");
        if(null != flagPos)
        {
            // The flag is placed in world space, converted from the battle-local stand-by point.
            flagPos.position = KgGameLogic.instance().world_position(m_vStandByPos);
        }
        // The button stays off until on_start, and the range image is hidden while building.
        m_btnTower.interactable = false;
        transform.Find("imgArea").gameObject.SetActive(false);

        if(isSkipBuildTime)
        {
            gameObject.SetActive(true);
            on_start();
        }
        else
        {
            // At 0.3 s the site's particle is hidden and the tower shown; at 1 s the smoke goes
            // back to the pool and on_start runs. Both calls keep DOTween's default of ignoring
            // Unity's time scale, take the game speed as their own timeScale, and carry
            // m_tagTween.
            DOVirtual.DelayedCall(0.3f, delegate
            {
                Transform pars = m_btnSite.transform.Find("Par_Site");
                if(pars != null)
                {
                    pars.gameObject.SetActive(false);
                }
                this.gameObject.SetActive(true);
            }).SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();

            // Build smoke is placed 16 units above the tower.
            GameObject fxBuildSmoke = PrefabPool.instance().pop_unit("Eff_Build", "tower");
            fxBuildSmoke.transform.position = new Vector2(transform.position.x, transform.position.y + 16.0f);
            fxBuildSmoke.SetActive(true);

            DOVirtual.DelayedCall(1.0f, delegate
            {
                SoundPool.instance().play_sound("tower_build_1");
                PrefabPool.instance().return_to_pool("Eff_Build", fxBuildSmoke, 1.0f);
                on_start();
            }).SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();
        }
    }    

	public void dead_warrior(int _index)
	{
		// Indices past the warrior array are ignored.
		if (m_warriors.Length <= _index)
			return;

		m_warriors[_index] = null;
		
		// Frees every slot of the warrior; with 3 warriors and 2 targets each, warrior 1 frees
		// slots 1 and 4.
		for (int i = 0; i < m_targetPerWarrior; ++i)
		{
			m_assignedTargets[_index + (i * m_warriors.Length)] = null;
			m_availableTargets[_index + (i * m_warriors.Length)] = true;
		}		
	}

	public void set_warrior(int _index, WarriorProc _warrior, Agent _target = null)
	{
		// _index may be a slot index: the modulo maps it to its warrior, but the target arrays use
		// _index unchanged, so it must stay below m_assignedTargets.Length. For example, with 3
		// warriors, _index 4 sets warrior 1 and slot 4.
		int index = _index % m_warriors.Length;		

		if (m_warriors.Length <= index)
			return;

		m_warriors[index] = _warrior;
		m_assignedTargets[_index] = _target;
		
		// A slot with a target counts as taken; passing null frees it.
		m_availableTargets[_index] = (_target == null);		
	}

	public Vector3 apply_random_offset(Vector3 vStandByPos, int index)
	{
		// The offset is fixed by index, with no randomness; index 1 shifts the point by (-20,-10).
		return new Vector3(vStandByPos.x + standPosX[index], vStandByPos.y + standPosY[index], 0.0f);
	}

    protected void on_start()
    {
        float fDelay = 0;
        for (int i = 0; i < m_barrackLaunchers.Length; ++i)
        {
            // Copying i gives each callback its own index; a lambda capturing the for variable
            // itself would see its final value.
            int index = 0;
            index = i;
            DOVirtual.DelayedCall(fDelay, delegate
            {
                cb_trigger_barrack_launcher(index);
            }, false).SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();
            // With three launchers and a 0.2 s gap, they fire at 0, 0.2 and 0.4 s, leaving fDelay
            // at 0.6.
            fDelay = fDelay + Agent.s_fDelayBetweenLaunchers;
        }

        m_skeletonUnit.state.SetAnimation(0, "attack", false);
        m_skeletonUnit.state.AddAnimation(0, "attack", false, 0);
        m_skeletonUnit.state.AddAnimation(0, "idle", true, 0);

		init_passive();
		// start_state is invoked 0.125 s past the final fDelay, which is 0.725 s in the example
		// above.
		Invoke("start_state", fDelay + 0.125f);

        m_btnTower.interactable = true;
    }

    private void cb_trigger_barrack_launcher(int idx)
    {
        // Skips bad indices and launchers that already hold a warrior.
        if(idx < 0 || idx >= m_barrackLaunchers.Length || m_barrackLaunchers[idx].m_isSetWarrior)
        {
            return;
        }
        // The tower grade becomes the launcher level, and skill 0's cooldown becomes the respawn
        // delay.
        m_barrackLaunchers[idx].init(m_data.nGrade, apply_random_offset(m_vStandByPos, idx), m_unitInfo.arrSkills[0].fCoolTime, this, idx);
    }

    public bool reset_stand_by_pos(Vector2 newPos)
    {
        // Only barrack towers move their point, and only when check_area accepts the new one.
        if(m_towerType != KgUnit.eTowerType.eTYPE_BARRACK)
        {
            return false;
        }

		if (check_area(newPos))
		{
			// newPos is battle-local; it is converted to world space and then into the tower's
			// local space for the flag marker.
			Vector2 vStandByPoint = KgGameLogic.instance().world_position(newPos);
			StartCoroutine(co_move_flag(transform.InverseTransformPoint(vStandByPoint)));
			on_change_stand_by_pos(new Vector3(newPos.x,newPos.y,0));
			return true;
		}

		return false;
    }
	
    private IEnumerator co_move_flag(Vector3 _pos)
    {
        yield return StartCoroutine(co_wait_for_time(0));
		
		GameObject flag = BundleManager.instance().instantiate_resource<GameObject>( "s_play" , "move_Flag" , "/Prefabs/" );
        flag.transform.SetParent(m_unit, false);
        flag.transform.localPosition = _pos;
        flag.SetActive(true);
		
        yield return new WaitForSeconds(1.0f);
		
        // Unity defers Destroy until the end of the frame, so the flag is detached first to leave
        // the unit's hierarchy at once.
        flag.transform.parent = null;
        Destroy(flag);
    }

    private void on_change_stand_by_pos(Vector3 vNewStandByPos)
    {
        if(m_towerType != KgUnit.eTowerType.eTYPE_BARRACK || null == m_barrackLaunchers)
        {
            return;
        }

        // Any pending reset is cancelled before the point is stored; each launcher then gets the
        // point plus its own index offset.
        on_cancel_reset_stand_by_pos();
        m_vStandByPos = vNewStandByPos;
        for (int i = 0; i < m_barrackLaunchers.Length; ++i)
        {
            m_barrackLaunchers[i].set_stand_by_pos(apply_random_offset(vNewStandByPos, i));
        }
    }

	protected override IEnumerator co_state_idle()
	{
		yield return StartCoroutine(co_wait_for_time());

		// Polls until monsters are found around the stand-by point, using skill 0's target set
		// "1".
		m_listTarget.Clear();

		get_target_monster(ref m_listTarget, m_unitInfo.arrSkills[0].targets["1"], m_vStandByPos);

		while( m_listTarget.Count == 0 ) 
		{
			yield return StartCoroutine(co_wait_for_time());

			get_target_monster(ref m_listTarget, m_unitInfo.arrSkills[0].targets["1"], m_vStandByPos);
		}

		// First pass: a taken slot whose target is still valid and within its warrior's move range
		// is kept, and that target is removed from the candidates so it is not handed out twice.
		// Every other taken slot is freed and counted.
		int removeCount = 0;
		Target removedTarget = null;
		for (int i = 0; i < m_assignedTargets.Length; ++i)
		{
			if (!m_availableTargets[i])
			{
				int warriorIndex = i % m_warriors.Length;
				if (Agent.is_valid(m_assignedTargets[i]) && Vector3.Distance(m_warriors[warriorIndex].transform.localPosition, m_assignedTargets[i].transform.localPosition) <= m_warriors[warriorIndex].m_data.stat.fMoveRange[0])
				{
					for (int n = m_listTarget.Count - 1; n >= 0; n--)
					{
						if (m_listTarget[n].m_agent == m_assignedTargets[i])
						{
							removedTarget = m_listTarget[n];
							m_listTarget.RemoveAt(n);
							break;
						}
					}
				}
				else
				{
					m_assignedTargets[i] = null;
					m_availableTargets[i] = true;
					removeCount++;
				}
			}
		}

		// If freeing slots left no candidates, the last kept target is put back so the freed
		// warriors can join it.
		if (removeCount > 0 && m_listTarget.Count == 0 && removedTarget != null)
		{
			m_listTarget.Add(removedTarget);
		}

		if (m_listTarget.Count > 0)
		{
			// Second pass: a slot is eligible if it is free or its warrior lacks a valid target.
			// If the next candidate is in range, the warrior takes it and the candidate advances;
			// otherwise the slot is freed again and the next slot tries the same candidate. The
			// pass stops at the first eligible slot after the candidates run out.
			int targetIndex = 0;
			int assignedIndex = 0;
			for (; assignedIndex < m_assignedTargets.Length; ++assignedIndex)
			{
				int warriorIndex = assignedIndex % m_warriors.Length;
				if (((m_warriors[warriorIndex] != null && !Agent.is_valid(m_warriors[warriorIndex].get_target())) || m_availableTargets[assignedIndex]) )
				{
					if (targetIndex >= m_listTarget.Count)
					{
						break;
					}
					else
					{
						m_availableTargets[assignedIndex] = false;
						m_assignedTargets[assignedIndex] = m_listTarget[targetIndex].m_agent;
						if (Agent.is_valid(m_warriors[warriorIndex]) && Vector3.Distance(m_warriors[warriorIndex].transform.localPosition, m_listTarget[targetIndex].m_agent.transform.localPosition) <= m_warriors[warriorIndex].m_data.stat.fMoveRange[0])
						{
							m_warriors[warriorIndex].set_target(m_listTarget[targetIndex].m_agent);
							++targetIndex;
						}
						else
						{
							m_availableTargets[assignedIndex] = true;
						}
					}
				}
			}

			// if warrior number is greater than targets, spread all across available warriors
			int ci = m_listTarget.Count - 1;
			// Third pass resumes where the second stopped and gives each remaining eligible slot
			// the last candidate, without marking it taken. With 3 warriors and targets A and B,
			// slots 0 and 1 get A and B, and slot 2 also gets B.
			for (; assignedIndex < m_assignedTargets.Length; ++assignedIndex)
			{
				int warriorIndex = assignedIndex % m_warriors.Length;
				if ((m_warriors[warriorIndex] != null && !Agent.is_valid(m_warriors[warriorIndex].get_target())) || m_availableTargets[assignedIndex])
				{
					m_assignedTargets[assignedIndex] = m_listTarget[ci].m_agent;
					if (Agent.is_valid(m_warriors[warriorIndex]) && Vector3.Distance(m_warriors[warriorIndex].transform.localPosition, m_listTarget[ci].m_agent.transform.localPosition) <= m_warriors[warriorIndex].m_data.stat.fMoveRange[0])
					{
						m_warriors[warriorIndex].set_target(m_listTarget[ci].m_agent);
					}
				}
			}			
		}

		// Waits 0.25 s of game-speed-scaled time, then restarts this state through the state
		// sequence instead of looping here.
		float curCoolTime = 0.25f;

		while( curCoolTime > 0.0f ) 
		{
			yield return StartCoroutine(co_wait_for_time());

			curCoolTime -= Time.deltaTime * KgGameLogic.get_game_speed();
		}

		m_stateSequence.new_state("idle", co_state_idle());
	}    

	private IEnumerator co_state_neutralized()
	{		
		// Never finishes on its own; it only waits each tick.
		while(true)
		{
			yield return StartCoroutine(co_wait_for_time());
		}
	}

    /// <summary>
    /// Yields once and does nothing else; the other _a_1 handlers below behave the same way.
    /// </summary>
    private IEnumerator bt1_a_1(object[] param)
    {
        yield return null;
    }

    private IEnumerator bt2_a_1(object[] param)
    {
        yield return null;
    }

    private IEnumerator bt3_a_1(object[] param)
    {
        yield return null;
    }

    private IEnumerator bt4_a_1(object[] param)
    {
        yield return null;
    }

    private IEnumerator bt5_a_1(object[] param)
    {
        yield return null;
    }

    // 회복
    private IEnumerator bt5_s1_1(object[] param)
    {
        // Repeats once per second until the game is over.
        _AgentSkill skill = (_AgentSkill)param[0];
        _FuncParam func = skill.funcs["bt5_s1_1"];
        float fHP = 0.0f;
        while (!KgGameLogic.s_isGameOver)
        {
            // The hp value is re-read each pass for the current skill level, clamped to the last
            // entry, and parsed with the invariant culture so a dot is always the decimal
            // separator.
            int param_idx = func.param["hp"].Length - 1;
            if (param_idx > skill.level) param_idx = skill.level;
            fHP = float.Parse(func.param["hp"][param_idx], System.Globalization.CultureInfo.InvariantCulture);

            // Targets are processed only when search_target returns false. Dead targets release
            // their attacker when the target is moving or kept, and the rest are healed.
            if (!search_target(ref skill))
            {
                for (int i = 0; i < skill.mainTarget.curTarget.Count; i++)
                {
                    Agent target = skill.mainTarget.curTarget[i];
                    if (target == null) continue;

                    if (target.is_dead())
                    {
                        if (skill.mainTarget.isMove || skill.mainTarget.isKeepTarget)
                            release_attacker(target);
                        continue;
                    }

                    // Only a successful add_hp refreshes the bar and shows a heal effect at the
                    // bar, which returns to the pool after 0.5 s.
                    if (target.add_hp(fHP))
                    {
                        target.update_hp();

                        GameObject heals = PrefabPool.instance().pop_unit("EFF_Heal", "prefab", "/Effect/");
                        heals.transform.SetParent(target.m_effect, false);
                        heals.transform.localPosition = target.m_progBG.localPosition;
                        heals.SetActive(true);
                        PrefabPool.instance().return_to_pool("EFF_Heal", heals, 0.5f);
                    }
                }
            }

            yield return StartCoroutine(co_wait_for_time(1.0f));
        }
    }

    private IEnumerator bt6_a_1(object[] param)
    {
        yield return null;
    }

    // 회귀
    private IEnumerator bt6_s1_1(object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        _FuncParam func = skill.funcs["bt6_s1_1"];        
        float fBack = 0.0f;
        // Every 5 s until the game is over, each valid target gets a roll against the rand
        // percentage.
        int rand = 10;

        while (!KgGameLogic.s_isGameOver)
        {
            int param_idx = func.param["back"].Length - 1;
            if (param_idx > skill.level) param_idx = skill.level;
            fBack = float.Parse(func.param["back"][param_idx], System.Globalization.CultureInfo.InvariantCulture);

            param_idx = func.param["rand"].Length - 1;
            if (param_idx > skill.level) param_idx = skill.level;
            rand = int.Parse(func.param["rand"][param_idx]);

            if (!search_target(ref skill) && skill.mainTarget.curTarget != null)
            {
                for (int i = 0; i < skill.mainTarget.curTarget.Count; i++)
                {
                    Agent target = skill.mainTarget.curTarget[i];

                    if (target == null) continue;

                    if ( !Agent.is_valid(target) )
                    {
                        if (skill.mainTarget.isMove || skill.mainTarget.isKeepTarget)
                            release_attacker(target);
                        continue;
                    }

                    // Random.Range with int arguments excludes the maximum, so n runs from 1 to
                    // 99, and rand 10 passes on 10 of those 99 values.
                    int n = UnityEngine.Random.Range(1, 100);
                    if (n <= rand)
                    {
                        // Targets are cast directly to MonProc, so only monsters may appear in
                        // this target list.
                        MonProc mon = (MonProc)target;
                        mon.on_go_back(fBack);
                    }
                }
            }

            yield return StartCoroutine(co_wait_for_time(5.0f));
        }
    }

    /// <summary>
    /// Filled in OnEnable and emptied in OnDisable, for non-simulated towers only.
    /// </summary>
    public static List<BarrackTower>    s_listBarrackTower = new List<BarrackTower>();
}
