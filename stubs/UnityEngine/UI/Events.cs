// Stand-in for the Unity engine: UnityEvent and UnityAction (listeners added in code, invoked in order).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>One listener. Its target object is kept apart so that Instantiate remaps it, as the engine does with wired listeners.</summary>
        [Serializable]
        internal sealed class Call
        {
            public Object target;
            public Delegate action;
        }

        internal List<Call> calls = new List<Call>();

        internal void Add(Delegate action)
        {
            if (action == null) return;
            calls.Add(new Call { target = action.Target as Object, action = action });
        }

        internal void Remove(Delegate action)
        {
            calls.RemoveAll(c => Bound(c) == action);
        }

        public void RemoveAllListeners() { calls.Clear(); }

        /// <summary>The call's delegate, rebound to its target when a clone's target replaced the original one.</summary>
        static Delegate Bound(Call c)
        {
            if (!ReferenceEquals(c.target, null) && !ReferenceEquals(c.action.Target, c.target))
                c.action = Delegate.CreateDelegate(c.action.GetType(), c.target, c.action.Method);
            return c.action;
        }

        /// <summary>The listeners to call now; a listener whose target object was destroyed is skipped.</summary>
        internal List<Delegate> Live()
        {
            var live = new List<Delegate>();
            foreach (Call c in calls.ToArray())
                if (ReferenceEquals(c.target, null) || c.target != null) live.Add(Bound(c));
            return live;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke()
        {
            foreach (Delegate d in Live()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Live()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
