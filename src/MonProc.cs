using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// A monster on the battle map. start_wave sends it down an enemy path (side 1); start_hon sends a
/// summoned hon back up a path as an ally (side 0). It walks its path points at its speed, stops to
/// fight whatever its skills find within reach or whoever blocks it, and costs lives when it gets
/// through. Damage, death and the gold it pays go through Agent.
/// </summary>
public class MonProc : Agent
{
	public static List<MonProc> s_listMonster = new List<MonProc>();	//<! enemy monsters; a dead one stays listed until it is released

	public bool m_isBoss = false;
	[HideInInspector] public _Fighter m_data;
	[HideInInspector] public int m_idPath;

	private const string c_strWalk = "walk";
	/// <summary>
	/// How near a melee skill's target must be to be hit.
	/// </summary>
	private const float c_fMeleeReach = 80.0f;

	private Vector3[] m_destination;
	private Transform[] m_path;
	private int m_idxPoint;			//<! 다음에 걸어갈 point
	private int m_idxEventPoint;	//<! 이벤트를 알린 마지막 point
	private float m_fWalked;		//<! 마지막으로 지난 point 까지 걸은 거리

	void OnEnable()
	{
		enable_agent(false);
	}

	void OnDisable()
	{
		disable_agent();
		unregister();
	}

	/// <summary>
	/// _waveTime is how long it has already walked: it starts that far along its path at its own
	/// speed (a summoned child starts near its parent). _ani plays once before it walks off.
	/// </summary>
	public void start_wave(int _pathId, Vector3[] _destination, Transform[] _path, string _strKey, float _waveTime, float _delay, string _ani = c_strWalk)
	{
		m_side = 1;
		if (m_unitType == E_UNIT_TYPE.BOSS)
		{
			m_isBoss = true;
		}
		m_unitType = m_isBoss ? E_UNIT_TYPE.BOSS : E_UNIT_TYPE.MONSTER;

		start_path(_pathId, _destination, _path, _strKey, _waveTime, _delay, _ani);

		// A monster met for the first time is marked seen (its book page opens) and listed as new.
		if (Globals.instance().get_showMonsterInfo(_strKey) == "0")
		{
			Globals.instance().set_showMonsterInfo(_strKey, "1");
			KgGameLogic.instance().m_newMonList.add_new_monster(_strKey);
		}
	}

	/// <summary>
	/// A hon walks its (reversed) path as an ally, fights the monsters it meets and leaves at the end.
	/// </summary>
	public void start_hon(int _pathId, Vector3[] _destination, Transform[] _path, string _strKey, float _delay)
	{
		m_side = 0;
		m_unitType = E_UNIT_TYPE.HON;

		start_path(_pathId, _destination, _path, _strKey, 0.0f, _delay, c_strWalk);
	}

	private void start_path(int _pathId, Vector3[] _destination, Transform[] _path, string _strKey, float _waveTime, float _delay, string _ani)
	{
		m_idPath = _pathId;
		m_destination = _destination;
		m_path = _path;

		init_data(_strKey);
		place_on_path(_waveTime * m_curData.fSpeed);
		m_vOldPos = transform.localPosition;

		gameObject.SetActive(true);

		m_fMaxHp = m_curData.fHp;
		m_fHp = m_fMaxHp;

		// Invisible monsters stay hidden from towers until an area search finds them.
		m_isInvisible = m_isInvisibleToTower;
		m_skeletonUnit.skeleton.SetColor(m_isInvisible ? new Color(1.0f, 1.0f, 1.0f, 0.5f) : Color.white);

		register();
		init_passive();

		m_stateSequence.new_state("born", co_state_born(_delay, _ani));
		start_state();
	}

	public override void init_data(string strKey, bool _simulate = false)
	{
		m_strDataKey = strKey;
		m_data = FighterInfoLoader.instance().get_data(strKey);

		m_unitStat = m_data.stat;
		// Enemies get the difficulty's hp; hons fight at their plain stats.
		if (1 == m_side)
		{
			m_unitStat.copy_data(ref m_curData, m_nLevel, Globals.instance().get_difficulty_rate());
		}
		else
		{
			m_unitStat.copy_data(ref m_curData, m_nLevel);
		}

		m_unitInfo = m_data.info;
		// Every monster counts its own triggers, so one firing does not use up another's.
		if (null != m_unitInfo.arrTrigger)
		{
			m_unitInfo.arrTrigger = (_TriggerParam[])m_unitInfo.arrTrigger.Clone();
		}
		m_unitInfo.reset_data(m_nLevel);
	}

