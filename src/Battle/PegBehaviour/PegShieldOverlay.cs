/*
 * Counts hits on a shield over a peg, feeds the count to the Animator and hides the sprite once it
 * reaches hitLimit. Reaching the limit, by a hit or by BreakShieldPegImmediately, raises the
 * static OnShieldPegDestroyed event, which is shared by every shield. The event starts as an empty
 * handler, so invoking it needs no subscriber.
 */
using Battle.Pachinko;
using Battle.Pachinko.Obstacles;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegShieldOverlay : DisableFromPrediction
    {
        public int hitCount;
        public int hitLimit = 4;
        public bool isClaimed;

        private static readonly int HitCountParam = Animator.StringToHash("HitCount");

        private Animator _anim;
        private SpriteRenderer _rend;

        public delegate void ShieldPegDestroyedEvent(PegShieldOverlay pegShield);
        public static ShieldPegDestroyedEvent OnShieldPegDestroyed =
            (PegShieldOverlay a) => { return; };

        private void Awake()
        {
            _anim = GetComponent<Animator>();
            _rend = GetComponent<SpriteRenderer>();
        }

        private void OnEnable()
        {
            UpdateVisuals();
        }

        /// <summary>
        /// Only alpha changes; the RGB values are kept.
        /// </summary>
        public void UpdateAlpha(float a)
        {
            if(_rend != null)
            {
                var color = _rend.color;
                color.a = a;
                _rend.color = color;
            }
        }

        public void Reset()
        {
            hitCount = 0;
            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            _anim.SetInteger(HitCountParam, hitCount);
            _rend.enabled = hitCount < hitLimit;
        }

        /// <summary>
        /// With hitLimit 4, hits one to four return true and the fourth raises the event; the fifth
        /// pushes hitCount to 5 and returns false, as does every later call.
        /// </summary>
        public bool TestShieldedOnActivated()
        {
            if(hitCount <= hitLimit)
            {
                hitCount++;
                _anim.SetInteger(HitCountParam, hitCount);

                if(hitCount == hitLimit)
                {
                    OnShieldPegDestroyed?.Invoke(this);
                }
            }
            return hitCount <= hitLimit;
        }

        public void BreakShieldPegImmediately()
        {
            // Jumps straight to the limit so that CheckShieldActive turns false at once.
            hitCount = hitLimit;
            _anim.SetInteger(HitCountParam, hitCount);
            OnShieldPegDestroyed?.Invoke(this);
        }

        public bool CheckShieldActive()
        {
            return hitCount < hitLimit;
        }
    }
}
