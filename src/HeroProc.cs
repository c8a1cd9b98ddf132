using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

/// <summary>
/// A hero in battle (side 0). It fights like a soldier around its post, but the player moves the
/// post: a tapped point is reached along the hero path (AStar over AMap). It gains levels from the
/// monsters killed near it, has one active skill the player fires (on a tapped point when the skill
/// is a touch skill), and when it falls it gets up again at its post after a while.
/// </summary>
public class HeroProc : WarriorProc
{
	public static List<GameObject> s_listHero = new List<GameObject>();	//<! 전장에 나온 영웅

	public SkeletonAnimation m_skeletonSelect;	//<! 선택 표시
	[HideInInspector] public Button m_btnUI;			//<! 영웅 버튼
	[HideInInspector] public Button m_btnActiveUI;		//<! 액티브 스킬 버튼
	[HideInInspector] public Text m_textLevel;

	private const string c_strWalk = "walk";
	/// <summary>
	/// Seconds a fallen hero lies before it gets up, unless its info gives revive_time.
	/// </summary>
	private const float c_fReviveTime = 10.0f;

	void OnDisable()
	{
		disable_agent();

		s_listWarriors.Remove(this);
		s_listAlly.Remove(this);
		s_listHero.Remove(gameObject);
	}

	/// <summary>
	/// Puts the hero on its post at _pos with the growth of its level in the hero room (_growthLevel).
	/// </summary>
	public void init(Vector3 _pos, _Fighter _data, int _growthLevel)
	{
		m_nGrowthLevel = _growthLevel;
		transform.localPosition = _pos;

		base.init(null, _pos, null, m_posIndex, _data.id, 0.0f);
		m_unitType = E_UNIT_TYPE.HERO;

		s_listHero.Remove(gameObject);
		s_listHero.Add(gameObject);
	}

	public override void init_data(string strKey, bool _simulate = false)
	{
		base.init_data(strKey, _simulate);
		add_body_growth();
	}

	public void set_select_effect(bool _select)
	{
		if (null != m_skeletonSelect)
		{
			m_skeletonSelect.gameObject.SetActive(_select);
		}
	}

	/// <summary>
	/// Leaves its fight and walks the hero path to the new post.
	/// </summary>
	public override void move_to_stand_by_pos(Vector3 vStandByPos)
	{
		if (is_dead())
		{
			return;
		}

		vStandByPos.z = transform.localPosition.z;
		m_vStandByPos = vStandByPos;

		if (null != m_target)
		{
			m_target.release_attacker(this);
			release_attacker(m_target);
		}

		m_stateSequence.new_state("move", co_state_move(find_path(transform.localPosition, vStandByPos)));
	}

	/// <summary>
	/// Fires the active skill. A touch skill lands on _vPos, which must be on a road, and hits what
	/// is there; any other skill needs targets around the hero. False when it cannot be used now.
	/// </summary>
	public bool active_skill(Vector2 _vPos)
	{
		if (is_dead() || m_isNeutralized || null == m_unitInfo.arrSkills)
		{
			return false;
		}

		int nSkill = m_unitInfo.activeSkill;
		if (nSkill < 0 || nSkill >= m_unitInfo.arrSkills.Length)
		{
			return false;
		}

		_AgentSkill skill = m_unitInfo.arrSkills[nSkill];
		Vector3 vPos = _vPos;

		if (m_unitInfo.activeTouch)
		{
			if (AMap.instance().get_available_hero_path(vPos) < 0)
			{
				return false;
			}

			get_touch_target(ref skill, vPos);
		}
		else
		{
			if (null == skill.mainTarget.type || search_target(ref skill))
			{
				return false;
			}

			vPos = transform.localPosition;
		}

		skill.isCritical = m_rand.rand() <= m_curData.fCriticalRate;

		// The cast is not cut short by the fight around it.
		m_stateSequence.new_state("active", co_state_active(skill, vPos), null, false, false);
		return true;
	}

	/// <summary>
	/// Heroes level up in battle from the exp of the kills near them.
	/// </summary>
	public override void _update_exp(int _giveExp)
	{
		bool isLevelUp = false;
		while (m_nLevel < s_expLevel.Length && m_nExp >= s_expLevel[m_nLevel])
		{
			++m_nLevel;
			isLevelUp = true;
		}

		if (false == isLevelUp)
		{
			return;
		}

		m_unitStat.copy_data(ref m_curData, m_nLevel);
		m_fMaxHp = m_curData.fHp;
		m_fHp = m_fMaxHp;
		update_hp();

		update_level_text();
	}

	public override void _dead()
	{
		base._dead();

		set_select_effect(false);

		if (null != m_btnUI)
		{
			m_btnUI.interactable = false;
		}

		if (null != m_btnActiveUI)
		{
			m_btnActiveUI.interactable = false;
		}
	}

