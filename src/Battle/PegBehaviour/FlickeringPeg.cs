/*
 * Makes a peg fade in and out in an endless loop and keeps its physics layer in step with its
 * visibility. Each frame the sprite alpha picks the collision or no-collision layer and is copied
 * to the peg's overlay. The loop starts after initialDelay, and only for pegs with no slime. A peg
 * marked dummy before Start gets no id and no loop and skips the per-frame update, and
 * SetDummyStatus kills a loop that is already running.
 */
using System;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Random = UnityEngine.Random;

namespace Battle.PegBehaviour
{
    public class FlickeringPeg : MonoBehaviour, IDummiableLayerChanger
    {
        public int pegNoCollisionLayer = 17;
        public int pegCollisionLayer = 15;

        private Collider2D _collider;
        /// <summary>
        /// Alpha at or above 0.2 collides; for example, an alpha of 0.15 puts the peg on
        /// pegNoCollisionLayer.
        /// </summary>
        private readonly float _alphaCollisionThreshold = 0.2f;
        private Peg _peg;

        private SpriteRenderer _spriteRenderer;
        public float minDelay = 0.4f;
        public float maxDelay = 1.2f;
        public float fadeTime = 0.8f;

        [HideInInspector] public string id = "";

        public float initialDelay = 0f;
        [Tooltip("Are we starting from an alpha of 1 or 0?")]
        public bool fromInvis = false;

        private void Awake()
        {
            _collider = GetComponent<Collider2D>();
            _peg = GetComponent<Peg>();
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void OnDisable()
        {
            StopFlicker();
        }

        private bool _isDummy = false;
        private Sequence _fadeSeq;

        private void Start()
        {
            if (_isDummy)
                return;

            id = Guid.NewGuid().ToString();

            StartCoroutine(DelayStartSeq());
        }

        private IEnumerator DelayStartSeq()
        {
            if (initialDelay > 0)
            {
                yield return new WaitForSeconds(initialDelay);
            }

            if (!_isDummy && _spriteRenderer != null)
            {
                var peg = GetComponent<Peg>();
                // Slimed pegs do not flicker; only pegs with no slime start the sequence.
                if (peg != null && peg.slimeType == Peg.SlimeType.None)
                {
                    StartFlickerSequence();
                }
            }
        }

        public void StartFlickerSequence()
        {
            // The fade target is 1 when the peg starts invisible and 0 otherwise; the yoyo loop
            // then fades back to the starting alpha.
            var fromAlpha = fromInvis ? 1f : 0f;

            _fadeSeq = DOTween.Sequence();
            // Both pauses are drawn once when the sequence is built, so a peg repeats the same
            // timing on every loop.
            _fadeSeq.AppendInterval(Random.Range(minDelay, maxDelay));
            _fadeSeq.Append(_spriteRenderer.DOFade(fromAlpha, fadeTime).SetEase(Ease.InOutSine));
            _fadeSeq.AppendInterval(Random.Range(minDelay, maxDelay));
            _fadeSeq.SetLoops(-1, LoopType.Yoyo);
            _fadeSeq.Play();
        }

        public void StopFlicker()
        {
            _fadeSeq?.Kill();
        }

        private void Update()
        {
            if (_isDummy || _collider == null)
                return;

            float alpha = _spriteRenderer.color.a;
            bool alphaAboveThreshold = _spriteRenderer.color.a >= _alphaCollisionThreshold;

            // This is overwritten every frame while the peg is not a dummy, so a layer set by
            // SetLayer lasts only on dummies or pegs without a collider.
            gameObject.layer = alphaAboveThreshold ? pegCollisionLayer : pegNoCollisionLayer;
            _peg.UpdateOverlayAlpha(alpha);
        }

        public string GetId()
        {
            return id;
        }

        public void SetDummyStatus(bool status)
        {
            _isDummy = status;

            // If this is a dummy, kill the fade sequence
            if (_fadeSeq != null && _isDummy)
                _fadeSeq.Kill();
        }

        public int GetLayer()
        {
            return gameObject.layer;
        }

        public void SetLayer(int layer)
        {
            gameObject.layer = layer;
        }
    }
}
