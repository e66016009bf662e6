/*
 * Keeps something selected for controller navigation. Each frame, unless the game is paused, the
 * event system is checked. If it has no selection or its selection is inactive in the hierarchy,
 * this object is selected and recorded as the menu hookup's last selection. Under pointer-based
 * input the empty selection is left alone.
 */
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PeglinUI.ControllerSupport
{
    public class EnsureButtonSelectable : MonoBehaviour
    {
        private RewiredEventSystem _rewiredEventSystem;
        private ControllerMenuHookup _controllerMenuHookup;

        void Awake()
        {
            // Needs an object tagged InputSystem that carries both the RewiredEventSystem and the
            // ControllerMenuHookup.
            var inputSystem = GameObject.FindWithTag("InputSystem");
            _rewiredEventSystem = inputSystem.GetComponent<RewiredEventSystem>();
            _controllerMenuHookup = inputSystem.GetComponent<ControllerMenuHookup>();
        }

        void Update()
        {
            if (PauseMenu.Paused || _rewiredEventSystem == null) return;
            
            if (_rewiredEventSystem.currentSelectedGameObject == null ||
                !_rewiredEventSystem.currentSelectedGameObject.activeInHierarchy)
            {
                // Checked only once the selection is lost, so pointer input leaves it empty
                // instead of grabbing focus.
                if (ControllerInputManager.IsPointerBased)
                    return;
                
                _rewiredEventSystem.SetSelectedGameObject(gameObject);
                _controllerMenuHookup.LastSelected = gameObject;
            }
        }
    }
}
