// Stand-in for UnityEngine.Events: listeners called in the order they were added. Not Unity's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> m_arrListeners = new List<UnityAction>();
        public void AddListener(UnityAction a) => m_arrListeners.Add(a);
        /// <summary>
        /// Drops only the first matching listener, while Unity's RemoveListener removes every
        /// runtime listener with the same target and method.
        /// </summary>
        public void RemoveListener(UnityAction a) => m_arrListeners.Remove(a);
        public override void RemoveAllListeners() => m_arrListeners.Clear();
        public void Invoke()
        {
            foreach (UnityAction a in m_arrListeners.ToList()) a();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> m_arrListeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => m_arrListeners.Add(a);
        public void RemoveListener(UnityAction<T0> a) => m_arrListeners.Remove(a);
        public override void RemoveAllListeners() => m_arrListeners.Clear();
        public void Invoke(T0 arg)
        {
            foreach (UnityAction<T0> a in m_arrListeners.ToList()) a(arg);
        }
    }
}
