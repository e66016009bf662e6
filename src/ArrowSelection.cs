/*
 * Toggles this object's Image so an arrow appears only while its target is the Rewired event
 * system's current selection. The target is the override object or the parent, fixed on enable.
 * The event system reference is assigned from outside, by RewiredEventFinder.
 */
using PeglinUI.ControllerSupport;
using UnityEngine;
using UnityEngine.UI;
using Rewired.Integration.UnityUI;

public class ArrowSelection : MonoBehaviour
{
    public GameObject overrideParent;
    [HideInInspector]public RewiredEventSystem rewiredEventSystem;

    Image _image;
    GameObject _selectable;

    private void OnEnable()
    {
        if (_image == null) { _image = GetComponent<Image>(); }
        _image.enabled = false;
        _selectable = overrideParent != null ? overrideParent : transform.parent.gameObject;
    }

    private void Update() {
        // Under pointer input neither branch runs, so the image keeps whatever state it last had.
        if (rewiredEventSystem == null || ControllerInputManager.IsPointerBased)
        {
            return;
        }
        
        if (!_image.enabled && rewiredEventSystem.currentSelectedGameObject == _selectable) {
            _image.enabled = true;
        } else if (_image.enabled && rewiredEventSystem.currentSelectedGameObject != _selectable) {
            _image.enabled = false;
        }
    }
}
