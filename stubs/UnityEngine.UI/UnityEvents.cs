// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent listener lists.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Persistent calls, as a scene wires them (here a layout file): a target's method by name with a set argument,
    // or none. They are serialized, so Instantiate copies them with the target and argument pointing at the copies.
    [Serializable]
    public abstract class UnityEventBase
    {
        [Serializable]
        class PersistentCall
        {
            public Object m_Target;
            public string m_MethodName;
            public object[] m_Arguments;
        }

        List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistentCall(Object target, string method, object[] arguments)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = method, m_Arguments = arguments });
        }

        protected void InvokePersistentCalls()
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
                call.m_Target.GetType().GetMethods().First(m => m.Name == call.m_MethodName && m.GetParameters().Length == call.m_Arguments.Length
                    && m.GetParameters().Zip(call.m_Arguments, (p, a) => p.ParameterType.IsInstanceOfType(a)).All(ok => ok)).Invoke(call.m_Target, call.m_Arguments);
        }
    }

    // Runtime listeners are not copied by Instantiate, as in Unity (the engine's copier leaves delegate fields
    // alone), so a copy starts with none.
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        UnityAction m_Calls;

        public void AddListener(UnityAction call) { m_Calls += call; }
        public void RemoveListener(UnityAction call) { m_Calls -= call; }
        public void RemoveAllListeners() { m_Calls = null; }
        public void Invoke() { InvokePersistentCalls(); m_Calls?.Invoke(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        UnityAction<T0> m_Calls;

        public void AddListener(UnityAction<T0> call) { m_Calls += call; }
        public void RemoveListener(UnityAction<T0> call) { m_Calls -= call; }
        public void RemoveAllListeners() { m_Calls = null; }
        public void Invoke(T0 arg0) { InvokePersistentCalls(); m_Calls?.Invoke(arg0); }
    }
}
