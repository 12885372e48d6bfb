// Stand-in for UnityEngine.Events' UnityEvent family (headless): runtime listener lists, invoked in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected void AddDelegate(Delegate call)
        {
            if (call != null)
            {
                m_Listeners.Add(call);
            }
        }

        protected Delegate[] Snapshot()
        {
            return m_Listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        /// <summary>
        /// Only listeners added at run time are called here, unlike Unity, whose Invoke also calls
        /// the persistent listeners set in the Inspector.
        /// </summary>
        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            AddDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0, T1>)d)(arg0, arg1);
            }
        }
    }

    /// <summary>
    /// This three-argument event has no AddListener or Invoke here, unlike Unity's, which has both.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
    }
}
