/*
 * Peg that bounces firing balls away from itself instead of being cleared. A collision activates
 * the peg (coin, feedbacks, relic checks) and counts hits per ball. It then either flings the ball
 * with a relic force, or plays a squash tween and pushes the ball away with the ordinary bouncer
 * force. Per-ball hit counts live in a dictionary that is cleared each time a shot is fired,
 * through the OnShotFired subscription made in OnEnable. Most base Peg overrides are empty or
 * return fixed values, so the peg never resets, converts, takes slime or gets removed.
 */
using DG.Tweening;
using Relics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using MoreMountains.Feedbacks;

namespace Battle
{
    public class BouncerPeg : Peg
    {
        /// <summary>
        /// A ball that keeps hitting this peg past this count within one shot is destroyed in
        /// DoPegCollision.
        /// </summary>
        private const int MAX_HITS_PER_SHOT = 200;

        [Header("Bouncer Peg Properties")]
        private float BouncerForce = 250;
        /// <summary>
        /// Used instead of BouncerForce when a meteorite relic path fires; that path skips the
        /// bounce tween.
        /// </summary>
        private const float BOMB_RELIC_FLING_FORCE = 450;

        private SpriteRenderer _renderer;
        /// <summary>
        /// Default only; Start overwrites it with the object's local scale. The bounce tween starts
        /// from 90% of it and settles back on it.
        /// </summary>
        private Vector3 _initialScale = Vector3.one * 3f;
        public Vector3 _bounceScale = Vector3.one * 3.5f;

        protected MMFeedbacks _feedbacks;

        /// <summary>
        /// Keyed by ball GameObject, so each multiball keeps its own count; emptied on every shot
        /// fired.
        /// </summary>
        private Dictionary<GameObject, int> _numTimesHitThisShot = new();

        protected override void Awake()
        {
            base.Awake();
            _feedbacks = GetComponent<MMFeedbacks>();
            _renderer = GetComponentInChildren<SpriteRenderer>();
        }

        protected override void OnEnable()
        {
            PachinkoBall.OnShotFired += ResetNumTimesHitThisShot;
            base.OnEnable();
        }

        private void OnDisable()
        {
            // Matches the OnEnable subscription, so a disabled peg no longer clears its counts
            // when shots fire.
            PachinkoBall.OnShotFired -= ResetNumTimesHitThisShot;
        }

        protected override void Start()
        {
            base.Start();
            // Captures the scale set in the scene after base setup, replacing the field default.
            _initialScale = transform.localScale;
        }

        private void Update()
        {
            // Reset every frame so the peg stays upright whatever rotates it or its parent.
            transform.rotation = Quaternion.identity;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // A non-ball collider yields a null PachinkoBall, which DoPegCollision ignores.
            DoPegCollision(collision.collider.GetComponent<PachinkoBall>());
        }

        public override void PegActivated(bool playAudio = true, bool forcePop = false)
        {
            // Inactive pegs raise no events and collect nothing.
            if (!gameObject.activeInHierarchy)
                return;

            OnPegHit.Invoke(PegType.BOUNCER, this);
            OnPegActivated.Invoke(PegType.BOUNCER, this);
            if (playAudio)
                OnPegAudioRequest?.Invoke(pegType);
            CollectCoin();

            if (_feedbacks != null)
            {
                _feedbacks.PlayFeedbacks();
            }

            CheckForRelicBuff();
        }
        /// <summary>
        /// No-op: nothing here is reset between shots; hit counts are cleared by the shot-fired
        /// handler instead.
        /// </summary>
        public override void Reset(bool criticalHitActive = false) { }

        public override GameObject ConvertPegToType(PegType type)
        {
            // Bouncers never convert; the same object is returned for any requested type.
            return gameObject;
        }
        public override void ApplySlimeToPeg(SlimeType sType) { }

        public override void RemoveIfCleared() { }

        protected override void HidePeg() { }

        public void Disable()
        {
            gameObject.SetActive(false);
        }

