/*
 * Tower agent that attacks through its launchers and runs per-skill coroutines. init_data loads
 * tower data by key and applies "Magic" upgrade buffs, either to the whole tower or per skill. It
 * sums cooldown bonuses from "MagicCooltime", beam-tick bonuses from "MagicA" and target-speed
 * bonuses from "MagicTarget", then sets the squared attack-area radii. init picks a standby point
 * on the nearest path and starts the tower, after a build delay unless that is skipped. A state
 * sequence then alternates idle, which waits for a target, with attack, which fires, plays a
 * motion and arms the cooldown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class MagicTower : Agent
{
	/// <summary>
	/// Holds the non-simulated magic towers that are enabled; OnEnable adds each and OnDisable
	/// removes it.
	/// </summary>
	static public List<MagicTower>	s_listMagicTower = new List<MagicTower>();

	[HideInInspector] public _TowerData m_data;
	public int[] m_curSkillLevel { get; set; }

	/// <summary>
	/// Flat seconds added to every skill cooldown. m_cooltimeP is a fraction of the base cooldown.
	/// </summary>
	float		m_cooltimeA;
	float		m_cooltimeP;
	/// <summary>
	/// Summed from "MagicA" entries. BltMagic adds both values to its beam tick interval.
	/// </summary>
	[HideInInspector] public float		m_cooltimeTypeAA;
	[HideInInspector] public float		m_cooltimeTypeAP;
	/// <summary>
	/// Summed from "MagicTarget" entries. The duration keeps the last listed value rather than a
	/// sum.
	/// </summary>
	[HideInInspector] public float		m_targetSpeedA;
	[HideInInspector] public float		m_targetSpeedP;
	[HideInInspector] public float		m_targetSpeedDuration;
	
	void OnEnable()
	{
		// Simulated towers only enable the unit and stay out of the tower lists.
		if (m_isSimulate)
		{
			enable_unit();
		}
		else
		{
			s_listTower.Add(this);
			s_listMagicTower.Add(this);
			enable_agent(false);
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
			disable_agent();
			s_listTower.Remove(this);
			s_listMagicTower.Remove(this);
		}
	}

	public override Vector3 get_base_pos()
	{
		return transform.localPosition;
	}

	public override void init_data(string strKey, bool _simulate = false)
	{
		// set datas
		m_strDataKey = strKey;
		m_data = TowerInfoLoader.instance().get_data(strKey);

		m_unitStat = m_data.stat;

		// m_curData is copied from the level stats before any rates are applied. The rates are
		// applied further down, so their effect depends on this order.
		m_unitStat.copy_data(ref m_curData, m_nLevel);

		m_unitInfo = m_data.info;
		m_unitInfo.reset_data(m_nLevel);

		m_grade = m_data.nGrade;

		m_curRate.clear();
		m_skillBuff.Clear();
		if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("Magic"))
		{
			List<_UpgradeBuff> listBuff = KgGameLogic.instance().m_dicUpgradeBuff["Magic"];
			for (int n = 0; n < listBuff.Count; n++)
			{
				// A negative skill id applies the buff to the whole tower. Any other id goes into
				// a per-skill rate keyed by that id.
				if (listBuff[n].skill < 0)
				{
					m_curRate.update_buff(listBuff[n], strKey);
				}
				else
				{
					if (!m_skillBuff.ContainsKey(listBuff[n].skill))
					{
						m_skillBuff[listBuff[n].skill] = new _UnitCurStatRate();
					}
					m_skillBuff[listBuff[n].skill].update_buff(listBuff[n], strKey);
				}
			}
		}
		m_curData.update_rate(m_curRate);

		// cooltimeA // cooltimeP
		m_cooltimeA = 0;
		m_cooltimeP = 0;
		if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("MagicCooltime"))
		{
			List<_UpgradeBuff> listBuff = KgGameLogic.instance().m_dicUpgradeBuff["MagicCooltime"];
			for (int n = 0; n < listBuff.Count; n++)
			{
				if (listBuff[n].dicStat.ContainsKey("cooltime"))
				{
					// Only the first value of each entry is read. An entry holding both keys
					// counts only "cooltime".
					m_cooltimeA += float.Parse(listBuff[n].dicStat["cooltime"][0], System.Globalization.CultureInfo.InvariantCulture);
				}
				else if (listBuff[n].dicStat.ContainsKey("cooltime_p"))
				{
					// Percent values become fractions, so "20" gives 0.2.
					m_cooltimeP += float.Parse(listBuff[n].dicStat["cooltime_p"][0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
				}
			}
		}

		// cooltimeTypeA // cooltimeTypeP
		m_cooltimeTypeAA = 0;
		m_cooltimeTypeAP = 0;
		if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("MagicA"))
		{
			List<_UpgradeBuff> listBuff = KgGameLogic.instance().m_dicUpgradeBuff["MagicA"];
			for (int n = 0; n < listBuff.Count; n++)
			{
				if (listBuff[n].dicStat.ContainsKey("cooltime"))
				{
					m_cooltimeTypeAA += float.Parse(listBuff[n].dicStat["cooltime"][0], System.Globalization.CultureInfo.InvariantCulture);
				}
				else if (listBuff[n].dicStat.ContainsKey("cooltime_p"))
				{
					m_cooltimeTypeAP += float.Parse(listBuff[n].dicStat["cooltime_p"][0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
				}
			}
		}

		m_targetSpeedA = 0;
		m_targetSpeedP = 0;
		m_targetSpeedDuration = 0;
		if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("MagicTarget"))
		{
			List<_UpgradeBuff> listBuff = KgGameLogic.instance().m_dicUpgradeBuff["MagicTarget"];
			for (int n = 0; n < listBuff.Count; n++)
			{
				if(listBuff[n].dicStat.ContainsKey("speed"))
				{
					m_targetSpeedA += float.Parse(listBuff[n].dicStat["speed"][0], System.Globalization.CultureInfo.InvariantCulture);
				}
				else if(listBuff[n].dicStat.ContainsKey("speed_p"))
				{
					m_targetSpeedP += float.Parse(listBuff[n].dicStat["speed_p"][0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
				}
				if(listBuff[n].dicStat.ContainsKey("duration"))
				{
					m_targetSpeedDuration = float.Parse(listBuff[n].dicStat["duration"][0], System.Globalization.CultureInfo.InvariantCulture);
				}
			}
		}

		//	set attack range
		_TargetParam targetParam = m_data.info.arrSkills[0].mainTarget;
		// Range comes from the first skill's per-level list, clamped to its last entry.
		int nTargetIdx = targetParam.fRx.Length - 1;
		if (nTargetIdx > m_nLevel)
		{
			nTargetIdx = m_nLevel;
		}

		m_areaXrp = targetParam.fRx[nTargetIdx];

		// Percent first, then flat. For example, base 200, fAttackRangeP 0.1 and fAttackRange 20
		// give 240, and the y radius is 180.
		m_areaXrp += m_areaXrp * m_curRate.fAttackRangeP;
		m_areaXrp += m_curRate.fAttackRange;
		m_areaYrp = m_areaXrp * 0.75F;

		RectTransform area = (RectTransform)transform.Find("imgArea").transform;
		// The area image is scaled at radius/200, so 240 gives 1.2.
		area.localScale = new Vector3(m_areaXrp / 200, m_areaXrp / 200, 0);

		// From here both radii are stored squared, so 240 is held as 57600.
		m_areaXrp *= m_areaXrp;
		m_areaYrp *= m_areaYrp;

		if (_simulate)
		{
			m_meshUnit.sortingLayerName = "Effect";
			m_meshUnit.sortingOrder = 100;
		}
		else
		{
			// Lower towers get a higher order and draw on top: y 100 gives 380, and the front
			// canvas goes 10 above that.
			m_meshUnit.sortingOrder = 480 - (int)(transform.localPosition.y + 0.5f);
			if (null != m_front)
			{
				Canvas canvas = m_front.GetComponent<Canvas>();
				canvas.sortingOrder = 480 - (int)(transform.localPosition.y + 0.5f) + 10;
				m_front.localPosition = Vector3.zero;
			}
		}
	}

	public void init(string strKey, Vector3 vStandByPos, Button site, int idSite, bool isSkipBuildTime)
	{
		m_unitType = E_UNIT_TYPE.TOWER;
		m_btnSite = site;
		m_idSite = idSite;
		init_data(strKey);
		// A zero standby position means the tower searches every path for the nearest point. With
		// no paths, standby stays at the origin.
		if (vStandByPos.Equals(Vector3.zero))
		{
			float fDist = 100000.0f;
			int nCount = AMap.instance().max_path();
			Vector2 ptLastStanby = Vector2.zero;
			for (int n = 0; n < nCount; n++)
			{
				Vector2 ptClosestPos = calculate_closest_point_through_path(transform.localPosition, AMap.instance().get_path_points(n));
				float fDist2 = Vector2.Distance(transform.localPosition, ptClosestPos);
				if (fDist > fDist2)
				{
					fDist = fDist2;
					ptLastStanby = ptClosestPos;
				}
			}

			m_vStandByPos = new Vector3(ptLastStanby.x, ptLastStanby.y, 0.0f);
		}
		else
		{
			m_vStandByPos = vStandByPos;
		}
		// The tower button stays disabled until on_start re-enables it.
		m_btnTower.interactable = false;

		transform.Find("imgArea").gameObject.SetActive(false);
		if (isSkipBuildTime)
		{
			gameObject.SetActive(true);
			on_start();
		}
		else
		{
			// After 0.3 s the site's "Par_Site" child is hidden and the tower shown. The 1.0 s
			// call below plays the build sound, returns the smoke and starts the tower. Both calls
			// carry m_tagTween and follow game speed.
			DOVirtual.DelayedCall(0.3f, () => {
				Transform siteTemp = m_btnSite.transform.Find("Par_Site");
				if (null != siteTemp)
				{
					siteTemp.gameObject.SetActive(false);
				}
				gameObject.SetActive(true);
			})
				.SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();

			GameObject	fxBuildSmoke = PrefabPool.instance().pop_unit("Eff_Build", "tower");
			fxBuildSmoke.transform.position = new Vector2(transform.position.x, transform.position.y + 16);
			fxBuildSmoke.SetActive(true);

			DOVirtual.DelayedCall(1.0f, () => {
				SoundPool.instance().play_sound("tower_build_4", null);
				PrefabPool.instance().return_to_pool("Eff_Build", fxBuildSmoke, 1.0f);
				on_start();
			})
				.SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();
		}
	}

	protected void on_start()
	{
		for (int n = 0; n < m_launchers.Length; n++)
		{
			// Launchers are initialised with the grade before the passives and the state machine
			// start.
			m_launchers[n].init(m_grade);
		}
		init_passive();

		start_state();      // 상태 천이 초기화

		m_btnTower.interactable = true;
	}
	
	protected	override IEnumerator	co_state_idle()
	{
		yield return StartCoroutine(co_wait_for_time(0.0f, false));

		set_ani(m_idle, true);
		int skillId = get_next_skill_id();
		// A negative id falls back to skill 0.
		if (skillId < 0)
		{
			skillId = 0;
		}
		_AgentSkill skill = m_unitInfo.arrSkills[skillId];
		// search_target returns true while no usable target exists, so idle keeps waiting here.
		while (search_target(ref skill))
		{
			yield return StartCoroutine(co_wait_for_time(0.0f, false));
		}
		pop_next_skill_id();

		// The critical roll is made once per attack and stored on the skill.
		skill.isCritical = (m_rand.rand() <= m_curData.fCriticalRate);

		m_stateSequence.new_state("attack", co_state_attack(skill));
	}
	
	protected override	IEnumerator	co_state_attack(_AgentSkill skill, bool isMoveToStandByPos = false, string stateName = "attack")
	{
		yield return StartCoroutine(co_wait_for_time(0.0f, false));

		// Attack holds until the previous cooldown tween clears m_isCoolTime.
		while (m_isCoolTime)
		{
			yield return StartCoroutine(co_wait_for_time(0.0f, false));
		}

		if (skill.launcher != null)
		{
			StartCoroutine(co_fire_magic(skill));
		}
		else if (skill.execFunc != null)
		{
			StartCoroutine(co_execute_func(skill));
		}

		if (skill.motion.Length > 0)
		{
			int aniIndex = UnityEngine.Random.Range(0, skill.motion.Length-1);
			string motion = skill.motion[aniIndex];
			var ani = m_skeletonUnit.skeletonDataAsset.GetSkeletonData (true).FindAnimation(motion);
			ani.m_skill = skill;
			// Beam and fall motions loop until the first launcher's bullet reports stopped. Other
			// motions play twice, then idle, and the wait covers both plays.
			if (skill.launcher == "magic_beam" || skill.launcher == "magic_fall")
			{
				m_skeletonUnit.state.SetAnimation(0, motion, true);
				yield return StartCoroutine(co_wait_for_time(ani.duration, false));

				while (!m_launchers[0].m_bullet.m_isStoped)
				{
					yield return StartCoroutine(co_wait_for_time(0.0f, false));
				}

				m_skeletonUnit.state.SetAnimation(0, m_idle, true);
			}
			else
			{
				m_skeletonUnit.state.SetAnimation(0, motion, false);
				m_skeletonUnit.state.AddAnimation(0, motion, false, 0);
				m_skeletonUnit.state.AddAnimation(0, m_idle, true, 0);
				yield return StartCoroutine(co_wait_for_time(ani.duration * 2, false));
			}
		}

		if (null != m_tweenCoolTime)
		{
			// Any running cooldown tween is killed, so only one clears the flag.
			m_tweenCoolTime.Kill (false);
		}
		m_isCoolTime = true;
		// Cooldown = base + base×P + A. For example, base 2 s, P 0.1 and A 0.5 give 2.7 s of game
		// time.
		m_tweenCoolTime = DOVirtual.DelayedCall(skill.fCoolTime + skill.fCoolTime * m_cooltimeP + m_cooltimeA, () => {
			m_isCoolTime = false; }
		)
			.OnComplete(() => { m_tweenCoolTime = null; });
		m_tweenCoolTime.timeScale = KgGameLogic.get_game_speed();

		m_stateSequence.new_state("idle", co_state_idle());
	}

	/// <summary>
	/// Waits forever without acting, which keeps the tower inert while this state runs.
	/// </summary>
	IEnumerator	co_state_neutralized()
	{
		while (true)
		{
			yield return StartCoroutine(co_wait_for_time(0.0f, false));
		}
	}

	IEnumerator	co_fire_magic(_AgentSkill skill)
	{
		// After the skill's execute delay, each launcher fires at every current target, with
		// fBltGapTime between launchers.
		yield return StartCoroutine(co_wait_for_time(skill.fExecuteDelay, false));

		Agent target = null;
		for (int n = 0; n < m_launchers.Length; n++)
		{
			for (int m = 0; m < skill.mainTarget.curTarget.Count; m++)
			{
				target = skill.mainTarget.curTarget[m];
				if (null == target)
				{
					continue;
				}
				// A target that is dead, unattackable or out of the area is released when the
				// skill moves or keeps targets. Multi-target skills skip it; single-target skills
				// search again and use the first result.
				if((target.is_dead() || target.m_isUnAttackable || !check_area(target.transform.localPosition)))
				{
					if(skill.mainTarget.isMove || skill.mainTarget.isKeepTarget)
					{
						release_attacker(target);
					}
					
					if(skill.mainTarget.nCount[0] > 1)
					{
						continue;
					}
					else
					{
						if (search_target(ref skill))
						{
							continue;
						}
						target = skill.mainTarget.curTarget[0];
					}
				}

				if(Globals.instance().soundOn)
				{
					if(null != m_audioSource && null != m_audioClip && m_audioClip.Length > 0)
					{
						m_audioSource.PlayOneShot(m_audioClip[0]);
					}
				}

				m_launchers[n].fire((Agent)target, ref skill, target.transform.localPosition, 0);
			}
			yield return StartCoroutine(co_wait_for_time(m_data.fBltGapTime, false));
		}
	}

	/// <summary>
	/// Fires the skill passed in param[0] through co_fire_magic.
	/// </summary>
	IEnumerator mt1_a_1(object[] param)
	{
		_AgentSkill skill = (_AgentSkill)param[0];
		yield return StartCoroutine(co_fire_magic(skill));
	}

	IEnumerator mt2_a_1(object[] param)
	{
		_AgentSkill skill = (_AgentSkill)param[0];

		yield return StartCoroutine(co_fire_magic(skill));
	}

	IEnumerator mt3_a_1(object[] param)
	{
		_AgentSkill skill = (_AgentSkill)param[0];

		yield return StartCoroutine(co_fire_magic(skill));
	}

	IEnumerator mt4_a_1(object[] param)
	{
		_AgentSkill skill = (_AgentSkill)param[0];
		yield return StartCoroutine(co_fire_magic(skill));
	}

	IEnumerator mt5_a_1(object[] param)
	{
		_AgentSkill skill = (_AgentSkill)param[0];
		yield return StartCoroutine(co_fire_magic(skill));
	}

	IEnumerator mt5_s1_1(object[] param)
	{
		_AgentSkill skill = (_AgentSkill)param[0];

		_FuncParam func = skill.funcs["mt5_s1_1"];
		float fHP = 0;

		// Every 1 s until game over, this heals each living current target by the level's "hp_p"
		// percent, so "20" gives 0.2. The effect shows only when add_hp_p reports success.
		while(!KgGameLogic.s_isGameOver)
		{
			int idx = func.param["hp_p"].Length-1;
			if(idx > skill.level)
			{
				idx = skill.level;
			}
			fHP = float.Parse(func.param["hp_p"][idx], System.Globalization.CultureInfo.InvariantCulture) / 100.0f;

			Agent target;
			if(!search_target(ref skill))
			{
				for(int n=0; n<skill.mainTarget.curTarget.Count; n++)
				{
					target = skill.mainTarget.curTarget[n];
					if (null == target)
					{
						continue;
					}
					if(target.is_dead())
					{
						if(skill.mainTarget.isMove || skill.mainTarget.isKeepTarget)
						{
							release_attacker(target);
						}
					}
					else if(target.add_hp_p(fHP))
					{
						// 성공시 이팩트
						target.update_hp(KgUnit.eTowerType.eTYPE_NONE, null);
						
						GameObject	fx = PrefabPool.instance().pop_unit("EFF_Heal", "prefab", "/Effect/");
						fx.transform.SetParent(target.m_effect, false);
						fx.transform.localPosition = target.m_progBG.localPosition;
						fx.SetActive(true);
						
						PrefabPool.instance().return_to_pool("EFF_Heal", fx, 0.5f);
					}
				}	
			}

			yield return StartCoroutine(co_wait_for_time(1.0f, false));
		}
	}

	IEnumerator mt6_a_1(object[] param)
	{
		_AgentSkill skill = (_AgentSkill)param[0];
		yield return StartCoroutine(co_fire_magic(skill));
	}

	IEnumerator mt6_s1_1(object[] param)
	{
		_AgentSkill skill = (_AgentSkill)param[0];
		
		_FuncParam func = skill.funcs["mt6_s1_1"];
		float fBack = 0;
		int	nRand = 10;
		
		// Every 5 s until game over, each living current target is pushed back by "back".
		// Random.Range(1,100) yields 1 to 99, so a "rand" of 10 gives a 10-in-99 chance.
		while(!KgGameLogic.s_isGameOver)
		{
			int idx = func.param["back"].Length-1;
			if(idx > skill.level)
			{
				idx = skill.level;
			}
			fBack = float.Parse(func.param["back"][idx], System.Globalization.CultureInfo.InvariantCulture);

			idx = func.param["rand"].Length-1;
			if(idx > skill.level)
			{
				idx = skill.level;
			}
			nRand = int.Parse(func.param["rand"][idx]);

			if(!search_target(ref skill) && null != skill.mainTarget.curTarget)
			{
				for(int n=0; n<skill.mainTarget.curTarget.Count; n++)
				{
					Agent target = skill.mainTarget.curTarget[n];
					if (null == target)
					{
						continue;
					}
					if(target.is_dead())
					{
						if(skill.mainTarget.isMove || skill.mainTarget.isKeepTarget)
						{
							release_attacker(target);
						}
					}
					else if(UnityEngine.Random.Range(1, 100) <= nRand)
					{
						MonProc mon = (MonProc)target;
						mon.on_go_back(fBack);
					}
				}	
			}
			
			yield return StartCoroutine(co_wait_for_time(5.0f, false));
		}
	}
}
