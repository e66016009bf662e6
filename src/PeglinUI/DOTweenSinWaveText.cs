/*
 * Makes each character of a TextMeshPro label bob between its rest position and highPoint. One
 * looping yoyo sequence is started per character, with charDelay seconds between starts, so the
 * motion ripples across the text. The sequences are kept in a list so StopAnimation can kill them
 * all and refresh the animator, and RestartCoroutine rebuilds everything from the current text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;

namespace PeglinUI {
    public class DOTweenSinWaveText : MonoBehaviour {
        public Vector3 sinBounds = new Vector3(0f, 1f, 0f);
        public float moveTime = 0.5f;
        public float charDelay = 0.25f;

        private DOTweenTMPAnimator _animator;

        private TMP_Text _text;

        private List<Sequence> _sequences;

        // Cache high point of movement vector, otherwise keeps increasing in size
        private Vector3 highPoint = Vector3.up;

        private void Awake() {
            _sequences = new List<Sequence>();
            highPoint = sinBounds;
            _text = GetComponentInChildren<TMP_Text>();
            _animator = new DOTweenTMPAnimator(_text);
        }

        private void OnEnable() {
            RestartCoroutine();
        }

        private void OnDisable() {
            StopAnimation();
        }

        private void StopAnimation() {
            if (_animator != null) {
                StopAllCoroutines();
                foreach (Sequence sequence in _sequences) {
                    sequence.Kill();
                }
                _sequences.Clear();
                _animator.Refresh();
            }
        }

        public void RestartCoroutine() {
            if (_animator != null) {
                StopAnimation();
                // A restart while the component is disabled only stops the animation; OnEnable
                // starts it again.
                if (enabled) {
                    StartCoroutine(SetupTextSequences());
                }
            }
        }

        private IEnumerator SetupTextSequences() {
            for (int i = 0; i < _text.text.Length; i++) {
                Sequence sequence = DOTween.Sequence();
                sequence.Append(_animator.DOOffsetChar(i, highPoint, moveTime));
                sequence.SetLoops(-1, LoopType.Yoyo);
                sequence.Play();
                _sequences.Add(sequence);
                // WaitForSeconds uses scaled time, so starting the ripple pauses when the time
                // scale is zero.
                yield return new WaitForSeconds(charDelay);
            }
        }
    }
}
