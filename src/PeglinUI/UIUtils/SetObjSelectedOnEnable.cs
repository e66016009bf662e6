/*
 * Each time this object is enabled, makes objectToSelect the current EventSystem selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeglinUI.UIUtils
{
    public class SetObjSelectedOnEnable : MonoBehaviour
    {
        public GameObject objectToSelect;
        private void OnEnable()
        {
            EventSystem.current.SetSelectedGameObject(objectToSelect);
        }
    }
}
