/*
 * Shows one orb in the battle's upcoming-orb queue. Initialize copies the sprite, colour, scale,
 * animator and level frame from the orb prefab and keeps its Attack for tooltips. To become the
 * active orb it needs PreSetActive and then SetActive. It then takes the sprite of the active
 * pachinko ball's "Sprite" child and follows that child's rotation each frame until a shot is
 * fired. It also shows a persist count. Tooltips open after 0.2 s of mouse hover or at once on
 * controller selection. Pressing the active orb raises OrbDiscardButton.OnOrbDiscardButtonClicked.
 */
using Battle;
using Battle.Attacks;
using TMPro;
using UI.OrbDisplay;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeglinUI.OrbDisplay
{
    public class UpcomingOrbDisplay : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField]
        Vector3 _widgetOffset = new Vector3(5.0f, 0f);

        /// <summary>
        /// Seconds of hover, counted up in OnMouseOver, before the tooltip opens.
        /// </summary>
        const float HOVER_MOUSE_TIME = 0.2f;

        /// <summary>
        /// Set by SetActive. It gates rotation tracking, the crit sprite swap and discard-on-press.
        /// </summary>
        bool _isActiveOrb;

        [SerializeField] GameObject _infoWidgetPrefab;

        [SerializeField] CanvasGroup _textCanvas;

        [SerializeField] SpriteRenderer _levelSpecificFrame;

        [SerializeField] Sprite _orbLevel2Sprite;

        [SerializeField] Sprite _orbLevel3Sprite;

        [SerializeField] GameObject _mainOrbLevelFrameMask;
        public GameObject mainOrbLevelFrameMask => _mainOrbLevelFrameMask;

        [SerializeField] GameObject _selectionIndicator;

        BattleController _battleController;

        ObjectPoolerDict _orbInfoWidgetPool;
        Canvas _orbInfoCanvas;

        GameObject _infoWidgetGameObject;

        float _mouseOverTime;

        /// <summary>
        /// Shared by the hover and controller paths, so a hover does not reopen a tooltip that is
        /// already shown. HideTooltipIfEnabled hides the tooltip only when this is set.
        /// </summary>
        bool _isTooltipDisplaying;
        bool _isShowingTooltipWithControllerInput;

        Animator _animator;

        SpriteRenderer _renderer;

        CircleCollider2D _collider;

        /// <summary>
        /// The "Sprite" child of the battle's active pachinko ball, set by
        /// UpdateAimTrackingTransform.
        /// </summary>
        Transform _aimingShotTransform;

        /// <summary>
        /// Set when any shot fires and cleared by UpdatePersistentOrb, so the display stops
        /// following the aim once the ball is launched.
        /// </summary>
        bool _blockTracking;

        public delegate void DiscardTriggered();
        public static DiscardTriggered OnDiscardTriggered = () => {};

        // This is publicly accessible so the orb displays can get battle parameters when requested
        Attack _attack;
        public Attack attack => _attack;

        /// <summary>
        /// Initialize uses _renderer, so Awake must have run before Initialize is called.
        /// </summary>
        void Awake()
        {
            _battleController = FindObjectOfType<BattleController>();
            _renderer = GetComponent<SpriteRenderer>();
        }

        public void Initialize(GameObject orbPrefab, ObjectPoolerDict orbInfoWidgetPool, Canvas orbInfoCanvas)
        {
            PachinkoBall pachBall = orbPrefab.GetComponent<PachinkoBall>();
            _collider = GetComponent<CircleCollider2D>();

            _renderer.sprite = pachBall.sprite;
            _renderer.color = pachBall.color;

            #region Size seemingly based on texture - this is not the case.
            // seems to just be a uniform scaler
            Vector3 spriteScale = pachBall.GetComponentInChildren<SpriteRenderer>().transform.localScale;
            // Scales the display by the sprite's x scale and divides the collider radius by the
            // same factor, so the collider's world size is unchanged. A scale of 2 doubles the
            // transform and halves the radius.
            transform.localScale *= spriteScale.x;
            _collider.radius /= spriteScale.x;
            #endregion

            Animator newAnim = orbPrefab.GetComponentInChildren<Animator>();
            // Borrows the prefab's animator controller only if that animator is enabled. Speed 0
            // holds it still.
            if (newAnim != null && newAnim.enabled) {
                _animator = GetComponent<Animator>();
                _animator.runtimeAnimatorController = newAnim.runtimeAnimatorController;
                _animator.speed = 0f;
            }

            _attack = orbPrefab.GetComponent<Attack>();
            // Assemball orbs show their display level instead of their Attack level.
            int attackOrbLevel = _attack.Level;

            AssemballAttack asAttack = _attack as AssemballAttack;
            if (asAttack != null) {
                attackOrbLevel = asAttack.GetAssemballDisplayLevel();
            }

            // Only levels 2 and 3 swap the frame sprite. Any other level keeps the frame's
            // existing sprite.
            if (attackOrbLevel > 1 || _attack.NextLevelPrefab != null) {
                if (attackOrbLevel == 2) {
                    _levelSpecificFrame.sprite = _orbLevel2Sprite;
                }
                else if (attackOrbLevel == 3) {
                    _levelSpecificFrame.sprite = _orbLevel3Sprite;
                }
            }

            // Requery for battle parameters:
            _attack.UpdateBattleParameters();

            _orbInfoWidgetPool = orbInfoWidgetPool;
            _orbInfoCanvas = orbInfoCanvas;
        }

        /// <summary>
        /// Refreshes the board and battle values the tooltip reads.
        /// </summary>
        public void UpdateDetails()
        {
            if (_attack != null) {
                _attack.UpdateBoardDetails();
                _attack.UpdateBattleParameters();
            }
        }

        void OnEnable()
        {
            BattleController.onCriticalHitActivated += HandleCriticalHit;
            BattleController.OnBallCreationComplete += UpdateAimTrackingTransform;
            PlayerHealthController.OnHealthDepleted += DisableCollider;
            PachinkoBall.OnShotFired += HandleShotFired;
            InventoryViewController.onInventoryViewToggled += InventoryViewToggled;
        }

        void OnDisable()
        {
            BattleController.onCriticalHitActivated -= HandleCriticalHit;
            BattleController.OnBallCreationComplete -= UpdateAimTrackingTransform;
            PlayerHealthController.OnHealthDepleted -= DisableCollider;
            PachinkoBall.OnShotFired -= HandleShotFired;
            InventoryViewController.onInventoryViewToggled -= InventoryViewToggled;
        }

        /// <summary>
        /// On a crit, an active orb with ChangeSpriteOnCrit swaps sprites. An orb that starts dull
        /// gets the sprite from its Attack's renderer, and any other gets dullSprite.
        /// </summary>
        void HandleCriticalHit()
        {
            if (_isActiveOrb && _attack != null) {
                Battle.Pachinko.BallBehaviours.ChangeSpriteOnCrit spriteModifier = _attack.GetComponent<Battle.Pachinko.BallBehaviours.ChangeSpriteOnCrit>();
                if (spriteModifier != null) {
                    SpriteRenderer spriteRenderer = _attack.GetComponentInChildren<SpriteRenderer>();
                    if (spriteModifier.startsDull) {
                        _renderer.sprite = spriteRenderer.sprite;
                    }
                    else {
                        _renderer.sprite = spriteModifier.dullSprite;
                    }
                }
            }
        }

        void Update()
        {
            // Copies the aiming ball sprite's rotation, so the display turns with the aim.
            if (_isActiveOrb && !_blockTracking && _aimingShotTransform != null) {
                transform.rotation = _aimingShotTransform.rotation;
            }
        }

        /// <summary>
        /// Controller selection opens the tooltip immediately, with no hover delay, offset one unit
        /// down.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            _isTooltipDisplaying = true;
            _isShowingTooltipWithControllerInput = true;
            TooltipManager.Instance.ShowTooltipOrb(_attack, transform.position, new Vector3(0f, -1.0f), false);

            _selectionIndicator.SetActive(true);
        }

        public void OnDeselect(BaseEventData data)
        {
            _isShowingTooltipWithControllerInput = false;

            HideTooltipIfEnabled();

            _selectionIndicator.SetActive(false);
        }

        /// <summary>
        /// Re-enables aim tracking. A level of 0 or more shows "x (level + 2)", so level 0 reads "x
        /// 2". A negative level hides the text by alpha.
        /// </summary>
        public void UpdatePersistentOrb(int persistLevel)
        {
            _blockTracking = false;
            if (persistLevel >= 0) {
                _textCanvas.gameObject.SetActive(true);
                _textCanvas.alpha = 1f;
                _textCanvas.GetComponentInChildren<TMP_Text>().text = "x " + (persistLevel + 2).ToString();
            }
            else {
                _textCanvas.alpha = 0f;
            }
        }

        public void StartTextCanvasFade(float fadeTime)
        {
            // Hides the text canvas at once by setting its alpha to 0.
            _textCanvas.alpha = 0f;
        }

        /// <summary>
        /// Runs when player health is depleted. Turning off the collider stops further hover and
        /// click events on this orb.
        /// </summary>
        void DisableCollider()
        {
            GetComponent<Collider2D>().enabled = false;
        }
        
        void HandleShotFired(Vector2 aimVector)
        {
            DisableActiveTransform();
        }

        void DisableActiveTransform()
        {
            _blockTracking = true;
        }

        void OnMouseOver()
        {
            // Hover time accumulates only while no tooltip is shown, no blocking window is open
            // and the battle is not awaiting the post-battle controller. The timer is reset only
            // in HideTooltipIfEnabled.
            if (!_isTooltipDisplaying && !GameBlockingWindow.windowOpen && BattleController.CurrentBattleState != BattleController.BattleState.AWAITING_POST_BATTLE_CONTROLLER) {
                _mouseOverTime += Time.deltaTime;
                if (_mouseOverTime >= HOVER_MOUSE_TIME) {
                    _isTooltipDisplaying = true;
                    TooltipManager.Instance.ShowTooltipOrb(_attack, transform.position, new Vector3(0f, -1.0f), false);
                }
            }
        }

        /// <summary>
        /// Must come before SetActive, because it fetches _aimingShotTransform. For crit orbs that
        /// start dull it takes the ball's sprite early.
        /// </summary>
        public void PreSetActive()
        {
            UpdateAimTrackingTransform();

            Battle.Pachinko.BallBehaviours.ChangeSpriteOnCrit spriteModifier = _attack.GetComponent<Battle.Pachinko.BallBehaviours.ChangeSpriteOnCrit>();
            if (spriteModifier != null && spriteModifier.startsDull) {
                _renderer.sprite = _aimingShotTransform.GetComponent<SpriteRenderer>().sprite;
            }
        }

        public void SetActive()
        {
            _isActiveOrb = true;

            // Depends on _aimingShotTransform from PreSetActive or the ball-creation event.
            _renderer.sprite = _aimingShotTransform.GetComponent<SpriteRenderer>().sprite;

            UpdatePersistentOrb(BattleController.currentBallPersistLevel);
        }

        void UpdateAimTrackingTransform()
        {
            if (_battleController != null) {
                // Looks up the child named "Sprite" under the controller's active pachinko ball.
                _aimingShotTransform = _battleController.activePachinkoBall.transform.Find("Sprite").transform;
            }
        }

        void OnMouseExit()
        {
            HideTooltipIfEnabled();
        }

        void HideTooltipIfEnabled()
        {
            if (_isTooltipDisplaying) {
                _isTooltipDisplaying = false;
                // Clearing the timer makes the next hover wait the full 0.2 s again.
                _mouseOverTime = 0f;
                TooltipManager.Instance.HideTooltip();
            }
        }

        /// <summary>
        /// Empty, but required by IPointerUpHandler.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData) {}

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the active orb raises the discard event when pressed.
            if (_isActiveOrb) {
                OrbDiscardButton.OnOrbDiscardButtonClicked?.Invoke();
            }
        }

        void InventoryViewToggled(bool open)
        {
            // Opening the inventory hides any tooltip.
            if (open) {
                HideTooltipIfEnabled();
            }
        }
    }

}
