// Stand-in for UnityEngine.Events.UnityEvent: the calls a scene or prefab saves (the loader sets each target and its method's name; a copy's
// point at the copy's objects), then the listeners added at run time, called in order by Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
        [NonSerialized] protected readonly List<Delegate> m_Calls = new List<Delegate>();

        public void RemoveAllListeners() => m_Calls.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        [SerializeField] Object[] m_Targets = new Object[0];
        [SerializeField] string[] m_MethodNames = new string[0];

        public void AddListener(UnityAction call) => m_Calls.Add(call);
        public void RemoveListener(UnityAction call) => m_Calls.Remove(call);
        public void Invoke()
        {
            // A saved call runs the target's public method of that name unless the target is destroyed.
            for (int i = 0; i < m_Targets.Length; i++)
                if (m_Targets[i]) m_Targets[i].GetType().GetMethod(m_MethodNames[i], Type.EmptyTypes).Invoke(m_Targets[i], null);
            foreach (UnityAction call in m_Calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Calls.Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in m_Calls.ToArray()) call(arg0);
        }
    }
}
