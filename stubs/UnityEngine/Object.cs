// Stand-in for Unity's UnityEngine.Object: the base of engine objects, with the engine's null semantics
// (a destroyed object compares equal to null), Instantiate, Destroy and the Find functions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId;

        [NonSerialized] private readonly int _instanceId = ++_nextInstanceId;
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] private string _name;

        public virtual string name
        {
            get => _name ?? "";
            set => _name = value;
        }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return _destroyed;
            }
            return other is Object o && this == o;
        }

        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && !exists._destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null);
            bool yNull = ReferenceEquals(y, null);
            if (xNull && yNull)
            {
                return true;
            }
            if (yNull)
            {
                return x._destroyed;
            }
            if (xNull)
            {
                return y._destroyed;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, position, rotation);
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Clone(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Clone(original, parent, true, position, rotation);
        }

        /// <summary>Destroys the object at the end of the frame, or after t seconds.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!obj)
            {
                return;
            }
            if (t > 0f)
            {
                PlayerLoop.Schedule(Time.time + t, () => Destroy(obj));
                return;
            }
            PlayerLoop.QueueDestroy(obj);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so assets and scene objects are destroyed
        /// alike, unlike Unity, which refuses to destroy an asset unless it is passed as true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj)
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            _destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
            {
                go.transform.root.gameObject._dontDestroyOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object
        {
            return (T)FindObjectOfType(typeof(T), includeInactive);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            return FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public static Object FindObjectOfType(Type type, bool includeInactive = false)
        {
            return FindAll(type, includeInactive).FirstOrDefault();
        }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive = false)
        {
            return FindAll(type, includeInactive).ToArray();
        }

        private static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in PlayerLoop.GameObjects.ToList())
            {
                if (!go || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go._components.ToList())
                {
                    if (c && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
            foreach (ScriptableObject so in PlayerLoop.ScriptableObjects.ToList())
            {
                if (so && type.IsInstanceOfType(so))
                {
                    yield return so;
                }
            }
        }
    }
}
