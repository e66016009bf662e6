// Stand-in for UnityEngine.Events: the UnityAction delegates and UnityEvent, which calls its persistent listeners
// (those a scene or prefab file holds: a target object and a method name, serialized, so Instantiate copies them
// with the target remapped to the clone), then its runtime listeners in the order they were added. The runtime
// listener list is not serialized, so Instantiate does not copy it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> _calls = new List<Delegate>();
        [SerializeField] private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

        private List<Delegate> Calls => _calls ?? (_calls = new List<Delegate>());

        protected void AddCall(Delegate call)
        {
            if (call != null)
            {
                Calls.Add(call);
            }
        }

        protected void RemoveCall(Delegate call)
        {
            Calls.RemoveAll(d => d.Equals(call));
        }

        /// <summary>A persistent listener: the call's target must be an engine object (a component or asset).</summary>
        internal void AddPersistentCall(Delegate call)
        {
            if (!(call?.Target is Object target))
            {
                throw new ArgumentException("A persistent listener needs a method of an object.", nameof(call));
            }
            _persistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name, listenerType = call.GetType().AssemblyQualifiedName });
        }

        /// <summary>
        /// The listeners as they are when the event is raised (persistent ones whose target still lives, then the
        /// runtime ones); ones added meanwhile wait for the next time.
        /// </summary>
        protected Delegate[] PrepareInvoke()
        {
            var calls = new List<Delegate>();
            foreach (PersistentCall persistent in _persistentCalls)
            {
                if (persistent.target)
                {
                    calls.Add(Delegate.CreateDelegate(Type.GetType(persistent.listenerType), persistent.target, persistent.methodName));
                }
            }
            calls.AddRange(Calls);
            return calls.ToArray();
        }

        /// <summary>Removes the runtime listeners; the persistent ones stay, as in the engine.</summary>
        public void RemoveAllListeners()
        {
            Calls.Clear();
        }

        [Serializable]
        private sealed class PersistentCall
        {
            public Object target;
            public string methodName;
            public string listenerType;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in PrepareInvoke())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in PrepareInvoke())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate call in PrepareInvoke())
            {
                ((UnityAction<T0, T1>)call)(arg0, arg1);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate call in PrepareInvoke())
            {
                ((UnityAction<T0, T1, T2>)call)(arg0, arg1, arg2);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2, T3> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (Delegate call in PrepareInvoke())
            {
                ((UnityAction<T0, T1, T2, T3>)call)(arg0, arg1, arg2, arg3);
            }
        }
    }
}
