using DevionGames.UIWidgets;
using PeglinUI.ControllerSupport;
using Rewired;
using UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired.Integration.UnityUI;

namespace PeglinUI.ControllerSupport
{
    /// <summary>
    /// Keeps menu focus coherent between pointer and controller, returning focus to the last
    /// selected item when navigation input comes in.
    /// </summary>
    public class ControllerMenuHookup : MonoBehaviour
    {

        public bool firstSelectedWithMouse; //set this for menus whose first item should be selectable with the mouse
         GameObject _lastSelected;
        bool _lastSelectedChangedThisTurn = false;
        /// <summary>
        /// A value set from outside is kept for one frame instead of being overwritten by the
        /// current selection.
        /// </summary>
        public GameObject LastSelected
        {
            set
            {
                _lastSelected = value;
                _lastSelectedChangedThisTurn = true;
            }
        }

        
        const int REWIRED_PLAYER_ID = 0; 
        
        Player _player; // The Rewired Player
        RewiredEventSystem _rewired;

        void Start () {
            // get script references
            _rewired = GetComponent<RewiredEventSystem>();
            _player = ReInput.players.GetPlayer(REWIRED_PLAYER_ID);
            
            // For non-controller input the starting selection is cleared but saved, so the first
            // navigation input can restore it.
            if (ControllerInputManager.primaryInputType != InputType.Controller && !firstSelectedWithMouse)
            {
                _lastSelected = _rewired.firstSelectedGameObject;
                _rewired.firstSelectedGameObject = null;
                _rewired.SetSelectedGameObject(null);
            }
        }

      
        void LateUpdate () {
            // Skips one frame after LastSelected is set so that value is not replaced.
            if (_lastSelectedChangedThisTurn)
            {
                _lastSelectedChangedThisTurn = false;
                return;
            }
            
            if (_rewired.currentSelectedGameObject != null)
            {
                 _lastSelected = _rewired.currentSelectedGameObject;
            }
            
            // If the selected object changes due to mouse hovering over a button, 
            // bring focus back to the previously-selected button once the mouse is no longer over that button (Example: map screen with mouse hovering over the piechart)
            if (!Mathf.Approximately(_player.GetAxis("UIHorizontal"), 0f) || (!Mathf.Approximately(_player.GetAxis("UIVertical"), 0f)
                && _rewired.currentSelectedGameObject == null))
            {
                _rewired.SetSelectedGameObject(_lastSelected);
            }
        }

    }
}
