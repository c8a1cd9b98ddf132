using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// A soldier (side 0). A barrack launcher sends it from the barrack door to its stand-by point;
/// there it takes on the monsters its skill finds or its tower hands it, walks up beside them to
/// strike, and goes back to its post when they are gone. When it dies its launcher sends the next.
/// </summary>
public class WarriorProc : Agent
{
	public static List<WarriorProc> s_listWarriors = new List<WarriorProc>();	//<! 살아있는 병사

	[HideInInspector] public _Fighter m_data;
	/// <summary>
	/// Which of the Agent.s_posY spots beside its target it stands on, so soldiers sharing a target
	/// do not stand on one another.
	/// </summary>
	[HideInInspector] public int m_posIndex;

	protected BarrackLauncher m_launcher;

	private const string c_strWalk = "walk";
	/// <summary>
	/// How near a melee skill's target must be to be hit.
	/// </summary>
	private const float c_fMeleeReach = 80.0f;

	void OnEnable()
	{
		enable_agent(false);
	}

	void OnDisable()
	{
		disable_agent();

		s_listWarriors.Remove(this);
		s_listAlly.Remove(this);
	}

	/// <summary>
	/// Sends the soldier from its launcher along _points to _vStandByPos after _delay. A soldier
	/// handed over from the barrack it replaces (_prevWarrior) starts where that one stands and keeps
	/// its target.
	/// </summary>
	public void init(BarrackLauncher _launcher, Vector3 _vStandByPos, Vector3[] _points, int _posIndex, string _strKey, float _delay, WarriorProc _prevWarrior = null, Agent _prevTarget = null)
	{
		m_launcher = _launcher;
		m_posIndex = _posIndex;
		m_side = 0;
		m_unitType = E_UNIT_TYPE.WARRIOR;
		m_vStandByPos = _vStandByPos;

		init_data(_strKey);

		bool isHandOver = is_valid(_prevWarrior);
		if (isHandOver)
		{
			transform.localPosition = _prevWarrior.transform.localPosition;
		}
		else if (null != _launcher)
		{
			transform.localPosition = (Vector3)KgGameLogic.instance().local_position(_launcher.transform.position);
		}
		m_vOldPos = transform.localPosition;

		gameObject.SetActive(true);

		m_fMaxHp = m_curData.fHp;
		m_fHp = m_fMaxHp;

		s_listWarriors.Add(this);
		s_listAlly.Add(this);

		BarrackTower tower = get_parent_tower() as BarrackTower;
		if (null != tower)
		{
			int idx = System.Array.IndexOf(tower.m_barrackLaunchers, _launcher);
			if (idx >= 0)
			{
				tower.set_warrior(idx, this, _prevTarget);
			}
		}

		init_passive();

		if (isHandOver)
		{
			if (is_valid(_prevTarget))
			{
				set_target(_prevTarget);
			}
		}
		else
		{
			m_stateSequence.new_state("move_back", co_state_enter(_points, _delay));
		}

		start_state();
	}

	public override void init_data(string strKey, bool _simulate = false)
	{
		m_strDataKey = strKey;
		m_data = FighterInfoLoader.instance().get_data(strKey);

		m_unitStat = m_data.stat;
		m_unitStat.copy_data(ref m_curData, m_nLevel);

		m_unitInfo = m_data.info;
		// Every soldier counts its own triggers, so one firing does not use up another's.
		if (null != m_unitInfo.arrTrigger)
		{
			m_unitInfo.arrTrigger = (_TriggerParam[])m_unitInfo.arrTrigger.Clone();
		}
		m_unitInfo.reset_data(m_nLevel);
	}

	/// <summary>
	/// Falls without telling its launcher: used when the launcher itself goes away with its tower,
	/// so nothing sends a new soldier.
	/// </summary>
	public void dead()
	{
		m_launcher = null;

		if (false == is_dead())
		{
			dead(TowerProc.eTowerType.eTYPE_NONE, null);
		}
	}

	public override void _dead()
	{
		s_listWarriors.Remove(this);
		s_listAlly.Remove(this);

		if (null != m_launcher)
		{
			BarrackTower tower = m_launcher.get_tower() as BarrackTower;
			if (null != tower)
			{
				int idx = System.Array.IndexOf(tower.m_barrackLaunchers, m_launcher);
				if (idx >= 0)
				{
					tower.dead_warrior(idx);
				}
			}

			BarrackLauncher launcher = m_launcher;
			m_launcher = null;
			launcher.on_warrior_dead();
		}
	}

