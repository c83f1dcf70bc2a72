// Stand-in for Unity's UnityEngine.Events (not Unity's code): listener lists that Invoke calls in order.
// Persistent calls (what a scene or prefab wires in the editor) are kept serialized, so Instantiate copies them
// with their targets remapped; runtime listeners are not copied.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public string argument; // a fixed argument, or null to pass the event's own
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> calls = new List<PersistentCall>();
        [NonSerialized] protected List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate d) { listeners.Add(d); }
        protected void Remove(Delegate d) { listeners.Remove(d); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public int GetListenerCount() { return listeners.Count; }

        internal void AddPersistentCall(Object target, string method, string argument)
        {
            calls.Add(new PersistentCall { target = target, methodName = method, argument = argument });
        }

        protected void CallPersistent(object[] args)
        {
            foreach (PersistentCall c in calls.ToArray())
            {
                if (!c.target) continue;
                // Takes the first public instance method with this name and at most one parameter,
                // whatever its parameter type, and a fixed argument is stored as text and
                // converted with Convert.ChangeType under the invariant culture; Unity records
                // each persistent call's argument type and keeps its fixed argument already typed.
                MethodInfo m = c.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .First(x => x.Name == c.methodName && x.GetParameters().Length <= 1);
                ParameterInfo[] ps = m.GetParameters();
                object[] pass = ps.Length == 0 ? null
                    : new[] { c.argument != null ? Convert.ChangeType(c.argument, ps[0].ParameterType, CultureInfo.InvariantCulture) : args[0] };
                m.Invoke(c.target, pass);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { CallPersistent(null); foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { CallPersistent(new object[] { arg0 }); foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { CallPersistent(new object[] { arg0, arg1 }); foreach (UnityAction<T0, T1> a in listeners.ToArray()) a(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { CallPersistent(new object[] { arg0, arg1, arg2 }); foreach (UnityAction<T0, T1, T2> a in listeners.ToArray()) a(arg0, arg1, arg2); }
    }
}