	/// <summary>
	/// A hero is not released when it falls: it lies there and gets up again.
	/// </summary>
	protected override void _co_dead(float _wait)
	{
		_wait = _wait + set_ani("death");

		if (Globals.instance().soundOn == true && null != m_audioSource && m_audioClip.Length > 1 && null != m_audioClip[0])
		{
			m_audioSource.PlayOneShot(m_audioClip[0]);
		}

		float fRevive = c_fReviveTime;
		if (null != m_unitInfo.dicInfo && m_unitInfo.dicInfo.ContainsKey("revive_time"))
		{
			fRevive = float.Parse(m_unitInfo.dicInfo["revive_time"], System.Globalization.CultureInfo.InvariantCulture);
		}

		StartCoroutine(co_revive(_wait + fRevive));
	}

	private IEnumerator co_revive(float _wait)
	{
		yield return StartCoroutine(co_wait_for_time(_wait, true));

		// Level and exp stay as they were.
		enable_agent(true);

		m_fMaxHp = m_curData.fHp;
		m_fHp = m_fMaxHp;
		update_hp();

		s_listWarriors.Add(this);
		s_listAlly.Add(this);

		init_passive();

		m_stateSequence.new_state("revive", co_state_revive());
		start_state();

		if (null != m_btnUI)
		{
			m_btnUI.interactable = true;

			// The active button comes back only when its cool time ran out meanwhile.
			Transform trProg = m_btnUI.transform.Find("imgProg");
			Image imgProg = (null != trProg) ? trProg.GetComponent<Image>() : null;
			if (null != m_btnActiveUI && (null == imgProg || imgProg.fillAmount <= Mathf.Epsilon))
			{
				m_btnActiveUI.interactable = true;
			}
		}
	}

	/*
	 * Sequence State
	 */
	private IEnumerator co_state_revive()
	{
		yield return StartCoroutine(co_wait_for_time(0.0f));
		yield return StartCoroutine(co_wait_for_time(set_ani("revive")));

		m_stateSequence.new_state("idle", co_state_idle());
	}

	private IEnumerator co_state_move(Vector3[] _path)
	{
		yield return StartCoroutine(co_wait_for_time(0.0f));

		set_ani(c_strWalk, true);

		for (int i = 0; i < _path.Length; ++i)
		{
			Vector3 vTo = _path[i];
			vTo.z = transform.localPosition.z;

			while (Vector3.Distance(transform.localPosition, vTo) > 0.5f)
			{
				transform.localPosition = step_towards(vTo, get_move_speed() * Time.deltaTime);
				update_dir();

				yield return StartCoroutine(co_wait_for_time(0.0f));
			}
		}

		set_ani(m_idle, true);

		m_stateSequence.new_state("idle", co_state_idle());
	}

	private IEnumerator co_state_active(_AgentSkill skill, Vector3 _vPos)
	{
		yield return StartCoroutine(co_wait_for_time(0.0f));

		set_direction(transform.localPosition.x, _vPos.x);

		string strMotion = "skill";
		if (null != skill.motion && skill.motion.Length > 0)
		{
			strMotion = skill.motion[UnityEngine.Random.Range(0, skill.motion.Length)];
		}

		float fDuration = play_ani(strMotion, ref skill);

		// co_execute_func waits the execute delay itself.
		if (false == string.IsNullOrEmpty(skill.execFunc))
		{
			yield return StartCoroutine(co_execute_func(skill));
		}
		else
		{
			yield return StartCoroutine(co_wait_for_time(skill.fExecuteDelay));
			hit_active(ref skill);
		}

		if (fDuration > skill.fExecuteDelay)
		{
			yield return StartCoroutine(co_wait_for_time(fDuration - skill.fExecuteDelay));
		}

		m_stateSequence.new_state("idle", co_state_idle());
	}

	/*
	 * Skill Functions (called by name from the skill's exec)
	 */

	/// <summary>
	/// Galian's strike: each target of the skill takes the exec func under the eff_h1_s2 flash.
	/// </summary>
	private IEnumerator h1_s2_1(object[] param)
	{
		_AgentSkill skill = (_AgentSkill)param[0];
		if (null == skill.funcs || false == skill.funcs.ContainsKey(skill.execFunc))
		{
			yield break;
		}

		// Fired as a passive, it has not looked for targets yet.
		if (null == skill.mainTarget.curTarget && (null == skill.mainTarget.type || search_target(ref skill)))
		{
			yield break;
		}

		_FuncParam func = skill.funcs[skill.execFunc];
		List<Agent> listTarget = skill.mainTarget.curTarget;
		for (int i = 0; null != listTarget && i < listTarget.Count; ++i)
		{
			Agent target = listTarget[i];
			if (false == is_valid(target))
			{
				continue;
			}

			GameObject fx = PrefabPool.instance().pop_unit("eff_h1_s2", "prefab", "/Skill/");
			fx.transform.SetParent(target.m_effect, false);
			fx.transform.localPosition = target.get_damage_pos();
			fx.SetActive(true);
			PrefabPool.instance().return_to_pool("eff_h1_s2", fx, 1.0f);

			calc_damage(ref func, target, false, skill.growth, 1.0f, skill.isCritical);
		}

		yield return null;
	}

