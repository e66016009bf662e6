/*
 * Moves controller focus into a submenu and back out. On enable it hides the previous menu or
 * makes its CanvasGroup non-interactable, then focuses firstActiveInMenu. On disable it restores
 * the previous menu, clears the selection and focuses setActiveOnReturn. AssignActive always
 * records the target as the hookup's LastSelected, but it sets the event system selection only for
 * non-pointer input or when forceFirstSelectionOnMouseInput is set.
 */
using Rewired.Integration.UnityUI;
using UnityEngine;

namespace PeglinUI.ControllerSupport
{
    public class SubMenuControllerConnection : MonoBehaviour
    {
        [Tooltip("GameObject that we want to completely disable while this menu is active")]
        public GameObject prevMenuToHide;
        [Tooltip("CanvasGroup - Alternative if the prev menu is still visible and we just don't want it interactable")]
        public CanvasGroup prevMenuCanvasGroup;
        public GameObject firstActiveInMenu;
        public GameObject setActiveOnReturn;
        public bool forceFirstSelectionOnMouseInput;

        private ControllerMenuHookup _controllerMenuHookup;
        private RewiredEventSystem _rewiredEventSystem;

        void OnEnable()
        {
            if (prevMenuToHide != null)
                prevMenuToHide.SetActive(false);
            
            if (prevMenuCanvasGroup != null)
                prevMenuCanvasGroup.interactable = false;
            
            // Looked up on each enable, and OnDisable uses the references stored here.
            _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            _controllerMenuHookup = _rewiredEventSystem.GetComponent<ControllerMenuHookup>();
            AssignActive(firstActiveInMenu);
        }
        
        void OnDisable()
        {
            if (prevMenuToHide != null)
                prevMenuToHide.SetActive(true);
            
            if (prevMenuCanvasGroup != null)
                prevMenuCanvasGroup.interactable = true;
            
            // Cleared first, so if AssignActive returns early nothing stays selected from the
            // submenu.
            _rewiredEventSystem.SetSelectedGameObject(null);
            
            AssignActive(setActiveOnReturn);
        }


        void AssignActive(GameObject toAssign)
        {
            // A null target changes neither LastSelected nor the selection.
            if (toAssign == null)
                return;

            _controllerMenuHookup.LastSelected = toAssign;

            if (!ControllerInputManager.IsPointerBased)
            {
                _rewiredEventSystem.SetSelectedGameObject(toAssign);

                // Under controller input, a ButtonHandleHover on the target is highlighted
                // directly; the mouse path below does not do this.
                var probablyBH = toAssign.GetComponent<UI.ButtonHandleHover>();
                if (probablyBH != null)
                {
                    probablyBH.Highlight();
                }
            }
            else if (forceFirstSelectionOnMouseInput)
            {
                _rewiredEventSystem.SetSelectedGameObject(toAssign);
            }
        }
    }
}
