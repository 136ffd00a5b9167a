// Stand-in for UnityEngine.Events: runtime listeners, and the persistent (scene-held) listeners that
// Instantiate copies with their targets re-pointed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal class PersistentCall
        {
            public Object target;
            public string method;
            public object argument;
            public UnityEventCallState state = UnityEventCallState.RuntimeOnly;
        }

        internal List<PersistentCall> m_persistent = new List<PersistentCall>();
        internal List<Delegate> m_runtime = new List<Delegate>();

        /// <summary>Host: a listener the scene holds (target's public method, with an optional fixed argument).</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null) =>
            m_persistent.Add(new PersistentCall { target = target, method = methodName, argument = argument });

        public void RemoveAllListeners() => m_runtime.Clear();

        protected void AddDelegate(Delegate d) { if (d != null) m_runtime.Add(d); }
        protected void RemoveDelegate(Delegate d)
        {
            // Only the first equal delegate is removed, so a listener added twice needs two calls
            // here; Unity removes every runtime listener with that target and method in one call.
            int i = m_runtime.FindIndex(x => x.Equals(d));
            if (i >= 0) m_runtime.RemoveAt(i);
        }

        protected void InvokeAll(params object[] args)
        {
            foreach (PersistentCall call in m_persistent.ToList())
            {
                if (call.state == UnityEventCallState.Off || !Object.Alive(call.target)) continue;
                MethodInfo m = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == call.method && x.GetParameters().Length == (call.argument != null ? 1 : args.Length))
                    ?? call.target.GetType().GetMethods().FirstOrDefault(x => x.Name == call.method);
                if (m == null) { Debug.LogError($"Method {call.method} not found on {call.target}"); continue; }
                object[] a = m.GetParameters().Length == 0 ? null : call.argument != null ? new[] { call.argument } : args;
                try { m.Invoke(call.target, a); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            foreach (Delegate d in m_runtime.ToList())
            {
                try { d.DynamicInvoke(args); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
            }
        }

        internal UnityEventBase CloneFor(Dictionary<object, object> map)
        {
            var copy = (UnityEventBase)Engine.New(GetType());
            copy.m_persistent = m_persistent.Select(p => new PersistentCall
            {
                target = p.target != null && map.TryGetValue(p.target, out object t) ? (Object)t : p.target,
                method = p.method,
                argument = p.argument is Object o && map.TryGetValue(o, out object a) ? a : p.argument,
                state = p.state
            }).ToList();
            copy.m_runtime = new List<Delegate>();
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(arg0, arg1);
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => InvokeAll(arg0, arg1, arg2);
    }
}
