/*
 * Holds a GameObject reference, hidden from the inspector, and returns it through
 * GetSelectableObject.
 */
using UnityEngine;

namespace PeglinUI.ControllerSupport
{
    public class SelectableObjectContainer : MonoBehaviour
    {
        [HideInInspector]
        public GameObject selectableObject;
        
        public GameObject GetSelectableObject() => selectableObject;
    }
}
