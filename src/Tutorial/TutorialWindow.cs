/*
 * Pages through a tutorial's translated text, showing next, previous or finish buttons according
 * to the current page. It raises a finish event, which the manager uses to unpause. The static
 * isOpen and wasOpenThisFrame flags, together with PauseMenu.PauseBlock, let other code know that
 * a tutorial is on screen. SetData has to run before any paging, because it loads the text and
 * sets the page bounds.
 */
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace Tutorial {
    public class TutorialWindow : MonoBehaviour {
        public void SetData(TutorialElement element) {
            this._tutorialData = element;
            this._currentPage = 0;
            this._tutorialText = element.TutorialText;
            // With three pages, _maxPage is 2, and the counter reads from 1/3 to 3/3.
            this._maxPage = this._tutorialText.Length - 1;
            this.SetMainText();
            this.SetPagesText();
            this.SetButtonsStatus();
            // Gives the next-page button input focus through the tagged Rewired event system, so
            // gamepad navigation starts there.
            GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>()
                .SetSelectedGameObject(this._nextPageButton.gameObject);
            PauseMenu.PauseBlock = true;
            TutorialWindow.isOpen = true;
            TutorialWindow.wasOpenThisFrame = true;
        }

        private void SetMainText() {
            this._mainText.text = this._tutorialText[this._currentPage];
        }

        private void SetPagesText() {
            if (this._pagesText != null) {
                this._pagesText.text =
                    (this._currentPage + 1).ToString() + "/" + (this._maxPage + 1).ToString();
            }
        }

        public void NextPage() {
            // A click past the last page does nothing. From there the finish button takes over.
            if (this._currentPage >= this._maxPage) {
                return;
            }

            this._currentPage++;
            this.SetMainText();
            this.SetPagesText();
            this.SetButtonsStatus();
        }

        public void PreviousPage() {
            if (this._currentPage <= 0) {
                return;
            }

            this._currentPage--;
            this.SetMainText();
            this.SetPagesText();
            this.SetButtonsStatus();
        }

        public void FinishTutorial() {
            PauseMenu.PauseBlock = false;
            TutorialWindow.isOpen = false;
            // The delegate is copied to a local before the null check, and listeners run before
            // the window deactivates itself. The manager unsubscribes inside that call.
            TutorialWindow.TutorialFinished onFinishedTutorial = this.OnFinishedTutorial;
            if (onFinishedTutorial != null) {
                onFinishedTutorial();
            }

            base.gameObject.SetActive(false);
        }

        private void SetButtonsStatus() {
            // On the last page, finish replaces next. Previous shows on every page after the
            // first. A single-page tutorial shows only finish.
            this._nextPageButton.gameObject.SetActive(this._currentPage < this._maxPage);
            this._previousPageButton.gameObject.SetActive(this._currentPage > 0);
            this._finishTutorialButton.gameObject.SetActive(this._currentPage == this._maxPage);
        }

        [SerializeField] private TextMeshProUGUI _mainText;

        [SerializeField] private TextMeshProUGUI _pagesText;

        [SerializeField] private Button _nextPageButton;

        [SerializeField] private Button _previousPageButton;

        [SerializeField] private Button _finishTutorialButton;

        private TutorialElement _tutorialData;

        private string[] _tutorialText;

        private int _currentPage;

        private int _maxPage;

        public static bool isOpen;

        public static bool wasOpenThisFrame;

        public TutorialWindow.TutorialFinished OnFinishedTutorial;

        public delegate void TutorialFinished();
    }
}
