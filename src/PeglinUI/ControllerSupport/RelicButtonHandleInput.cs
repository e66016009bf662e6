/*
 * Shows a relic's tooltip and a selection arrow when this relic button is selected by the event
 * system or entered by the pointer. They are hidden on deselect, pointer exit or disable.
 * Highlight reads the relic from a child RelicIcon, moves the arrow to this object's x, and pulls
 * the event system's selection onto this object when something else is selected. FixAlignment
 * waits for the end of the frame and re-highlights only if this object is still the current
 * selection.
 */
using System.Collections;
using Relics;
using PeglinUtils;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.ControllerSupport
{
    public class RelicButtonHandleInput : MonoBehaviour, ISelectHandler, IEventSystemHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public Image selectionArrow;
        private RewiredEventSystem _rewiredEventSystem;
        /// <summary>
        /// Set after Highlight on pointer enter, and read by FixAlignment to choose whether the
        /// tooltip follows the mouse.
        /// </summary>
        private bool _hovering;
        /// <summary>
        /// Guards UnHighlight so the tooltip is hidden only after a Highlight.
        /// </summary>
        private bool _highlighted;
        private Relic _relic;

        public void Start()
        {
            var inputSystem = GameObject.FindWithTag("InputSystem");
            _rewiredEventSystem = inputSystem.GetComponent<RewiredEventSystem>();
            // Start and StartFixAlignmentRoutine both queue the end-of-frame re-highlight.
            StartCoroutine(FixAlignment());
        }

        private void OnDisable()
        {
            if (_highlighted)
            {
                UnHighlight();
            }
        }

        public void StartFixAlignmentRoutine()
        {
            StartCoroutine(FixAlignment());
        }
        
        private IEnumerator FixAlignment()
        {
            // Positions are read at the end of the frame rather than at the moment of the call.
            yield return WaitObjectAllocator.waitForEndOfFrame;

            if (_rewiredEventSystem.currentSelectedGameObject == this.gameObject)
            {
                // When not hovering this passes true, so the tooltip follows the mouse; while
                // hovering it passes false.
                Highlight(!_hovering);
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            Highlight(false);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            UnHighlight();
        }

        public void OnPointerEnter(PointerEventData ped)
        {
            Highlight(true);
            _hovering = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            UnHighlight();
            _hovering = false;
        }

        void Highlight(bool followMouse)
        {
            _highlighted = true;
            
            var icon = GetComponentInChildren<RelicIcon>();
            _relic = icon.relic;
            if (selectionArrow != null)
            {
                // The arrow keeps its own y and z and takes only this object's x.
                var arrowPos = selectionArrow.rectTransform.position;
                // CAN'T GET TRUE X POS FOR WHATEVER REASON
                arrowPos.x = transform.position.x;
                selectionArrow.transform.position = arrowPos;
                selectionArrow.enabled = true;
            }
            
            if (_relic != null)
            {
                // Skipped when the child icon has no relic; the arrow is still shown.
                TooltipManager.Instance.ShowTooltipRelic(_relic, icon.transform.position, icon.tooltipAnchor, followMouse);
            }
            
            // A null selection is left null, so pointer hover only moves an existing selection and
            // does not create one.
            if (_rewiredEventSystem.currentSelectedGameObject != null &&
                 _rewiredEventSystem.currentSelectedGameObject != gameObject)
            {
                _rewiredEventSystem.SetSelectedGameObject(gameObject);
            }
        }
        
        private void UnHighlight()
        {
            // A deselect or pointer exit with no earlier highlight does not hide the tooltip.
            if (_highlighted)
            {
                _highlighted = false;
                
                TooltipManager.Instance.HideTooltip();

                if (selectionArrow != null)
                {
                    selectionArrow.enabled = false;
                }
            }
        }
    }
}