	/// <summary>
	/// Seconds it has walked along its path at its base speed, from the distance covered.
	/// </summary>
	public float get_waved_time()
	{
		if (null == m_destination || m_idxPoint <= 0 || m_curData.fSpeed <= 0.0f)
		{
			return 0.0f;
		}

		float fDistance = m_fWalked + Vector3.Distance(m_destination[m_idxPoint - 1], transform.localPosition);
		return fDistance / m_curData.fSpeed;
	}

	/// <summary>
	/// Pushed back along the path it came by, never past its start.
	/// </summary>
	public void on_go_back(float _fBack)
	{
		if (null == m_destination || m_idxPoint <= 0)
		{
			return;
		}

		Vector3 vPos = transform.localPosition;
		while (_fBack > 0.0f)
		{
			Vector3 vPrev = m_destination[m_idxPoint - 1];
			float fDistance = Vector3.Distance(vPos, vPrev);
			if (_fBack < fDistance)
			{
				vPos = Vector3.Lerp(vPos, vPrev, _fBack / fDistance);
				break;
			}

			vPos = vPrev;
			_fBack -= fDistance;
			if (m_idxPoint == 1)
			{
				break;
			}

			--m_idxPoint;
			m_fWalked -= Vector3.Distance(m_destination[m_idxPoint - 1], m_destination[m_idxPoint]);
		}

		transform.localPosition = vPos;
		// Taken as its last position, so the push does not turn it round.
		m_vOldPos = vPos;
	}

	protected override void _update_dir()
	{
		set_direction(m_vOldPos.x, transform.localPosition.x);
	}

	protected override void _add_attacker(Agent _fighter)
	{
		// The first one to engage it becomes its target, so it fights back.
		if (false == is_valid(m_target))
		{
			m_target = _fighter;
		}
	}

	private void register()
	{
		if (1 == m_side)
		{
			s_listMonster.Add(this);
			s_listEnemy.Add(this);
		}
		else
		{
			s_listAlly.Add(this);
		}
	}

	private void unregister()
	{
		s_listMonster.Remove(this);
		s_listEnemy.Remove(this);
		s_listAlly.Remove(this);
	}

	private void place_on_path(float _distance)
	{
		m_idxPoint = 1;
		m_idxEventPoint = 0;
		m_fWalked = 0.0f;
		transform.localPosition = m_destination[0];

		while (_distance > 0.0f && m_idxPoint < m_destination.Length)
		{
			float fSegment = Vector3.Distance(m_destination[m_idxPoint - 1], m_destination[m_idxPoint]);
			if (_distance < fSegment)
			{
				transform.localPosition = Vector3.Lerp(m_destination[m_idxPoint - 1], m_destination[m_idxPoint], _distance / fSegment);
				return;
			}

			_distance -= fSegment;
			m_fWalked += fSegment;
			transform.localPosition = m_destination[m_idxPoint];
			m_idxEventPoint = m_idxPoint;
			++m_idxPoint;
		}
	}

	/// <summary>
	/// Walks _step along the path. Returns true once the last point is reached.
	/// </summary>
	private bool walk(float _step)
	{
		while (_step > 0.0f && m_idxPoint < m_destination.Length)
		{
			Vector3 vTo = m_destination[m_idxPoint];
			float fDistance = Vector3.Distance(transform.localPosition, vTo);
			if (_step < fDistance)
			{
				transform.localPosition = Vector3.Lerp(transform.localPosition, vTo, _step / fDistance);
				break;
			}

			transform.localPosition = vTo;
			_step -= fDistance;
			m_fWalked += Vector3.Distance(m_destination[m_idxPoint - 1], vTo);
			on_point_reached(m_idxPoint);
			++m_idxPoint;
		}

		update_dir();

		return m_idxPoint >= m_destination.Length;
	}

