// Stand-in for the engine's object duplication behind Object.Instantiate: clones a GameObject tree, copies
// each component's serialized fields and remaps references that point inside the cloned tree to the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly object Skip = new object();

        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object copy;
                if (original is ScriptableObject)
                {
                    copy = (Object)Activator.CreateInstance(original.GetType(), true);
                    CopyFields(original, copy, new Dictionary<Object, Object>());
                    copy.name = original.name + "(Clone)";
                    ((ScriptableObject)copy).Created();
                }
                else
                {
                    // Objects other than GameObjects, components and ScriptableObjects get a
                    // memberwise copy with a fresh instance ID, so their reference-type fields
                    // stay shared with the original. Unity instead gives such an asset, a Material
                    // for example, its own copy of the data.
                    copy = (Object)ShallowCopy(original);
                    copy.name = original.name + "(Clone)";
                }
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject root = CreateTree(sourceGo, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            root.name = sourceGo.name + "(Clone)";
            Transform t = root.transform;
            if (parent != null)
            {
                t.SetParentSilently(parent, worldSpace);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation ?? Quaternion.identity;
            }
            root.ActivateTree();
            return original is GameObject ? root : map[original];
        }

        private static GameObject CreateTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform.GetType(), true);
            go.tag = source.tag;
            go.layer = source.layer;
            go._activeSelf = source.activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source._components)
            {
                if (c is Transform || !c)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform._children)
            {
                GameObject childCopy = CreateTree(child.gameObject, map);
                childCopy.transform.SetParentSilently(go.transform, false);
            }
            return go;
        }

        private static object ShallowCopy(object o)
        {
            MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            object copy = clone.Invoke(o, null);
            if (o is Object)
            {
                typeof(Object).GetField("_instanceId", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(copy, new Object().GetInstanceID());
            }
            return copy;
        }

        /// <summary>Copies the fields that the engine serializes from one object to another of the same type.</summary>
        public static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object value = CopyValue(f.GetValue(from), map, depth);
                if (value != Skip)
                {
                    f.SetValue(to, value);
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            Type type = value.GetType();
            // Past nesting depth 10 the value is returned as is, so the clone shares that object
            // with the original. Unity's serializer instead stops at its depth limit and copies
            // nothing deeper.
            if (type.IsPrimitive || type.IsEnum || value is string || depth > 10)
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), map, depth + 1);
                    copy.SetValue(item == Skip ? null : item, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object itemCopy = CopyValue(item, map, depth + 1);
                    copy.Add(itemCopy == Skip ? null : itemCopy);
                }
                return copy;
            }
            if (!IsSerializable(type))
            {
                // A struct outside the stub assembly that lacks Serializable is still copied by
                // value here. Unity would not serialize it, and the clone would keep the value its
                // own constructor set.
                return type.IsValueType ? value : Skip;
            }
            object result = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? ShallowCopy(value)
                : Activator.CreateInstance(type, true);
            CopyFields(value, result, map, depth + 1);
            return result;
        }

        /// <summary>
        /// Gives the serialized fields that are still null the empty values the engine's deserializer gives
        /// an object loaded from a scene or asset: "" for strings, empty arrays and lists, new plain objects.
        /// </summary>
        public static void FillDefaults(object target, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null || depth > 7)
                {
                    continue;
                }
                Type type = f.FieldType;
                object value = null;
                if (type == typeof(string))
                {
                    value = "";
                }
                else if (type.IsArray)
                {
                    value = Array.CreateInstance(type.GetElementType(), 0);
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    value = Activator.CreateInstance(type);
                }
                else if (type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && IsSerializable(type)
                         && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    value = Activator.CreateInstance(type, true);
                    FillDefaults(value, depth + 1);
                }
                if (value != null)
                {
                    f.SetValue(target, value);
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            return type.Assembly == typeof(Cloner).Assembly
                || type.IsSerializable && type.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(type);
        }

        private static FieldInfo[] SerializedFields(Type type)
        {
            if (FieldCache.TryGetValue(type, out FieldInfo[] cached))
            {
                return cached;
            }
            var fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Cloner).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    {
                        fields.Add(f);
                    }
                }
            }
            cached = fields.ToArray();
            FieldCache[type] = cached;
            return cached;
        }
    }
}
