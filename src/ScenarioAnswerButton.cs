/*
 * Toggles the two hint images on a scenario answer button to match the input device. The pointer
 * image shows under pointer-based input, and the controller button image shows while this button
 * is selected and a non-mouse device is primary. The button follows input-type changes while
 * enabled and reacts to UI select and deselect events.
 */
using PeglinUI.ControllerSupport;
using Rewired;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScenarioAnswerButton : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    [HideInInspector]
    public int index = -1;

    public TextMeshProUGUI buttonTextContainer;
    public UnityEngine.UI.Image pointerImage;
    public UnityEngine.UI.Image controllerButtonImage;

    private UnityEngine.UI.Button _button;
    private RewiredEventSystem _rewiredEventSystem;

    private void OnEnable()
    {
        _button = GetComponent<Button>();
        // Finds the event system on the object tagged "InputSystem" on each enable, so
        // HandleInputTypeChange can check whether this button is the current selection.
        _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
        ControllerInputManager.OnInputTypeChanged += HandleInputTypeChange;

        HandleInputTypeChange();
    }

    private void OnDisable()
    {
        ControllerInputManager.OnInputTypeChanged -= HandleInputTypeChange;
    }

    private void HandleInputTypeChange()
    {
        // This path only turns the controller image on; OnDeselect is what hides it.
        if (!ControllerInputManager.IsPointerBased && _rewiredEventSystem.currentSelectedGameObject == gameObject)
        {
            controllerButtonImage.gameObject.SetActive(true);
        }

        pointerImage.enabled = ControllerInputManager.IsPointerBased;
    }

    public void OnSelect(BaseEventData eventData)
    {
        controllerButtonImage.gameObject.SetActive(ControllerInputManager.primaryInputType != InputType.Mouse);
        pointerImage.enabled = ControllerInputManager.primaryInputType == InputType.Mouse;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        controllerButtonImage.gameObject.SetActive(false);
        pointerImage.enabled = ControllerInputManager.primaryInputType == InputType.Mouse;
    }
}
