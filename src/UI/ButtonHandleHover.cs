/*
 * Drives the hover look of a UI button. When the pointer enters or the button is selected, it
 * swaps the text colour, shows extra objects, tweens the scale up and lets a child Animator play;
 * leaving or deselecting reverses each step. Select and pointer-enter both raise the static
 * OnUIButtonHover event with noteOffset, but a select arriving while _hovering is true raises
 * nothing. Awake must run first, since it caches the rest scale, original text colour and Animator
 * speed that UnHighlight restores.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem.Wrappers;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    /// <summary>
    /// Helper script that handles swapping the text colour and also scaling the button
    /// </summary>
    public class ButtonHandleHover : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public delegate void UIButtonHover(int noteOffset);
        /// <summary>
        /// Passed unchanged to every OnUIButtonHover listener.
        /// </summary>
        public int noteOffset = 0;
        /// <summary>
        /// When true, pointer entry does not raise OnUIButtonHover, so only selection raises it.
        /// </summary>
        public bool onlyControllerSfx = false;

        /// <summary>
        /// Starts as an empty delegate so it can be invoked with no subscribers and no null check.
        /// </summary>
        public static UIButtonHover OnUIButtonHover = delegate { };

        [Tooltip("Change the text colour of the button")]
        public bool                         changeStyle = true;
        public bool                         controlAnimation = true;
        public bool                         highlight = true;
        /// <summary>
        /// Left at Vector2.one, neither Highlight nor UnHighlight touches the scale.
        /// </summary>
        public Vector2                      hoverScale = Vector2.one;
        private Vector2                     initialScale = Vector2.one;
        public Color                        swapColor = Color.white;
        private Color                       _origTextColor = Color.black;
        private TMP_Text                    _text;
        private Animator                    _animator;
        /// <summary>
        /// Holds the Animator's speed from Awake, which Highlight restores after the Animator was
        /// frozen at 0.
        /// </summary>
        private float                       _cachedAnimSpeed;
        public GameObject[]                 toggleObjects;
        private bool                        _hovering;
        private RewiredEventSystem          _eventSystem;
        private StandardUIResponseButton    _dialogueResponse;

        /// <summary>
        /// Attempt to find a TMP Text object on this gameObject or its children
        /// </summary>
        public void Awake()
        {
            _dialogueResponse = GetComponent<StandardUIResponseButton>();
            // Awake needs an object tagged InputSystem carrying a RewiredEventSystem in the scene.
            _eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            _animator = GetComponentInChildren<Animator>();
            // The scale at rest, which UnHighlight returns to.
            initialScale = transform.localScale;

            // The Animator stays paused at rest and only plays while highlighted.
            if (_animator != null && _animator.enabled && controlAnimation)
            {
                _cachedAnimSpeed = _animator.speed;
                _animator.speed = 0;
            }

            if (_text != null)
                return;

            _text = GetComponentInChildren<TMP_Text>();

            if (_text != null)
                _origTextColor = _text.color;
        }

        /// <summary>
        /// Resets at once, without a tween, so the button is not still highlighted when it is
        /// enabled again.
        /// </summary>
        public void OnDisable()
        {
            if (!highlight)
                return;

            UnHighlight(false);
        }

        #region UI Events

        public void OnSelect(BaseEventData eventData)
        {
            // A pointer already over the button has highlighted it and raised the event, so
            // selection adds nothing.
            if (!_hovering) {
                if (highlight) {
                    Highlight();
                }
                // Raised even when highlight is false.
                OnUIButtonHover(noteOffset);
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (!highlight)
                return;

            UnHighlight();
        }

        public void OnPointerEnter(PointerEventData ped)
        {
            // Unlike selection, the pointer highlights whatever the highlight flag says.
            Highlight();

            if(!onlyControllerSfx)
                OnUIButtonHover(noteOffset);

            _hovering = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            UnHighlight();
            _hovering = false;
        }

        #endregion

        #region Utility functions

        public void Highlight()
        {
            if (changeStyle)
            {
                if (_text == null)
                    _text = GetComponentInChildren<TMP_Text>();

                if (_text != null)
                {
                    _text.color = swapColor;
                }
            }

            if (toggleObjects != null && toggleObjects.Length > 0)
            {
                foreach (var obj in toggleObjects)
                {
                    obj.SetActive(true);
                }
            }

            // Dialogue response buttons move the event system's selection to themselves on hover,
            // so mouse and controller share one selected button.
            if(_dialogueResponse != null && _eventSystem.currentSelectedGameObject != gameObject)
                _eventSystem.SetSelectedGameObject(gameObject);

            if (hoverScale != Vector2.one)
            {
                // DOTween scales to hoverScale over 0.2 seconds.
                transform.DOScale(hoverScale, .2f);
            }

            if (_animator != null && _animator.enabled && controlAnimation)
            {
                _animator.speed = _cachedAnimSpeed;
            }
        }

        private void UnHighlight(bool tween = true)
        {
            // Restores the colour cached in Awake.
            if (changeStyle && _text != null)
                _text.color = _origTextColor;

            if (toggleObjects != null && toggleObjects.Length > 0)
            {
                foreach (var obj in toggleObjects)
                {
                    obj.SetActive(false);
                }
            }

            if (hoverScale != Vector2.one)
            {
                // OnDisable passes false to snap straight back to the rest scale.
                if (tween)
                    transform.DOScale(initialScale, .2f);
                else
                    transform.localScale = initialScale;
            }

            if (_animator != null && _animator.enabled && controlAnimation)
            {
                // Freezes the Animator again, matching the paused state set in Awake.
                _animator.speed = 0;
            }
        }

        #endregion
    }
}
