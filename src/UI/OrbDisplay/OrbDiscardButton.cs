/*
 * Drives the in-battle discard button: it shows the used and maximum discard counts, plays hover
 * and discard animations, and raises a static click event from a mouse press or the Back action.
 * An orb counts as active from the moment the active orb finishes scaling until a shot is fired.
 * Discarding is allowed only in that window, and only while the discard count is below its
 * maximum. Update checks that condition every frame and shows or hides the gamepad prompt when it
 * changes.
 */
using PeglinUI;
using PeglinUI.ControllerSupport;
using Rewired;
using TMPro;
using UnityEngine;

namespace UI.OrbDisplay
{
    public class OrbDiscardButton : MonoBehaviour
    {
        public delegate void OrbDiscardEvent();

        /// <summary>
        /// Static events start with an empty delegate so they can be invoked without a null check,
        /// and handlers are shared across all instances.
        /// </summary>
        public static OrbDiscardEvent OnOrbDiscardButtonClicked = delegate { };
        public static OrbDiscardEvent OnDiscardFinished = delegate { };

        private static readonly int HoveringParam = Animator.StringToHash("Hovering");
        private static readonly int OrbDiscardedParam = Animator.StringToHash("OrbDiscarded");

        [SerializeField] private BattleController _battleController;
        [SerializeField] private GameObject gamepadPrompt;

        private Animator _anim;
        private TMP_Text _text;
        private Player _player;

        /// <summary>
        /// _orbActive gates discarding between orb-ready and shot-fired, while _hovering remembers
        /// the pointer so the hover animation can resume once an orb becomes ready.
        /// </summary>
        private bool _orbActive;
        private bool _hovering;
        /// <summary>
        /// Last CanDiscard result seen by Update, so the prompt is toggled only when that result
        /// changes. Because it starts false, the prompt is first shown the frame discarding becomes
        /// possible.
        /// </summary>
        private bool _cachedCanDiscard;

        private void Start()
        {
            _anim = GetComponent<Animator>();
            _text = GetComponentInChildren<TMP_Text>();
            // Player 0's Rewired input supplies the Back action that Update polls.
            _player = ReInput.players.GetPlayer(0);

            UpdateDiscardCount();
        }

        private void OnEnable()
        {
            BattleController.OnAttackStarted += UpdateDiscardCount;
            BattleController.OnReloadStarted += UpdateDiscardCount;
            BattleController.OnOrbDiscarded += OrbDiscarded;
            ControllerInputManager.OnInputTypeChanged += InputTypeChanged;
            DeckInfoManager.onActiveOrbScaleCompleted += ActiveOrbReady;
            PachinkoBall.OnShotFired += ShotFired;
        }


        private void OnDisable()
        {
            BattleController.OnAttackStarted -= UpdateDiscardCount;
            BattleController.OnReloadStarted -= UpdateDiscardCount;
            BattleController.OnOrbDiscarded -= OrbDiscarded;
            ControllerInputManager.OnInputTypeChanged -= InputTypeChanged;
            DeckInfoManager.onActiveOrbScaleCompleted -= ActiveOrbReady;
            PachinkoBall.OnShotFired -= ShotFired;
        }

        private void OrbDiscarded()
        {
            _anim.SetTrigger(OrbDiscardedParam);
            UpdateDiscardCount();
            // If discarding is no longer possible, for example because the count now equals the
            // maximum, the hover animation is dropped even while the pointer stays over the
            // button.
            if (!CanDiscard())
            {
                _anim.SetBool(HoveringParam, false);
            }
        }

        private void ActiveOrbReady()
        {
            _orbActive = true;

            if (CanDiscard() && _hovering)
                _anim.SetBool(HoveringParam, true);

            // Raised on every orb-ready, not only after a discard.
            OnDiscardFinished?.Invoke();
        }

        private void ShotFired(Vector2 aimVector)
        {
            _orbActive = false;
        }

        private void Update()
        {
            // Back raises a discard request unless input is touch, the game is paused or a
            // blocking window is open. The event fires without checking CanDiscard, just as
            // OnMouseDown does.
            if (ControllerInputManager.primaryInputType != InputType.Touch)
            {
                if (_player.GetButtonDown("Back") && !PauseMenu.Paused && !GameBlockingWindow.windowOpen)
                {
                    OnOrbDiscardButtonClicked();
                }
            }

            // Example: with a maximum of 3 and 2 used, an active orb shows the prompt; the third
            // discard makes CanDiscard false, and the prompt is hidden on the next frame.
            if (_cachedCanDiscard != CanDiscard())
            {
                _cachedCanDiscard = CanDiscard();
                gamepadPrompt.SetActive(_cachedCanDiscard);
            }
        }

        public void OnMouseEnter()
        {
            _hovering = true;
            if (CanDiscard())
                _anim.SetBool(HoveringParam, true);
        }

        public void OnMouseExit()
        {
            _hovering = false;
            _anim.SetBool(HoveringParam, false);
        }

        private void OnMouseDown()
        {
            OnOrbDiscardButtonClicked();
        }

        private void UpdateDiscardCount()
        {
            // Shown as used over maximum, for example "1/3" after one discard out of three.
            _text.text = _battleController.NumShotsDiscarded + "/" + _battleController.MaxDiscardedShots;
        }

        private bool CanDiscard()
        {
            return _orbActive && _battleController.NumShotsDiscarded < _battleController.MaxDiscardedShots;
        }

        private void InputTypeChanged()
        {
            // Only non-pointer input updates the prompt here; switching to pointer input leaves it
            // as it was.
            if (!ControllerInputManager.IsPointerBased && gamepadPrompt != null)
            {
                gamepadPrompt.SetActive(CanDiscard());
            }
        }
    }
}