	private void on_point_reached(int _idx)
	{
		// Points marked UnAttackable (tunnels) hide it until the next plain point. A hon walks the
		// points backwards.
		if (null != m_path && m_path.Length == m_destination.Length)
		{
			Transform point = (1 == m_side) ? m_path[_idx] : m_path[m_path.Length - 1 - _idx];
			m_isUnAttackable = (null != point && null != point.GetComponent<UnAttackable>());
		}

		// Each point is told once, even when it is pushed back and passes it again.
		if (1 == m_side && _idx > m_idxEventPoint)
		{
			m_idxEventPoint = _idx;
			KgGameLogic.instance().on_way_point_changed(_idx, this);
		}
	}

	private void arrive()
	{
		// A monster that gets through costs lives; a hon just leaves.
		if (1 == m_side)
		{
			KgGameLogic.instance().decrease_life(this);
		}

		m_isDied = true;
		unregister();
		release(0.0f);
	}

	/*
	 * Sequence State
	 */
	private IEnumerator co_state_born(float _delay, string _ani)
	{
		yield return StartCoroutine(co_wait_for_time(_delay));

		if (false == string.IsNullOrEmpty(_ani) && c_strWalk != _ani)
		{
			yield return StartCoroutine(co_wait_for_time(set_ani(_ani)));
		}

		m_stateSequence.new_state("idle", co_state_idle());
	}

	/// <summary>
	/// Walks on until its skill finds something within reach; waits on the spot while that skill
	/// cools down or while someone engaged with it is on the way.
	/// </summary>
	protected override IEnumerator co_state_idle()
	{
		yield return StartCoroutine(co_wait_for_time(0.0f));

		string strAni = string.Empty;
		while (true)
		{
			update_attacker();

			_AgentSkill skill = new _AgentSkill();
			bool isFound = find_skill_target(ref skill);

			if (isFound && false == m_isCoolTime)
			{
				pop_next_skill_id();
				skill.isCritical = m_rand.rand() <= m_curData.fCriticalRate;
				m_stateSequence.new_state("attack", co_state_attack(skill));
				yield break;
			}

			if (isFound || get_attacker_count() > 0)
			{
				if (strAni != m_idle)
				{
					strAni = m_idle;
					set_ani(m_idle, true);
				}
			}
			else
			{
				if (strAni != c_strWalk)
				{
					strAni = c_strWalk;
					set_ani(c_strWalk, true);
				}

				if (walk(get_move_speed() * Time.deltaTime))
				{
					arrive();
					yield break;
				}
			}

			yield return StartCoroutine(co_wait_for_time(0.0f));
		}
	}

	protected override IEnumerator co_state_attack(_AgentSkill skill, bool isMoveToStandByPos = false, string stateName = "attack")
	{
		yield return StartCoroutine(co_wait_for_time(0.0f));

		Agent target = get_first_target(ref skill);
		if (null != target)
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
	/// True when the next skill found a target it can hit from here: any target for a shot, one
	/// within reach for a melee blow.
	/// </summary>
	private bool find_skill_target(ref _AgentSkill skill)
	{
		if (null == m_unitInfo.arrSkills || 0 == m_unitInfo.arrSkills.Length)
		{
			return false;
		}

		int nSkill = get_next_skill_id();
		if (nSkill < 0 || nSkill >= m_unitInfo.arrSkills.Length)
		{
			nSkill = 0;
		}

		skill = m_unitInfo.arrSkills[nSkill];
		if (null == skill.mainTarget.type || search_target(ref skill))
		{
			return false;
		}

		if (null != skill.mainTarget.curPos && skill.mainTarget.curPos.Count > 0)
		{
			return true;
		}

		Agent target = get_first_target(ref skill);
		if (null == target)
		{
			return false;
		}

		if (null != skill.launcher || target == this)
		{
			return true;
		}

		return Vector2.Distance(transform.localPosition, target.transform.localPosition) <= c_fMeleeReach;
	}

	/// <summary>
	/// A skill with a launcher shoots its target; any other hits its targets with the func its
	/// bullet names, as a landed projectile does.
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
		else
		{
			fn_melee(ref skill, skill.bullet);
		}
	}
}
