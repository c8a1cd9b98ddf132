// Stand-in for Unity's MonoBehaviour and coroutine types (UnityEngine.MonoBehaviour, Coroutine, the yield instructions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_live, m_started;
		internal List<Coroutine> m_coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine(this, routine);
			m_coroutines.Add(co);
			Player.s_coroutines.Add(co);
			co.Resume();
			return co;
		}
		public Coroutine StartCoroutine(string method) => StartCoroutine(method, null);
		public Coroutine StartCoroutine(string method, object value)
		{
			object r = Player.Call(this, method, value, true);
			return r is IEnumerator e ? StartCoroutine(e) : null;
		}
		public void StopCoroutine(Coroutine co) { co?.Stop(); }
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine co in m_coroutines.ToArray()) if (co.m_root == routine) co.Stop(); }
		public void StopCoroutine(string method) { foreach (Coroutine co in m_coroutines.ToArray()) if (co.m_method == method) co.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine co in m_coroutines.ToArray()) co.Stop(); }

		public void Invoke(string method, float time) { Player.s_invokes.Add(new Player.Invocation { owner = this, method = method, at = Time.timeAsDouble + time, rate = -1 }); }
		public void InvokeRepeating(string method, float time, float rate) { Player.s_invokes.Add(new Player.Invocation { owner = this, method = method, at = Time.timeAsDouble + time, rate = rate }); }
		public void CancelInvoke() { Player.s_invokes.RemoveAll(i => i.owner == this); }
		public void CancelInvoke(string method) { Player.s_invokes.RemoveAll(i => i.owner == this && i.method == method); }
		public bool IsInvoking(string method) => Player.s_invokes.Exists(i => i.owner == this && i.method == method);

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_root;
		internal readonly string m_method;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal object m_wait;
		internal double m_until;
		internal int m_frame;
		internal bool m_done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_root = routine;
			m_method = routine?.GetType().Name;
			if (routine != null) m_stack.Push(routine);
		}

		internal void Stop()
		{
			m_done = true;
			m_owner.m_coroutines.Remove(this);
		}

		internal bool Ready(bool endOfFrame)
		{
			if (m_done) return false;
			switch (m_wait)
			{
				case WaitForEndOfFrame _: return endOfFrame;
				case WaitForSeconds w: return !endOfFrame && Time.frameCount > m_frame && Time.timeAsDouble >= m_until - 1e-6;
				case WaitForSecondsRealtime w: return !endOfFrame && Time.unscaledTimeAsDouble >= m_until - 1e-6;
				case Coroutine c: return !endOfFrame && c.m_done;
				case AsyncOperation op: return !endOfFrame && op.isDone;
				// WaitForFixedUpdate and every other unrecognized yield land here and resume on
				// the next frame; Unity resumes WaitForFixedUpdate after the next physics step
				// instead.
				default: return !endOfFrame && Time.frameCount > m_frame;
			}
		}

		internal void Resume()
		{
			while (!m_done)
			{
				if (m_stack.Count == 0) { Stop(); return; }
				IEnumerator top = m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Stop(); return; }
				if (m_done) return;
				if (!more) { m_stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator inner) { m_stack.Push(inner); continue; }
				m_wait = y;
				m_frame = Time.frameCount;
				if (y is WaitForSeconds ws) m_until = Time.timeAsDouble + ws.m_seconds;
				if (y is WaitForSecondsRealtime wr) m_until = Time.unscaledTimeAsDouble + wr.m_seconds;
				return;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}
	/// <summary>
	/// Unity's WaitForSecondsRealtime is a CustomYieldInstruction with keepWaiting; this one is a
	/// plain YieldInstruction timed only through Ready.
	/// </summary>
	public class WaitForSecondsRealtime : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSecondsRealtime(float seconds) { m_seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting => !m_predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting => m_predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		public event Action<AsyncOperation> completed;
		internal void Finish() { isDone = true; progress = 1f; completed?.Invoke(this); }
	}
}