	public override Agent get_parent_tower()
	{
		if (null == m_launcher)
		{
			return null;
		}

		return m_launcher.get_tower();
	}

	/// <summary>
	/// Leaves its fight and walks to the new post.
	/// </summary>
	public override void move_to_stand_by_pos(Vector3 vStandByPos)
	{
		m_vStandByPos = vStandByPos;

		if (null != m_target)
		{
			m_target.release_attacker(this);
			release_attacker(m_target);
		}

		m_stateSequence.new_state("move_back", co_state_move_back());
	}

	protected override void _update_dir()
	{
		set_direction(m_vOldPos.x, transform.localPosition.x);
	}

	protected override void _check_move()
	{
		// A target handed over while it walks to its post is taken on at once.
		if ("move_back" == m_stateSequence.m_name && is_valid(m_target))
		{
			m_stateSequence.new_state("idle", co_state_idle());
		}
	}

	protected override void _add_attacker(Agent _fighter)
	{
		// With nothing to fight, it turns on the one attacking it.
		if (false == is_valid(m_target))
		{
			m_target = _fighter;
			_check_move();
		}
	}

	/*
	 * Sequence State
	 */
	private IEnumerator co_state_enter(Vector3[] _points, float _delay)
	{
		yield return StartCoroutine(co_wait_for_time(_delay));

		if (null != _points)
		{
			for (int i = 0; i < _points.Length; ++i)
			{
				yield return co_move_to(_points[i]);
			}
		}

		yield return co_move_to(m_vStandByPos);

		m_stateSequence.new_state("idle", co_state_idle());
	}

	protected override IEnumerator co_state_move_back()
	{
		yield return co_move_to(m_vStandByPos);

		m_stateSequence.new_state("idle", co_state_idle());
	}

	protected override IEnumerator co_state_idle()
	{
		yield return StartCoroutine(co_wait_for_time(0.0f));

		set_ani(m_idle, true);

		while (true)
		{
			update_attacker();

			// Nothing to fight and away from its post: it goes back.
			if (check_attacker())
			{
				yield break;
			}

			if (null != m_unitInfo.arrSkills && m_unitInfo.arrSkills.Length > 0)
			{
				int nSkill = get_next_skill_id();
				if (nSkill < 0 || nSkill >= m_unitInfo.arrSkills.Length)
				{
					nSkill = 0;
				}

				_AgentSkill skill = m_unitInfo.arrSkills[nSkill];
				if (null != skill.mainTarget.type && false == search_target(ref skill) && has_target(ref skill))
				{
					pop_next_skill_id();
					skill.isCritical = m_rand.rand() <= m_curData.fCriticalRate;
					m_stateSequence.new_state("attack", co_state_attack(skill));
					yield break;
				}
			}

			yield return StartCoroutine(co_wait_for_time(0.0f));
		}
	}

	/// <summary>
	/// A melee blow first walks up beside the target (giving up once it leaves the post's area),
	/// then holds it there as an attacker, waits out the cool time and strikes.
	/// </summary>
	protected override IEnumerator co_state_attack(_AgentSkill skill, bool isMoveToStandByPos = false, string stateName = "attack")
	{
		yield return StartCoroutine(co_wait_for_time(0.0f));

		Agent target = get_first_target(ref skill);

		if (null != target && null == skill.launcher && target != this)
		{
			string strAni = string.Empty;
			while (Vector2.Distance(transform.localPosition, get_stand_pos(target)) > 2.0f)
			{
				if (false == is_valid(target) || target.m_isUnAttackable || false == can_chase(target))
				{
					target.release_attacker(this);
					release_attacker(target);
					m_stateSequence.new_state("idle", co_state_idle());
					yield break;
				}

				if (strAni != c_strWalk)
				{
					strAni = c_strWalk;
					set_ani(c_strWalk, true);
				}

				transform.localPosition = move_towards(get_stand_pos(target), get_move_speed() * Time.deltaTime);
				update_dir();

				yield return StartCoroutine(co_wait_for_time(0.0f));
			}

			if (strAni == c_strWalk)
			{
				set_ani(m_idle, true);
			}

			// Standing beside it now, so it stops to fight.
			target.add_attacker(this);
		}

		while (m_isCoolTime)
		{
			yield return StartCoroutine(co_wait_for_time(0.0f));
		}

		if (is_valid(target))
		{
			set_direction(transform.localPosition.x, target.transform.localPosition.x);
		}

		string strMotion = "attack";
		if (null != skill.motion && skill.motion.Length > 0)
		{
			strMotion = skill.motion[UnityEngine.Random.Range(0, skill.motion.Length)];
		}

		float fDuration = play_ani(strMotion, ref skill);
		yield return StartCoroutine(co_wait_for_time(skill.fExecuteDelay));

		hit(ref skill, target);

		if (fDuration > skill.fExecuteDelay)
		{
			yield return StartCoroutine(co_wait_for_time(fDuration - skill.fExecuteDelay));
		}

		start_cool_time(skill.fCoolTime);

		m_stateSequence.new_state("idle", co_state_idle());
	}

