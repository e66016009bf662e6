/*
 * Drives a peg's slime overlay: its animator, sprite tint, optional shine animator, and the
 * physics material each slime type calls for. Awake caches the first Animator under the object as
 * the slime animator and a second one, if present, as the shine animator. It also saves the
 * default controller and collider material to fall back on. ApplySlime switches controller and
 * colour and starts the on animations. StartSlimeDestruction plays the off animation and marks the
 * overlay as disappearing until SlimeOffFinished hides it.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class RegularPegSlimeBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Trigger hashes are computed once; SlimeMinimalAnimHash and SlimeShineRegularHash are
        /// only sent to the shine animator.
        /// </summary>
        private static readonly int SlimeOnAnimHash = Animator.StringToHash("SlimeOn");
        private static readonly int SlimeOffAnimHash = Animator.StringToHash("SlimeOff");
        private static readonly int SlimeMinimalAnimHash = Animator.StringToHash("ShineMinimal");
        private static readonly int SlimeShineRegularHash = Animator.StringToHash("ShineRegular");

        public RuntimeAnimatorController flameAnimator;

        private RuntimeAnimatorController _defaultAnimator;

        public PegSlimeData pegSlimeData;

        private PhysicsMaterial2D _defaultMaterial;
        
        private SpriteRenderer _spriteRenderer;

        private Animator _animator;
        private Animator _shineAnimator;

        private bool _isDisappearing;
        
        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            
            //Grab the slime animator first, then the extra shine animator if we have one
            Animator[] animators = GetComponentsInChildren<Animator>();

            // Expects at least one Animator on this object or its children, taken in
            // GetComponentsInChildren order.
            _animator = animators[0];

            if (animators.Length > 1)
            {
                _shineAnimator = animators[1];
            }
            
            _defaultAnimator = _animator.runtimeAnimatorController;
            // Material of the nearest Collider2D on this object or a parent;
            // GetMaterialForSlimeType returns it for slime types without their own material.
            _defaultMaterial = GetComponentInParent<Collider2D>().sharedMaterial;
        }

        private void OnDisable()
        {
            // If the object is disabled mid-disappear, finishing here clears the flag and leaves
            // the overlay hidden rather than half-finished.
            if (_isDisappearing)
            {
                SlimeOffFinished();
            }
        }

        public void ApplySlime(Peg.SlimeType slimeType, int pegBuffAmount)
        {
            _animator.runtimeAnimatorController = GetAnimatorForSlimeType(slimeType);
            _spriteRenderer.color = GetColorForSlimeType(slimeType);

            // FlameOverlay uses its own controller with no SlimeOn trigger and hides the shine;
            // every other type triggers SlimeOn and shows the shine.
            if (slimeType != Peg.SlimeType.FlameOverlay)
            {
                _animator.SetTrigger(SlimeOnAnimHash);
                SetSlimeShine(pegBuffAmount, true);
                if (_shineAnimator != null) _shineAnimator.gameObject.SetActive(true);
            }
            else
            {
                if (_shineAnimator != null) _shineAnimator.gameObject.SetActive(false);
            }
        }

        public void StartSlimeDestruction()
        {
            _animator.SetTrigger(SlimeOffAnimHash);
            if (_shineAnimator != null) _shineAnimator.SetTrigger(SlimeOffAnimHash);
            
            _isDisappearing = true;
        }

        public void SlimeOffFinished()
        {
            _isDisappearing = false;
            gameObject.SetActive(false);
        }

        public void SetSlimeShine(int pegBuffAmount, bool puttingSlimeOn = false)
        {
            if (_shineAnimator == null) return;

            // With no buff, the shine plays SlimeOn while slime is being applied and ShineRegular
            // otherwise.
            if (pegBuffAmount == 0)
            {
                if (puttingSlimeOn)
                {
                    _shineAnimator.SetTrigger(SlimeOnAnimHash);
                }
                else
                {
                    _shineAnimator.SetTrigger(SlimeShineRegularHash);
                }
            }
            else
            {
                if (puttingSlimeOn)
                {
                    _shineAnimator.SetTrigger(SlimeOnAnimHash);
                }

                // With a buff, any pending ShineRegular trigger is cleared so it cannot fire after
                // ShineMinimal.
                _shineAnimator.ResetTrigger(SlimeShineRegularHash);
                _shineAnimator.SetTrigger(SlimeMinimalAnimHash);
            }
        }

        public RuntimeAnimatorController GetAnimatorForSlimeType(Peg.SlimeType slimeType)
        {
            if (slimeType == Peg.SlimeType.FlameOverlay)
            {
                return flameAnimator;
            }
            
            // Every type except FlameOverlay uses the controller saved in Awake.
            return _defaultAnimator;
        }
        
        public Color GetColorForSlimeType(Peg.SlimeType slimeType)
        {
            switch (slimeType)
            {
                case Peg.SlimeType.Slow:
                    return pegSlimeData.enemyColor;
                case Peg.SlimeType.Web:
                    return pegSlimeData.webColor;
                case Peg.SlimeType.Yolk:
                    return pegSlimeData.yolkColor;
                case Peg.SlimeType.LightningSlime:
                    return pegSlimeData.lightningColor;
                case Peg.SlimeType.BouncySlime:
                    return pegSlimeData.bounceColor;
                case Peg.SlimeType.PoisonSlime:
                    return pegSlimeData.poisonColor;
                case Peg.SlimeType.HealSlime:
                    return pegSlimeData.healColor;
                case Peg.SlimeType.DoubleDamageSlime:
                    return pegSlimeData.doubleDamageColor;
                case Peg.SlimeType.DamageReductionSlime:
                    return pegSlimeData.damageReductionColor;
                // Unlisted types, such as None and FlameOverlay, leave the sprite untinted.
                default:
                    return Color.white;
            }
        }
        
        public PhysicsMaterial2D GetMaterialForSlimeType(Peg.SlimeType slimeType)
        {
            switch (slimeType)
            {
                case Peg.SlimeType.Slow:
                    return pegSlimeData.slowMaterial;
                case Peg.SlimeType.Web:
                    return pegSlimeData.noBounceMaterial;
                case Peg.SlimeType.Yolk:
                    return pegSlimeData.yolkMaterial;
                case Peg.SlimeType.BouncySlime:
                    return pegSlimeData.bouncyMaterial;
                // Only Slow, Web, Yolk and BouncySlime change the collider material; the rest keep
                // the original one.
                default:
                    return _defaultMaterial;
            }
        }
    }
}
