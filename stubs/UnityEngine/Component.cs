// Stand-in for Unity's Component and Behaviour: a part of a GameObject, with the engine's lifecycle messages
// (Awake, OnEnable, OnDisable, OnDestroy) sent by name, as the engine does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;
        [NonSerialized] internal bool _awoken;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject?.transform;

        public override string name
        {
            get => _gameObject != null ? _gameObject.name : base.name;
            set
            {
                if (_gameObject != null)
                {
                    _gameObject.name = value;
                }
            }
        }

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            return gameObject.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            gameObject.GetComponents(results);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            gameObject.GetComponentsInChildren(includeInactive, results);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInParent<T>(includeInactive);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInParent<T>(includeInactive);
        }

        /// <summary>The component's GameObject has become active in the hierarchy.</summary>
        internal virtual void BecomeActive()
        {
            if (!_awoken)
            {
                _awoken = true;
                Messages.Send(this, "Awake");
            }
        }

        internal virtual void BecomeInactive()
        {
        }

        internal virtual void DestroyComponent()
        {
            if (_destroyed)
            {
                return;
            }
            if (_awoken)
            {
                Messages.Send(this, "OnDestroy");
            }
            _gameObject?._components.Remove(this);
            _destroyed = true;
        }

        internal override void DestroyNow()
        {
            if (this is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            if (gameObject && gameObject.activeInHierarchy)
            {
                BecomeInactive();
            }
            DestroyComponent();
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        [NonSerialized] internal bool _onEnableSent;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (gameObject && gameObject.activeInHierarchy && _awoken)
                {
                    if (value)
                    {
                        SendEnable();
                    }
                    else
                    {
                        SendDisable();
                    }
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && !_destroyed && gameObject && gameObject.activeInHierarchy;

        internal override void BecomeActive()
        {
            base.BecomeActive();
            if (_enabled && !_destroyed && gameObject.activeInHierarchy)
            {
                SendEnable();
            }
        }

        internal override void BecomeInactive()
        {
            if (_enabled)
            {
                SendDisable();
            }
        }

        private void SendEnable()
        {
            if (!_onEnableSent)
            {
                _onEnableSent = true;
                Messages.Send(this, "OnEnable");
            }
        }

        private void SendDisable()
        {
            if (_onEnableSent)
            {
                _onEnableSent = false;
                Messages.Send(this, "OnDisable");
            }
        }
    }

    /// <summary>Sends the engine's messages (Awake, Update, OnCollisionEnter2D ...) to the method of that name.</summary>
    public static class Messages
    {
        private static readonly Dictionary<(Type, string, bool), MethodInfo> Cache = new Dictionary<(Type, string, bool), MethodInfo>();

        public static MethodInfo Find(Type type, string message, bool withArgument = false)
        {
            if (Cache.TryGetValue((type, message, withArgument), out MethodInfo method))
            {
                return method;
            }
            for (Type t = type; t != null && method == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == message && m.GetParameters().Length <= (withArgument ? 1 : 0))
                    {
                        method = m;
                        break;
                    }
                }
            }
            Cache[(type, message, withArgument)] = method;
            return method;
        }

        /// <summary>Calls the message on the object if it has it; an exception is logged, as the engine does.</summary>
        public static bool Send(Object target, string message, object argument = null)
        {
            MethodInfo method = Find(target.GetType(), message, argument != null);
            if (method == null)
            {
                return false;
            }
            try
            {
                object result = method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
                // Here any message whose method returns an IEnumerator on a MonoBehaviour is
                // started as a coroutine, Awake, OnEnable and OnDisable included, unlike Unity,
                // where those three cannot be coroutines.
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
    }
}
