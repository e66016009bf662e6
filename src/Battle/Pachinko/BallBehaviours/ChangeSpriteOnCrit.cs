/*
 * Swaps an orb's sprite once, when a critical hit first becomes active for it. The swap goes from
 * dull to original or from original to dull, depending on startsDull. Start sets the state for
 * orbs that appear while a crit is already active, and the static crit event handles later
 * activation. _hasCrit limits each orb to one swap.
 */
using Battle.Attacks;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class ChangeSpriteOnCrit : MonoBehaviour
    {
        private PachinkoBall _pachinkoBall;
        private SpriteRenderer _renderer;
        private bool _hasCrit;

        [Tooltip("Should this orb swap to the dull sprite right away, and swap back to the main sprite on crit?")]
        public bool startsDull;
        public Sprite originalSprite;
        public Sprite dullSprite;

        private void Awake()
        {
            _pachinkoBall = GetComponent<PachinkoBall>();
            _renderer = GetComponentInChildren<SpriteRenderer>();
        }

        protected void OnEnable()
        {
            BattleController.onCriticalHitActivated += HandleCriticalHit;
        }

        protected void OnDisable()
        {
            BattleController.onCriticalHitActivated -= HandleCriticalHit;
        }

        /// <summary>
        /// If a crit is already active at Start, the orb is treated as having crit. A startsDull
        /// orb then keeps whatever sprite its renderer already had, and any other orb goes dull.
        /// </summary>
        private void Start()
        {
            if(!BattleController.criticalActive && startsDull)
            {
                _renderer.sprite = dullSprite;
            }
            else if(BattleController.criticalActive)
            {
                _hasCrit = true;
                if(!startsDull)
                {
                    _renderer.sprite = dullSprite;
                }
            }
        }

        protected void HandleCriticalHit()
        {
            // Dummy orbs never swap, and an orb that has already crit ignores later events.
            if(!_hasCrit && !_pachinkoBall.IsDummy)
            {
                if(startsDull)
                {
                    _renderer.sprite = originalSprite;
                }
                else
                {
                    _renderer.sprite = dullSprite;
                }
                _hasCrit = true;
            }
        }
    }
}
