/*
 * Runs the Encirclepedia screen of the main menu. Showing it fades the main canvas, pans the
 * camera sideways and slides the book in with a DOTween sequence; hiding it plays the reverse,
 * back to the saved positions. Loading waits for persistent achievements: if they are not loaded
 * yet, LoadEncirclepedia runs from the OnAchievementsLoaded event instead. Inside the book, each
 * Show method calls TurnOffEverything before activating its own section, so the previous section
 * is always hidden first.
 */
using DG.Tweening;
using Loading;
using PeglinUI.ControllerSupport;
using Saving;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PeglinUI.Encirclepedia
{
    public class EncirclepediaManager : MonoBehaviour
    {
        #region Fields

        [Header("Scene Refs")]
        public Camera cam;

        [FormerlySerializedAs("encirclopediaPosition")]
        public Transform encirclepediaPosition;

        [FormerlySerializedAs("encirclopedia")]
        public GameObject encirclepedia;

        public CanvasGroup mainCanvasGroup;

        public GameObject menu;
        public GameObject closeButton;
        public GameObject achievementsParent;
        public GameObject overallProgressContainer;
        public GameObject runSummaryListParent;
        public GameObject buttonParent;
        public GameObject bestiary;

        public OverallProgressManager overallProgressManager;
        public Selectable firstButton;

        public UnityEngine.UI.Button runSummaryList;

        [Header("Parameters")]
        public AudioClip encirclepediaBgm;

        Vector2 _originalPosition;
        /// <summary>
        /// Local y of the book before it was shown; HideEncirclopedia tweens it back to this value.
        /// </summary>
        float _originalEncirclopediaPosition; 
        /// <summary>
        /// True only while subscribed to OnAchievementsLoaded, so OnDisable unsubscribes only if
        /// OnEnable subscribed.
        /// </summary>
        bool _callbackSet;
        #endregion
        
        #region Unity Methods
        void OnEnable()
        {
            if (!PersistentPlayerData.Instance.AchievementsLoaded)
            {
                PersistentPlayerData.OnAchievementsLoaded += LoadEncirclepedia;
                _callbackSet = true;
            }
            else
            {
                LoadEncirclepedia();
            }
 
        }

        void OnDisable()
        {
            if (_callbackSet)
            {
                PersistentPlayerData.OnAchievementsLoaded -= LoadEncirclepedia;
                _callbackSet = false;
            }
        }
        #endregion
        
        #region Public Methods

        public void LoadEncirclepedia()
        {
            overallProgressManager.Initialize();
            // The run history button can be used only once at least one run has been recorded.
            runSummaryList.interactable = AssetLoading.Instance.RunStats.Count > 0;
        }

        public void ShowEncirclopedia()
        {
            BGMController.instance.SetMainMenuAudioClip(encirclepediaBgm);

            // Main menu buttons are disabled while the book is open so they cannot be pressed;
            // HideEncirclopedia turns them back on.
            var buttons = buttonParent.GetComponentsInChildren<UnityEngine.UI.Button>();
            foreach (var button in buttons)
            {
                button.interactable = false;
            }
            
            // Saved before any tween starts, so hiding returns the camera x and the book y to
            // exactly these values.
            _originalPosition = cam.transform.position;
            _originalEncirclopediaPosition = encirclepedia.transform.localPosition.y;
            overallProgressManager.PopulateFieldsDefault();
            
            Sequence showSequence = DOTween.Sequence();
            // The steps play one after another: 0.65 s fade, 0.85 s camera pan, 0.085 s pause,
            // then 0.5 s book slide to local y 0. That totals about 2.085 s before the selection
            // is set.
            showSequence.Append(mainCanvasGroup.DOFade(0, 0.65f)).Append(cam.transform.DOMoveX(encirclepediaPosition.position.x, 0.85f)).AppendInterval(0.085f).Append(encirclepedia.transform.DOLocalMoveY(0, 0.5f))
                .onComplete = () =>
            {
                // Controller and keyboard players need a selected button to navigate from; pointer
                // users get no selection.
                if (!ControllerInputManager.IsPointerBased)
                {
                    EventSystem.current.SetSelectedGameObject(firstButton.gameObject);
                }
            };

            showSequence.Play();
        }

        public void HideEncirclopedia()
        {
            BGMController.instance.SetMainMenuAudioClip(BGMController.instance.mainMenuAudioClip);
            var buttons = buttonParent.GetComponentsInChildren<UnityEngine.UI.Button>();
            foreach (var button in buttons)
            {
                button.interactable = true;
            }
            // The close button disappears at once, not at the end of the tween.
            closeButton.SetActive(false);
            Sequence hideSequence = DOTween.Sequence();
            // Reverse order: the book slides out, then a pause, the camera returns and the main
            // canvas fades in. Achievements are hidden only after the last step finishes.
            hideSequence.Append(encirclepedia.transform.DOLocalMoveY(_originalEncirclopediaPosition, 0.5f)).AppendInterval(0.085f).Append(cam.transform.DOMoveX(_originalPosition.x, 0.85f))
                .Append(mainCanvasGroup.DOFade(1, 0.65f)).AppendCallback(() => achievementsParent.SetActive(false));
            
            hideSequence.Play();
        }

        /// <summary>
        /// Deactivates all six sections so that each Show method starts from an empty book.
        /// </summary>
        public void TurnOffEverything()
        {
            overallProgressContainer.SetActive(false);
            menu.SetActive(false);
            runSummaryListParent.SetActive(false);
            achievementsParent.SetActive(false);
            closeButton.SetActive(false);
            bestiary.SetActive(false);
        }

        public void ShowAchievements()
        {
            TurnOffEverything();
            achievementsParent.SetActive(true);
            closeButton.SetActive(true);
        }

        public void ShowMenu()
        {
            TurnOffEverything();
            menu.SetActive(true);
            overallProgressContainer.SetActive(true);
            // Selects the first button for every input type, unlike the show sequence, which skips
            // pointer input.
            EventSystem.current.SetSelectedGameObject(firstButton.gameObject);
        }

        public void ShowRunSummaryList()
        {
            TurnOffEverything();
            runSummaryListParent.SetActive(true);
            closeButton.SetActive(true);
        }

        public void ShowBestiary()
        {
            TurnOffEverything();
            bestiary.SetActive(true);
            closeButton.SetActive(true);
        }
        #endregion


    }
}
