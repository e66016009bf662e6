/*
 * Pulses an Image's alpha between its current value and 0.1 every half second with no end, until
 * StopFlash kills the tween and resets the color to opaque white.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace PeglinUI {
    public class ContinuousFlash : MonoBehaviour {
        private Image _img;

        private Tween _tween;

        private void Awake() {
            _img = GetComponent<Image>();
        }

        public void StartFlash() {
            StopFlash();
            _tween = _img.DOFade(0.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }

        public void StopFlash() {
            if (_tween != null) {
                _tween.Kill();
            }
            if (_img != null) {
                _img.color = Color.white;
            }
        }
    }
}
