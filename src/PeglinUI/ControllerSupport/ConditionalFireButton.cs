/*
 * Shows the on-screen fire button's Canvas only while firing needs confirmation and the playfield
 * mouse detector is active. Visibility is checked again when the detector toggles, when the input
 * type changes, or when the game unpauses.
 */
using PeglinUI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.ControllerSupport
{
    public class ConditionalFireButton : MonoBehaviour
    {

        [SerializeField] Battle.PlayfieldMouseDetector _mouseDetector;

        Canvas _canvas;

        void Awake()
        {
            // Awake runs before OnEnable subscribes to the events below, so this call sets the
            // starting visibility.
            _canvas = GetComponent<Canvas>();
            UpdateInputType();
        }
        
        void OnEnable()
        {
            _mouseDetector.OnPlayfieldMouseDetectorToggled += UpdateInputType;
            ControllerInputManager.OnInputTypeChanged += UpdateInputType;
            PauseMenu.OnPauseToggled += UpdateStatusOnUnpause;
        }
        
        void OnDisable()
        {
            _mouseDetector.OnPlayfieldMouseDetectorToggled -= UpdateInputType;
            ControllerInputManager.OnInputTypeChanged -= UpdateInputType;
            PauseMenu.OnPauseToggled -= UpdateStatusOnUnpause;
        }

        void UpdateInputType()
        {
            UpdateFireButtonVisibility();
        }
        
        void UpdateFireButtonVisibility()
        {
            if (_canvas != null)
                _canvas.enabled = ControllerInputManager.RequireConfirmationToFire && _mouseDetector.isActiveAndEnabled;
        }

        void UpdateStatusOnUnpause(bool pause)
        {
            // Pausing leaves visibility as it is; only unpausing triggers a new check.
            if (pause)
            {
                return;
            }
            UpdateFireButtonVisibility();
        }
    }
}
