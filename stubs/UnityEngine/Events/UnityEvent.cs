// Stand-in for Unity's UnityEngine.Events (engine, not rebuilt): events as listener lists; Invoke calls
// every listener in the order added. A listener that is a method of a UnityEngine.Object is kept like
// an inspector-wired call (target + method name), so Instantiate copies it and re-points a target inside
// the copied hierarchy to the copy; any other delegate is a runtime listener and is not copied.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<Delegate> m_Calls = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call.Target is Object target && !call.Method.IsStatic)
                m_PersistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name });
            else
                m_Calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            m_PersistentCalls.RemoveAll(c => ReferenceEquals(c.target, call.Target) && c.methodName == call.Method.Name);
            m_Calls.Remove(call);
        }

        public void RemoveAllListeners()
        {
            m_PersistentCalls.Clear();
            m_Calls.Clear();
        }

        // Calls the inspector-style listeners with args; returns the runtime listeners for the caller to call.
        protected Delegate[] InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target == null)
                    continue;
                MethodInfo method = null;
                for (Type type = call.target.GetType(); method == null && type != null; type = type.BaseType)
                    method = Array.Find(type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        m => m.Name == call.methodName && m.GetParameters().Length == args.Length);
                try
                {
                    method.Invoke(call.target, args);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            return m_Calls.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke()
        {
            foreach (UnityAction call in InvokePersistent(new object[0]))
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in InvokePersistent(new object[] { arg0 }))
                call(arg0);
        }
    }
}
