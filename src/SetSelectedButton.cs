/*
 * On enable, waits one frame, then selects a chosen object, or this object when none is assigned,
 * in the event system on the object tagged "InputSystem". It also records that object as the menu
 * hookup's last selection.
 */
using System.Collections;
using PeglinUI.ControllerSupport;
using Rewired.Integration.UnityUI;
using UnityEngine;

public class SetSelectedButton : MonoBehaviour
{
    public GameObject _objectToSet;

    private void OnEnable()
    {
        StartCoroutine(SetSelected());
    }

    IEnumerator SetSelected()
    {
        yield return null;

        if (_objectToSet == null)
            _objectToSet = this.gameObject;

        var inputSystem = GameObject.FindGameObjectWithTag("InputSystem");

        RewiredEventSystem rewiredEventSystem = inputSystem.GetComponent<RewiredEventSystem>();
        ControllerMenuHookup controllerMenuHookup = inputSystem.GetComponent<ControllerMenuHookup>();

        if (_objectToSet != null && rewiredEventSystem != null)
        {
            rewiredEventSystem.SetSelectedGameObject(_objectToSet);
            controllerMenuHookup.LastSelected = _objectToSet;
        }
    }
}