	/// <summary>
	/// Run inside the state that walks (yield return co_move_to), so a state that gives way stops its
	/// walk too, and no walk left behind pulls the soldier against the next one.
	/// </summary>
	private IEnumerator co_move_to(Vector3 _pos)
	{
		_pos.z = transform.localPosition.z;

		if (Vector3.Distance(transform.localPosition, _pos) > 0.5f)
		{
			set_ani(c_strWalk, true);

			while (Vector3.Distance(transform.localPosition, _pos) > 0.5f)
			{
				yield return StartCoroutine(co_wait_for_time(0.0f));

				transform.localPosition = move_towards(_pos, get_move_speed() * Time.deltaTime);
				update_dir();
			}
		}

		set_ani(m_idle, true);
	}

	/// <summary>
	/// The body takes the growth of m_nGrowthLevel (heroes and mercenaries); attack growth comes in
	/// through the skills' growth tables at that level (Agent.calc_damage), so it is not added twice.
	/// </summary>
	protected void add_body_growth()
	{
		if (null == m_data.growth)
		{
			return;
		}

		_UnitStat stat = m_data.stat;
		m_data.add_growth_data(ref stat, m_nGrowthLevel);
		stat.fAp = m_data.stat.fAp;
		stat.fApMax = m_data.stat.fApMax;
		stat.fMap = m_data.stat.fMap;
		stat.fMapMax = m_data.stat.fMapMax;

		m_unitStat = stat;
		m_unitStat.copy_data(ref m_curData, m_nLevel);
	}

	private Vector3 move_towards(Vector3 _pos, float _step)
	{
		float fDistance = Vector3.Distance(transform.localPosition, _pos);
		if (fDistance <= _step)
		{
			return _pos;
		}

		return Vector3.Lerp(transform.localPosition, _pos, _step / fDistance);
	}

	private bool has_target(ref _AgentSkill skill)
	{
		if (null != skill.mainTarget.curPos && skill.mainTarget.curPos.Count > 0)
		{
			return true;
		}

		return null != get_first_target(ref skill);
	}

	/// <summary>
	/// Its spot beside the target, on the side it comes from.
	/// </summary>
	private Vector3 get_stand_pos(Agent _target)
	{
		Vector2 vOffset = s_posY[Mathf.Clamp(m_posIndex, 0, s_posY.Length - 1)];
		Vector3 vTarget = _target.transform.localPosition;
		float fSide = (transform.localPosition.x < vTarget.x) ? -1.0f : 1.0f;

		return new Vector3(vTarget.x + vOffset.x * fSide, vTarget.y + vOffset.y, transform.localPosition.z);
	}

	/// <summary>
	/// A soldier of a barrack keeps to the barrack's area; any other to its move range around its
	/// post.
	/// </summary>
	private bool can_chase(Agent _target)
	{
		Agent tower = get_parent_tower();
		if (null != tower)
		{
			return tower.check_barrack_area(_target.transform.localPosition);
		}

		return Vector2.Distance(m_vStandByPos, _target.transform.localPosition) <= m_curData.fMoveRange;
	}

	/// <summary>
	/// A skill with a launcher shoots its target; a melee blow lands only within reach, with the
	/// func its bullet names, as a landed projectile does.
	/// </summary>
	private void hit(ref _AgentSkill skill, Agent _target)
	{
		if (null == skill.bullet)
		{
			skill.bullet = string.Empty;
		}

		if (null != skill.launcher && null != m_launchers && m_launchers.Length > 0 && is_valid(_target))
		{
			m_launchers[0].fire(_target, ref skill, _target.transform.localPosition);
		}
		else if (null == _target || _target == this || Vector2.Distance(transform.localPosition, _target.transform.localPosition) <= c_fMeleeReach)
		{
			fn_melee(ref skill, skill.bullet);
		}
	}
}
