using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs one KgState at a time as a coroutine on its Agent. new_state only queues the next state;
/// update_state, which the Agent calls every frame while it is neither paused nor neutralized,
/// switches to it. So a state that asks for the next one as its last step ends first, and states do
/// not change while the unit is stunned or frozen.
/// </summary>
public class KgStateManager
{
	public string m_name = string.Empty;	//<! 마지막으로 요청된 state 이름 (실행 중이거나 대기 중)

	private Agent m_owner;
	private KgState m_curState;
	private KgState m_nextState;
	private Coroutine m_coroutine;
	private bool m_isRunning;
	private bool m_isDone;		//<! 현재 state 가 스스로 끝났는지

	public void init(Agent _owner)
	{
		clear_state();
		m_owner = _owner;
	}

	/// <summary>
	/// Queues a state. A later call before the switch replaces the queued one, so the newest wins.
	/// </summary>
	public void new_state(string _name, IEnumerator _state, CallbackDelegate _complete = null, bool _mustComplete = false, bool _interruptable = true)
	{
		m_nextState = new KgState(_name, _state, _complete, _mustComplete, _interruptable);
		m_name = _name;
	}

	public void start_state()
	{
		m_isRunning = true;
	}

	/// <summary>
	/// Halts the running state. start_state and the next update pick it up again where it stopped,
	/// unless another state was queued meanwhile.
	/// </summary>
	public void stop_state()
	{
		m_isRunning = false;

		if (null == m_curState)
		{
			return;
		}

		if (null != m_coroutine && null != m_owner)
		{
			m_owner.StopCoroutine(m_coroutine);
		}
		m_coroutine = null;

		if (false == m_isDone && null == m_nextState)
		{
			m_nextState = m_curState;
		}
		m_curState = null;
	}

	public void update_state()
	{
		if (false == m_isRunning || null == m_nextState || null == m_owner)
		{
			return;
		}

		// A state that cannot be interrupted runs to its own end before the next one starts.
		if (null != m_curState && false == m_isDone && false == m_curState.m_interruptable)
		{
			return;
		}

		if (false == m_owner.isActiveAndEnabled)
		{
			return;
		}

		end_state();

		m_curState = m_nextState;
		m_nextState = null;
		m_isDone = false;
		m_coroutine = m_owner.StartCoroutine(co_run(m_curState));
	}

	/// <summary>
	/// Drops the running and the queued state. A state cut short calls its callback only when it
	/// was marked must-complete.
	/// </summary>
	public void clear_state()
	{
		end_state();

		m_nextState = null;
		m_name = string.Empty;
		m_isRunning = false;
		m_isDone = false;
	}

	private void end_state()
	{
		if (null == m_curState)
		{
			return;
		}

		KgState state = m_curState;
		m_curState = null;

		if (false == m_isDone)
		{
			if (null != m_coroutine && null != m_owner)
			{
				m_owner.StopCoroutine(m_coroutine);
			}

			if (state.m_mustComplete && null != state.m_complete)
			{
				state.m_complete();
			}
		}

		m_coroutine = null;
	}

	private IEnumerator co_run(KgState _state)
	{
		IEnumerator state = _state.m_state;
		while (null != state && state.MoveNext())
		{
			yield return state.Current;
		}

		if (m_curState == _state)
		{
			m_isDone = true;
		}

		if (null != _state.m_complete)
		{
			_state.m_complete();
		}
	}
}

/// <summary>
/// Runs an Agent's passive states side by side. A skill passive starts the skill's exec function
/// (by name, with the skill as its argument) when it starts, and again each time its duration runs
/// out; a passive with no duration runs once and stays. A coroutine passive ends when its time is
/// up. Time counts in game time while the Agent is neither paused nor neutralized.
/// </summary>
public class KgStatePassiveManager
{
	private Agent m_owner;
	private List<KgStatePassive> m_listState = new List<KgStatePassive>();
	private bool m_isRunning;

	public void init(Agent _owner)
	{
		clear_state();
		m_owner = _owner;
	}

	public void new_state(string _name, ref _AgentSkill _skill, float _duration, CallbackDelegate _complete = null, bool _mustComplete = false)
	{
		KgStatePassive state = new KgStatePassive(_name, ref _skill, _duration, _complete, _mustComplete);
		m_listState.Add(state);

		if (m_isRunning)
		{
			run_state(state);
		}
	}

	public void start_state()
	{
		if (m_isRunning)
		{
			return;
		}

		m_isRunning = true;
		for (int i = 0; i < m_listState.Count; ++i)
		{
			run_state(m_listState[i]);
		}
	}

	public void stop_state()
	{
		m_isRunning = false;
	}

	public void update_state()
	{
		if (false == m_isRunning)
		{
			return;
		}

		float diffTime = Time.deltaTime * KgGameLogic.get_game_speed();

		for (int i = m_listState.Count - 1; i >= 0; --i)
		{
			KgStatePassive state = m_listState[i];
			if (state.m_duration <= 0.0f)
			{
				continue;
			}

			state.m_leftTime -= diffTime;
			if (state.m_leftTime > 0.0f)
			{
				continue;
			}

			if (null != state.m_skill.execFunc)
			{
				state.m_leftTime += state.m_duration;
				run_state(state);
			}
			else
			{
				m_listState.RemoveAt(i);
				if (null != state.m_complete)
				{
					state.m_complete();
				}
			}
		}
	}

	public void clear_state()
	{
		for (int i = 0; i < m_listState.Count; ++i)
		{
			if (m_listState[i].m_mustComplete && null != m_listState[i].m_complete)
			{
				m_listState[i].m_complete();
			}
		}

		m_listState.Clear();
		m_isRunning = false;
	}

	private void run_state(KgStatePassive _state)
	{
		if (null == m_owner || false == m_owner.isActiveAndEnabled)
		{
			return;
		}

		if (null != _state.m_skill.execFunc)
		{
			m_owner.StartCoroutine(_state.m_skill.execFunc, new object[] { _state.m_skill });
		}
		else if (null != _state.m_state)
		{
			m_owner.StartCoroutine(_state.m_state);
		}
	}
}
