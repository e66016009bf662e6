/*
 * Settings asset holding one label string per choice, with a per-index apply hook for subclasses.
 */
using Peglin.OdinSerializer;
using UnityEngine;

namespace PeglinUI.SettingsMenu
{
    [CreateAssetMenu(fileName = "GenericOption", menuName = "Options/Generic Option")]
    public class Option : SerializedScriptableObject
    {
        public string[] locStrings;
        public bool isTranslatable;

        /// <summary>
        /// Does nothing here, so choosing an index has no effect unless a subclass overrides it.
        /// </summary>
        public virtual void ApplyOption(int index)
        {
            
        }
    }
}