        public override bool IsDelayedDeath() => false;

        public override bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None)
        {
            // Reports no peg type as supported, whatever the slime type.
            return false;
        }

        public override bool IsDisabled()
        {
            // True when inactive, when the inherited collider is missing, or when that collider is
            // turned off.
            return !gameObject.activeInHierarchy || _collider == null || !_collider.enabled;
        }

        public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER)
        {
            if (pachinko == null || pachinko.IsDummy) return;

            if (cType == CollisionType.COLLIDER)
            {
                // Only physical contacts (COLLIDER) count toward the hit cap.
                if (!_numTimesHitThisShot.ContainsKey(pachinko.gameObject))
                {
                    _numTimesHitThisShot[pachinko.gameObject] = 1;
                }
                else
                {
                    // Post-increment compares the old count. The first hit stores 1 and hit k
                    // compares k-1, so the 202nd hit in one shot is the first to destroy the ball.
                    if (_numTimesHitThisShot[pachinko.gameObject]++ > MAX_HITS_PER_SHOT)
                    {
                        pachinko.StartDestroy();
                        Debug.LogWarning($"{pachinko} destroyed after hitting {this} over {MAX_HITS_PER_SHOT} times.");
                    }
                }
            }

            //Don't pass a collider here when doing PegActivated - we don't need it for bouncers, and it clogs up debug text
            PegActivated(true, false);

            //If we're auto-aiming or in peggle mode, just use the default bounce behaviour
            if (!pachinko.IsFiring()) { return; }

            // Multihits use this peg as the source and the count computed for this ball and
            // collision type.
            HandleMultihits(this, GetNumberOfMultihits(pachinko, cType, pegType, false), pegType);

            if (cType == CollisionType.COLLIDER)
            {
                // Points from the peg centre to the ball and is normalized before use, so the
                // force size depends only on which branch runs.
                Vector2 dir = pachinko.transform.position - transform.position;
                // Only one of the three forces is applied per collision; either relic branch
                // replaces the ordinary bounce and its tween.
                if (relicManager.AttemptUseRelic(RelicEffect.LEGACY_METEORITE))
                    pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(dir.normalized * BOMB_RELIC_FLING_FORCE);
                //Some orbs always fling a ball when hitting a bouncer peg - handle that here if the relic is disabled
                else if (pachinko.meteoriteEnabled && relicManager.AttemptUseRelic(RelicEffect.BOMB_FORCE_ALWAYS))
                    pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(dir.normalized * BOMB_RELIC_FLING_FORCE);
                else
                {

                    //animate the bounce-peg - make the size go 3 -> 3.5 -> 3 - differs to normal colour-change-flash effect, but that's OK
                    //Play the peg sound
                    OnPegAudioRequest?.Invoke(pegType);
                    Sequence bounce = DOTween.Sequence();
                    // Scale grows linearly from 90% of the initial scale to _bounceScale over 0.25
                    // s, then returns to the initial scale over 0.15 s with an elastic ease.
                    bounce.Append(_renderer.transform.DOScale(_bounceScale, .25f).SetEase(Ease.Linear).From(_initialScale * 0.9f));
                    bounce.Append(_renderer.transform.DOScale(_initialScale, 0.15f).SetEase(Ease.OutElastic));

                    //Always bounce away from the peg
                    pachinko.gameObject.GetComponent<Rigidbody2D>()
                        .AddForce(dir.normalized * BouncerForce);
                }
            }

            // CheckForPachinkoBuff only runs when a child SpriteRenderer was found in Awake.
            if (_renderer == null)
            {
                return;
            }

            CheckForPachinkoBuff(pachinko);
        }

        public override float GetMagnetForce() => 1.1f;
        public override void ResetHitCount() { }

        /// <summary>
        /// The aim vector is ignored; any shot fired wipes every ball's hit count.
        /// </summary>
        private void ResetNumTimesHitThisShot(Vector2 aimVector)
        {
            _numTimesHitThisShot.Clear();
        }
    }
}
