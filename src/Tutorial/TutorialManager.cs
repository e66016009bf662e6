/*
 * Shows each tutorial at most once. When a drawn ball carries an enabled tutorial element whose
 * save key is absent from player prefs, it pauses time and shows the fade panel and the window. It
 * unpauses when the window reports that it has finished. The window is created on first use and
 * then reused for every later tutorial.
 */
using System.Collections;
using PeglinUtils;
using UnityEngine;
namespace Tutorial
{
    public class TutorialManager : MonoBehaviour
    {
        public static bool WasPausedAtStartOfFrame { get; protected set; }

        private void OnEnable()
        {
            DeckManager.onBallDrawn += this.HandleBallDrawn;
        }

        private void LateUpdate()
        {
            // Set in LateUpdate, so code running in the next frame's Update sees the pause state
            // as it stood at the end of this frame.
            TutorialManager.WasPausedAtStartOfFrame = this._paused;
        }

        public bool ShouldPopupTutorial(TutorialElement element)
        {
            if (PlayerPrefs.HasKey(element.prefSaveKey))
            {
                return false;
            }

            // The window is instantiated lazily under the tutorial canvas the first time any
            // tutorial pops up.
            if (this._tutorialWindow == null)
            {
                this._tutorialWindow = Object
                    .Instantiate<GameObject>(this._tutorialWindowPrefab,
                        this._tutorialCanvas.transform)
                    .GetComponent<TutorialWindow>();
            }

            this._tutorialWindow.SetData(element);
            this._tutorialCanvas.gameObject.SetActive(true);
            this._tutorialWindow.gameObject.SetActive(true);
            // Subscribed on each popup and removed again in HandleTutorialFinished, so the handler
            // runs once per shown tutorial instead of piling up on the reused window.
            this._tutorialWindow.OnFinishedTutorial += this.HandleTutorialFinished;
            // The key is written as soon as the window opens, so the tutorial counts as seen even
            // if the player never presses finish.
            PlayerPrefs.SetInt(element.prefSaveKey, 1);
            return true;
        }

        private void HandleBallDrawn(GameObject ball)
        {
            TutorialElement component = ball.GetComponent<TutorialElement>();
            if (component != null && component.enabled && this.ShouldPopupTutorial(component))
            {
                TimescaleManager.Instance.HandlePauseToggle(true);
                this._paused = true;
                this._fadePanel.SetActive(true);
            }
        }

        private void HandleTutorialFinished()
        {
            TimescaleManager.Instance.HandlePauseToggle(false);
            this._paused = false;
            this._fadePanel.SetActive(false);
            this._tutorialWindow.OnFinishedTutorial -= this.HandleTutorialFinished;
            // Clearing wasOpenThisFrame waits until the end of the frame, so other code later in
            // this frame still sees that a tutorial window was open.
            base.StartCoroutine(this.MarkClosedAtEndOfFrame());
        }

        private IEnumerator MarkClosedAtEndOfFrame()
        {
            yield return WaitObjectAllocator.waitForEndOfFrame;
            TutorialWindow.wasOpenThisFrame = false;
            yield break;
        }

        private void OnDisable()
        {
            DeckManager.onBallDrawn -= this.HandleBallDrawn;
        }

        [SerializeField]
        private Canvas _tutorialCanvas;

        [SerializeField]
        private GameObject _tutorialWindowPrefab;

        [SerializeField] private GameObject _fadePanel;

        private TutorialWindow _tutorialWindow;

        private bool _paused;
    }
}
