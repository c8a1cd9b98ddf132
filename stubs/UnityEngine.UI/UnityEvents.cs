// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent listener lists.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Only runtime listeners exist here. As in Unity they are not copied by Instantiate
    // (the engine's copier leaves delegate fields alone), so a copy starts with none.
    [Serializable]
    public class UnityEvent
    {
        UnityAction m_Calls;

        public void AddListener(UnityAction call) { m_Calls += call; }
        public void RemoveListener(UnityAction call) { m_Calls -= call; }
        public void RemoveAllListeners() { m_Calls = null; }
        public void Invoke() { m_Calls?.Invoke(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0>
    {
        UnityAction<T0> m_Calls;

        public void AddListener(UnityAction<T0> call) { m_Calls += call; }
        public void RemoveListener(UnityAction<T0> call) { m_Calls -= call; }
        public void RemoveAllListeners() { m_Calls = null; }
        public void Invoke(T0 arg0) { m_Calls?.Invoke(arg0); }
    }
}
