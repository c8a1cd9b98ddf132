/*
 * Defines plain data records describing game states. KgState pairs a named enumerator with a
 * completion callback and flags for whether it must complete and whether it can be interrupted.
 * KgStatePassive adds a duration and a countdown, and can carry a skill in place of an enumerator.
 */
using System.Collections;
// State가 다른 타입으로 처리할일이 생길 수 있기 때문에 별도로 만듭니다.
public class KgState  {
		public string  m_name;
		public System.Collections.IEnumerator m_state;
		public CallbackDelegate m_complete;
		public bool  m_mustComplete;
		public bool  m_interruptable;	//<! 중단가능여부
		/// <summary>
		/// By default there is no callback, completion is not required and the state can be
		/// interrupted.
		/// </summary>
		public KgState (string _name, IEnumerator  _state, CallbackDelegate _complete = null, bool _mustComplete = false, bool _interruptable = true) {
				m_name = _name;
				m_state = _state;
				m_complete = _complete;
				m_mustComplete = _mustComplete;
				m_interruptable = _interruptable;
		}
}

public class KgStatePassive {
		public string m_name;	//<! 디버그 용
		public _AgentSkill m_skill;	//<! 스킬을 리턴하는 state 이면
		public float m_duration;		//<! 지속시간
		public float m_leftTime;		//<! 남은 시간
		public IEnumerator m_state;
		public CallbackDelegate m_complete;
		public bool m_mustComplete;

		public KgStatePassive (string _name, IEnumerator _state, float _duration, CallbackDelegate _complete = null, bool _mustComplete = false) {
				m_name = _name;
				m_duration = _duration;
				// The countdown starts at the full duration.
				m_leftTime = _duration;
				m_state = _state;
				m_complete = _complete;
				m_mustComplete = _mustComplete;
		}

		public KgStatePassive (string _name, ref _AgentSkill _skill, float _duration, CallbackDelegate _complete = null, bool _mustComplete = false) {
				m_name = _name;
				m_skill = _skill;
				m_duration = _duration;
				m_leftTime = _duration;
				// This skill-carrying form has no enumerator.
				m_state = null;
				m_complete = _complete;
				m_mustComplete = _mustComplete;
		}
}
