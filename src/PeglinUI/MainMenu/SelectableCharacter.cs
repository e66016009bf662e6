/*
 * Represents one selectable character on the class select screen. A character is locked unless it
 * starts unlocked or its achievement is unlocked. A locked character shows lockedSprite with its
 * animator off and ignores move and drop requests. A move faces the target and tweens along X at
 * walkSpeed, stopping half a sprite width short. MoveAndDropOrb may walk closer first, then
 * triggers the drop animation. The animation broadcaster's action event raises the static
 * OnDropOrbAnimationTrigger with the stored position and class. Its finished event clears the
 * dropping flag and replays a move queued during the drop. Clicks raise OnClassMouseSelected.
 * Selecting raises the sorting order, shows the highlight and turns the collider off.
 */
using Peglin;
using Peglin.Achievements;
using UnityEngine;
using Random = UnityEngine.Random;
using DG.Tweening;
using I2.Loc;
using UnityEngine.UI;

namespace PeglinUI.MainMenu
{
    public class SelectableCharacter : MonoBehaviour
    {
        public Peglin.ClassSystem.Class characterClass;

        public bool startsUnlocked;

        public AchievementData.AchievementId unlockAchievementId = AchievementData.AchievementId.POISON_AMOUNT_ON_ENEMY;
        
        /// <summary>
        /// Evaluated on every read, so an achievement unlocked at runtime counts without any
        /// refresh.
        /// </summary>
        public bool IsUnlocked => startsUnlocked || AchievementData.Achievements[unlockAchievementId].Unlocked;
        
        public float walkSpeed = 5f;

        public float loadoutShowcasePositionX = 9.5f;
        
        public GameObject highlight;

        public string classNameLocKey, classDescriptionLocKey, classRelicNameLocKey, classRelicDescriptionLocKey,
            classUnlockMethodLocKey;

        public Sprite classRelicIcon;

        public Sprite nameScrollImage;

        public Sprite idleSprite;

        public Sprite lockedSprite;

        public Sprite GetSprite()
        {
            return idleSprite;
        }

        private Animator _anim;
        /// <summary>
        /// Animator parameter names are hashed once and shared by every instance.
        /// </summary>
        private static readonly int MovingAnimParam = Animator.StringToHash("moving");
        private static readonly int DropOrbAnimParam = Animator.StringToHash("drop_orb");

        private Peglin.AnimationEventBroadcaster _animBroadcaster;
        
        private SpriteRenderer _spriteRenderer;

        private float _spriteWidthHalf;

        private bool _droppingOrb;
        public bool droppingOrb => _droppingOrb;
        
        private Vector2 _orbDropPosition;
        /// <summary>
        /// Holds only the latest request: each MoveToPoint during a drop overwrites it.
        /// </summary>
        private Vector2 _queuedTarget = Vector2.zero;

        private bool _queuedMove;

        public delegate void OrbDropAction(Vector2 pos, Peglin.ClassSystem.Class cl);

        public delegate void ClassMouseSelectionAction(SelectableCharacter character);

        /// <summary>
        /// Static, so every character raises the same delegate and subscribers get drops from all
        /// of them, told apart by the class argument. Both delegates start as empty lambdas so they
        /// can be invoked with no subscribers.
        /// </summary>
        public static OrbDropAction OnDropOrbAnimationTrigger = (a, b) => { };
        
        
        public ClassMouseSelectionAction OnClassMouseSelected = a => { };

        private bool _onLoadoutScreen = false;
        
        private void Awake()
        {
            _anim = GetComponentInChildren<Animator>();
            _animBroadcaster = GetComponentInChildren<Peglin.AnimationEventBroadcaster>();
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            // Measured once in Awake from the renderer bounds; the move offsets use this value.
            _spriteWidthHalf = _spriteRenderer.bounds.size.x * 0.5f;
            _col = GetComponent<Collider2D>();
        }

        private void OnEnable()
        {
            // A character that is still locked when enabled gets the locked sprite and its
            // animator is turned off.
            if (!IsUnlocked)
            {
                _spriteRenderer.sprite = lockedSprite;
                _anim.enabled = false;
            }

            _animBroadcaster.OnAnimationAction += DropOrbTrigger;
            _animBroadcaster.OnAnimationFinished += AnimationFinished;

            // Re-enabling the collider lets the character be clicked again after SelectCharacter
            // disabled it.
            _col.enabled = true;
        }

