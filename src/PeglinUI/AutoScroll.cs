/*
 * Scrolls a ScrollRect from top to bottom on its own after a delay, using a DOTween sequence built
 * on each enable, and hands control to the player as soon as they drag, turn the mouse wheel or
 * push the vertical axis. StopTween is where the sequence gets killed, and once killed the auto
 * scroll does not resume until the component is enabled again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace PeglinUI {
    public class AutoScroll : MonoBehaviour, IBeginDragHandler {
        public float startDelay = 2f;

        [Tooltip("If a heightrect is provided, this is scrollspeed, otherwise it's seconds to scroll")]
        public float scrollSpeed = 10f;

        public RectTransform heightRect;

        public float controllerScrollSpeed = 1f;

        private ScrollRect _scrollRect;

        private Sequence _sequence;

        private bool _tweening;

        private Rewired.Player _player;

        private void OnEnable() {
            _player = Rewired.ReInput.players.GetPlayer(0);
            _scrollRect = GetComponent<ScrollRect>();
            _scrollRect.normalizedPosition = Vector2.up;
            // The duration is either scrollSpeed seconds, or the height of heightRect divided by
            // scrollSpeed; for example a 500-unit rect at speed 10 scrolls for 50 seconds after
            // the startDelay interval.
            _sequence = DOTween.Sequence().AppendInterval(startDelay).Append(_scrollRect.DOVerticalNormalizedPos(0f, heightRect == null ? scrollSpeed : heightRect.rect.height / scrollSpeed)).SetEase(Ease.Linear);
            _tweening = true;
        }

        public void OnBeginDrag(PointerEventData eventData) {
            StopTween();
        }

        private void OnDisable() {
            StopTween();
        }

        private void StopTween() {
            if (_sequence != null && _sequence.IsActive()) {
                _sequence.Kill();
                _tweening = false;
            }
        }

        private void Update() {
            float verticalInput = _player.GetAxis("Vertical");
            // The 0.05 dead zone keeps small stick drift from cancelling the auto scroll.
            if (Mathf.Abs(verticalInput) > 0.05f) {
                if (_tweening) {
                    StopTween();
                }
                float scrollDelta = verticalInput * controllerScrollSpeed * Time.deltaTime;
                Vector2 normalizedPosition = _scrollRect.normalizedPosition;
                normalizedPosition.y = Mathf.Clamp(normalizedPosition.y + scrollDelta, 0f, 1f);
                _scrollRect.normalizedPosition = normalizedPosition;
            }
            if (Input.mouseScrollDelta.magnitude > 0.1f) {
                StopTween();
            }
        }
    }
}
