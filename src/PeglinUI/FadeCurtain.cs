/*
 * Drives a black Image through DOTween alpha fades. It is cleared to transparent on each enable,
 * faded in to a given alpha or to opaque before a scene load, and faded out either from fully
 * opaque or from its current alpha, after which the Image is disabled.
 */
using DG.Tweening;
using Loading;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI {
    [RequireComponent(typeof(Image))]
    public class FadeCurtain : MonoBehaviour {
        private Image _fadeImg;

        private void OnEnable() {
            if (_fadeImg == null) {
                _fadeImg = GetComponent<Image>();
            }
            _fadeImg.color = new Color(0f, 0f, 0f, 0f);
        }

        public void SetBlack() {
            _fadeImg.color = new Color(0f, 0f, 0f, 1f);
        }

        public void FadeIn(float alpha) {
            _fadeImg.enabled = true;
            _fadeImg.DOFade(alpha, 0.5f).From(0f);
        }

        public void FadeInAndLoadRunSummary() {
            FadeInAndLoadScene(PeglinSceneLoader.Scene.RUN_SUMMARY);
        }

        public void FadeInAndLoadScene(PeglinSceneLoader.Scene sceneName) {
            // The scene load is attached to onComplete, so it happens only after the half-second
            // fade to black finishes.
            _fadeImg.DOFade(1f, 0.5f).From(0f).onComplete = delegate {
                PeglinSceneLoader.Instance.LoadScene(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Single);
            };
        }

        public void FadeOut() {
            _fadeImg.DOFade(0f, 0.5f).From(1f);
        }

        public void FadeOutAndDisableObj() {
            _fadeImg.DOKill();
            _fadeImg.DOFade(0f, 0.5f).onComplete = DisableImage;
        }

        private void DisableImage() {
            _fadeImg.enabled = false;
        }
    }
}