	/// <summary>
	/// Kaila's trap: thrown onto the tapped point (or the first target), it waits there for the
	/// monsters that its own data (the exec func's avatar) names.
	/// </summary>
	private IEnumerator h2_s1_1(object[] param)
	{
		_AgentSkill skill = (_AgentSkill)param[0];
		if (null == skill.funcs || false == skill.funcs.ContainsKey(skill.execFunc) || false == skill.funcs[skill.execFunc].param.ContainsKey("avatar"))
		{
			yield break;
		}

		Vector3 vTo;
		if (null != skill.mainTarget.curPos && skill.mainTarget.curPos.Count > 0)
		{
			vTo = skill.mainTarget.curPos[0];
		}
		else if (null != skill.mainTarget.curTarget && skill.mainTarget.curTarget.Count > 0 && is_valid(skill.mainTarget.curTarget[0]))
		{
			vTo = skill.mainTarget.curTarget[0].transform.localPosition;
		}
		else
		{
			yield break;
		}

		BltTrap trap = PrefabPool.instance().pop_unit("blt_Trap", "prefab", "/Bullet/").GetComponent<BltTrap>();
		trap.m_parent = this;
		trap.fire(ref skill, skill.funcs[skill.execFunc].param["avatar"][0], m_nLevel, transform.localPosition, vTo);

		yield return null;
	}

	/// <summary>
	/// An active skill with no exec: a launcher shoots each target, any other hits them with the
	/// func its bullet names.
	/// </summary>
	private void hit_active(ref _AgentSkill skill)
	{
		if (null == skill.bullet)
		{
			skill.bullet = string.Empty;
		}

		if (null != skill.launcher && null != m_launchers && m_launchers.Length > 0)
		{
			List<Agent> listTarget = skill.mainTarget.curTarget;
			for (int i = 0; null != listTarget && i < listTarget.Count; ++i)
			{
				if (is_valid(listTarget[i]))
				{
					m_launchers[0].fire(listTarget[i], ref skill, listTarget[i].transform.localPosition);
				}
			}
		}
		else
		{
			fn_melee(ref skill, skill.bullet);
		}
	}

	/// <summary>
	/// The monsters in the skill's area around the tapped point, up to its count.
	/// </summary>
	private int get_touch_target(ref _AgentSkill skill, Vector3 _vPos)
	{
		skill.init();
		skill.mainTarget.curTarget = new List<Agent>();
		skill.mainTarget.curPos = new List<Vector3>();
		skill.mainTarget.curPos.Add(_vPos);

		if (null == skill.mainTarget.type || null == skill.mainTarget.fRx || null == skill.mainTarget.nCount)
		{
			return 0;
		}

		List<Target> listTarget = new List<Target>();
		get_target_monster(ref listTarget, skill.mainTarget, _vPos);

		int idx = skill.mainTarget.nCount.Length - 1;
		if (idx > m_nLevel)
		{
			idx = m_nLevel;
		}

		int cntTarget = skill.mainTarget.nCount[idx];
		for (int i = 0; i < listTarget.Count && i < cntTarget; ++i)
		{
			skill.mainTarget.curTarget.Add(listTarget[i].m_agent);
		}

		return skill.mainTarget.curTarget.Count;
	}

	/// <summary>
	/// The way along the hero path from _from to _to. A point off the path is still reached from
	/// the path point nearest to it; with no path at all the hero walks straight.
	/// </summary>
	private Vector3[] find_path(Vector3 _from, Vector3 _to)
	{
		AStar astar = GetComponent<AStar>();
		AStarNode node = null;

		if (null != astar && null != AMap.instance().m_aHeroPath && AMap.instance().m_aHeroPath.Length > 0)
		{
			node = astar.find_path(_from, _to);
			if (null == node)
			{
				node = astar.find_path(_from, _to, true);
			}
		}

		if (null == node)
		{
			return new Vector3[] { _to };
		}

		return astar.get_path(node);
	}

	private Vector3 step_towards(Vector3 _pos, float _step)
	{
		float fDistance = Vector3.Distance(transform.localPosition, _pos);
		if (fDistance <= _step)
		{
			return _pos;
		}

		return Vector3.Lerp(transform.localPosition, _pos, _step / fDistance);
	}

	private void update_level_text()
	{
		if (null != m_textLevel)
		{
			m_textLevel.text = (m_nLevel + 1).ToString();
		}
	}
}