        private void OnDisable()
        {
            _animBroadcaster.OnAnimationAction -= DropOrbTrigger;
            _animBroadcaster.OnAnimationFinished -= AnimationFinished;
        }

        public void MoveToPoint(Vector2 pos)
        {
            if (!IsUnlocked)
            {
                return;
            }

            // During a drop the move is stored and replayed from AnimationFinished.
            if (droppingOrb)
            {
                _queuedTarget = pos;
                _queuedMove = true;
                return;
            }

            var xPos = pos.x;

            // Stops half a sprite width before the target on the approach side. Example: at x = 0
            // with half width 1 and target 5, it faces right and ends at 4; the duration is |0 -
            // 5| / 5 = 1 s, based on the distance to pos.
            if (pos.x < transform.position.x)
            {
                _spriteRenderer.flipX = true;
                xPos += _spriteWidthHalf;
            }
            else
            {
                _spriteRenderer.flipX = false;
                xPos -= _spriteWidthHalf;
            }

            _anim.SetBool(MovingAnimParam, true);

            transform.DOMoveX(xPos, Mathf.Abs(transform.position.x - pos.x) / walkSpeed).OnComplete(MoveFinished);
        }

        public void StartLoadoutShowcase()
        {
            _onLoadoutScreen = true;
        }

        public void StopLoadoutShowcase()
        {
            _onLoadoutScreen = false;
        }


        private void MoveFinished()
        {
            _anim.SetBool(MovingAnimParam, false);
        }

        public void MoveAndDropOrb(Vector2 pos)
        {
            if (!IsUnlocked)
            {
                return;
            }

            _droppingOrb = true;

            var dist = Mathf.Abs(transform.position.x - pos.x);

            // move a bit closer to the peg area instead of dropping right from the side
            if (dist >= _spriteWidthHalf * 0.5f)
            {
                var xPos = pos.x;

                if (pos.x < transform.position.x)
                {
                    _spriteRenderer.flipX = true;
                    xPos += _spriteWidthHalf;
                }
                else
                {
                    _spriteRenderer.flipX = false;
                    xPos -= _spriteWidthHalf;
                }

                _anim.SetBool(MovingAnimParam, true);

                // _droppingOrb is already true during this walk, so a MoveToPoint call made now is
                // queued rather than run.
                transform.DOMoveX(xPos, dist / walkSpeed)
                    .OnComplete(() => { PlayDropOrbAnim(pos); });
            }
            else
            {
                PlayDropOrbAnim(pos);
            }
        }

        // drops orb at current position
        public void PlayDropOrbAnim(Vector2 pos)
        {
            _droppingOrb = true;

            // Kept until the animation's action event calls DropOrbTrigger, which sends this
            // position.
            _orbDropPosition = pos;

            _anim.SetBool(MovingAnimParam, false);

            _anim.SetTrigger(DropOrbAnimParam);
        }

        private int _originalSortingOrder;
        public void SelectCharacter()
        {
            // The sort order saved here is the one DeselectCharacter restores; while selected, the
            // order is 9.
            _originalSortingOrder = _spriteRenderer.sortingOrder;
            _spriteRenderer.sortingOrder = 9;
            highlight.gameObject.SetActive(true);
            // With the collider off, the selected character raises no OnMouseDown, so it can't be
            // picked again.
            _col.enabled = false;
        }

        public void DeselectCharacter()
{
    _spriteRenderer.sortingOrder = _originalSortingOrder;
    highlight.gameObject.SetActive(false);
    _col.enabled = true;
}

        private void DropOrbTrigger()
        {
            OnDropOrbAnimationTrigger?.Invoke(_orbDropPosition, characterClass);
        }

        private void AnimationFinished()
        {
            // Clearing the flag first lets the replayed MoveToPoint run at once instead of queuing
            // again.
            _droppingOrb = false;

            if (_queuedMove)
            {
                _queuedMove = false;
                MoveToPoint(_queuedTarget);
            }
        }

        private Collider2D _col;

        private void OnMouseDown()
        {
            // OnMouseDown needs the Collider2D, so it does not fire while the collider is disabled
            // by selection.
            OnClassMouseSelected?.Invoke(this);
        }
    }
}
