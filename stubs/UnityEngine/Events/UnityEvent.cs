// Stand-in for Unity's UnityEvent family: persistent calls (wired by a prefab description:
// {"persistentCalls": [{"target": {"$ref": "Path", "component": "Type"}, "methodName": "OnPressed",
// "argument": {"$ref": "Path"}}]}, or "intArgument": 3) then runtime listeners, invoked in order. A call
// with an argument passes it; else a method with parameters gets the event's own arguments.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public Object argument;
        public int? intArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();
        List<Delegate> _listeners;
        object _owner;

        // Instantiate copies the event (persistent calls remapped); a copy starts with no runtime listeners, as in Unity.
        List<Delegate> Listeners { get { if (_owner != this) { _listeners = new List<Delegate>(); _owner = this; } return _listeners; } }

        protected void Add(Delegate listener) { Listeners.Add(listener); }
        protected void Remove(Delegate listener) { Listeners.RemoveAll(listener.Equals); }
        public void RemoveAllListeners() { Listeners.Clear(); }

        // Runs the persistent calls and hands back the runtime listeners to call.
        protected Delegate[] InvokePersistent(object[] args)
        {
            Delegate[] listeners = Listeners.ToArray();
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (call.target == null) continue;
                object[] callArgs = call.argument != null ? new object[] { call.argument } : call.intArgument != null ? new object[] { call.intArgument.Value } : args;
                MethodInfo m = null;
                foreach (MethodInfo mi in call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
                    if (mi.Name == call.methodName && (mi.GetParameters().Length == callArgs.Length || (m == null && mi.GetParameters().Length == 0))) m = mi;
                if (m == null) throw new MissingMethodException(call.target.GetType().Name, call.methodName);
                m.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : callArgs, null);
            }
            return listeners;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (UnityAction a in InvokePersistent(new object[0])) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in InvokePersistent(new object[] { arg0 })) a(arg0); }
    }
}
