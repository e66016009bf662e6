/*
 * Holds a tutorial's save key and its localization keys on an object. The text property resolves
 * each key under the "Tutorial/" category into one translated page, keeping the order of the keys.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;
namespace Tutorial
{
    public class TutorialElement : MonoBehaviour
    {
        public string[] TutorialText
        {
            get
            {
                List<string> list = new List<string>();
                // A new list and array are built on every read, with one page per serialized key.
                // An empty key array yields zero pages.
                foreach (string term in this._tutorialTextLocKey)
                {
                    list.Add(LocalizationManager.GetTranslation("Tutorial/" + term, true, 0, true, false, null, null, true));
                }

                return list.ToArray();
            }
        }

        [FormerlySerializedAs("Name")]
        public string prefSaveKey;

        [FormerlySerializedAs("TutorialText")] [SerializeField]
        private string[] _tutorialTextLocKey;

        [Tooltip("Readonly, this is populated from the loc text onValidate")] [TextArea]
        public string textFromLoc;
    }
}
