// Stand-in for Unity's ScriptableObject: a data asset, made with CreateInstance (Awake, then OnEnable).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            // An abstract type throws here; Unity logs an error and returns null.
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillDefaults(instance);
            instance.Created();
            return instance;
        }

        internal void Created()
        {
            PlayerLoop.ScriptableObjects.Add(this);
            Messages.Send(this, "Awake");
            Messages.Send(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            Messages.Send(this, "OnDisable");
            Messages.Send(this, "OnDestroy");
            PlayerLoop.ScriptableObjects.Remove(this);
            base.DestroyNow();
        }
    }
}
