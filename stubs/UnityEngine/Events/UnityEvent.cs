// Stand-in for UnityEngine.Events (engine not available here): UnityAction delegates and UnityEvent listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Runtime listeners in order of adding. Invoke calls those present when it starts; an exception
    /// thrown by a listener reaches the caller, as in Unity.</summary>
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> mCalls = new List<Delegate>();

        public void RemoveAllListeners() { mCalls.Clear(); }

        protected void Add(Delegate call) { mCalls.Add(call); }
        protected Delegate[] Calls() { return mCalls.ToArray(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void Invoke() { foreach (UnityAction call in Calls()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls()) call(arg0); }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> call in Calls()) call(arg0, arg1); }
    }
}
