/*
 * Drives the end-of-run summary screen. On enable it shows carousels of the orbs and relics
 * unlocked this run and shows the class-unlock alert if any class unlock is queued. It then clears
 * all three unlock queues, records and displays the current run's stats, and saves persistent
 * data. Start either fades the curtain out or leaves it black, Update keeps the controller
 * selection in step with the input mode, and MoveToRunSummaryDetails slides the book over to the
 * details page.
 */
using DG.Tweening;
using ClassSystem;
using PeglinUI.LoadoutManager;
using Relics;
using Saving;
using UnityEngine;
using Stats;
using PeglinUI.ControllerSupport;
using UnityEngine.SceneManagement;
using Loading;
using System;
using UnityEngine.EventSystems;

namespace PeglinUI.RunSummary
{
    public class RunSummary : MonoBehaviour
    {
        [Header("Scene References")]
        public ImageCarousel orbsCarousel;
        public ImageCarousel relicsCarousel;
        public Transform orbList;
        public Transform relicList;
        public GameObject continueButton;
        public GameObject continueFirst;
        public ClassUnlockAlert newClassUnlockedInfo;
        public FadeCurtain fadeCurtain;
        public RunStatisticsDetails runStatisticDetails;
        public RectTransform menuBook;

        [Header("External References")]
        public DeckManager deckManager;
        public RelicManager relicManager;
        public GameObject orbCapsulePrefab;
        public GameObject relicCapsulePrefab;
        /// <summary>
        /// _isControllerActive records whether a button has been selected for controller input, and
        /// _inRunSummaryDetails decides which button gets that selection.
        /// </summary>
        private bool _isControllerActive;
        private bool _shouldFadeOut;
        private bool _inRunSummaryDetails;
        
        /// <summary>
        /// The unlock carousels and the class alert read the queued unlocks, so they have to be
        /// built before those queues are cleared below.
        /// </summary>
        private void OnEnable()
        {
            SetupOrbs();
            SetupRelics();
            // Hides the persistent overlay only by setting its alpha; the object stays active.
            var persistentUI = GameObject.FindGameObjectWithTag("PersistentUI");
            if(persistentUI != null)
            {
                persistentUI.GetComponent<CanvasGroup>().alpha = 0;
            }
            if(newClassUnlockedInfo != null)
            {
                newClassUnlockedInfo.gameObject.SetActive(PersistentPlayerData.Instance.QueuedClassUnlocks.Count > 0);
            }
            PersistentPlayerData.Instance.QueuedOrbUnlocks.Clear();
            PersistentPlayerData.Instance.QueuedRelicUnlocks.Clear();
            PersistentPlayerData.Instance.QueuedClassUnlocks.Clear();
            if (StaticGameData.CurrentRunStats != null)
            {
                // The end time is stamped before the stats are stored and shown, so both use the
                // same value.
                StaticGameData.CurrentRunStats.endDate = DateTime.Now;
                AssetLoading.Instance.AddRunStats(StaticGameData.CurrentRunStats);
                runStatisticDetails.Initialize(StaticGameData.CurrentRunStats);
            }
            if(StaticGameData.CurrentRunStats != null && StaticGameData.CurrentRunStats.hasWon)
            {
              deckManager.CheckForTwoEggsAchievement();
            }
            // Persistent data is saved whether or not current run stats exist.
            PersistentPlayerData.Instance.SavePersistentData(true, false);
            // On the first activation Start runs after OnEnable, so this flag makes Start fade the
            // curtain out; without it the curtain is set to black.
            _shouldFadeOut = true;
        }

        /// <summary>
        /// Selects a default button once when input switches from pointer to controller, and clears
        /// the selection once on the switch back; the flag stops this from repeating every frame.
        /// </summary>
        private void Update()
        {
            if(!ControllerInputManager.IsPointerBased && !_isControllerActive)
            {
                if(_inRunSummaryDetails)
                {
                    EventSystem.current.SetSelectedGameObject(continueButton.gameObject);
                }
                else
                {
                    EventSystem.current.SetSelectedGameObject(continueFirst.gameObject);
                }
                _isControllerActive = true;
            }
            else if(ControllerInputManager.IsPointerBased && _isControllerActive)
            {
                EventSystem.current.SetSelectedGameObject(null);
                _isControllerActive = false;
            }
        }

        private void Start()
        {
            if(_shouldFadeOut)
            {
                fadeCurtain.FadeOut();
            }
            else
            {
                fadeCurtain.SetBlack();
            }
        }

        /// <summary>
        /// Returns whether any relic unlocks were shown; when there are none, the carousel object
        /// is hidden instead of initialized.
        /// </summary>
        private bool SetupRelics()
        {
            var relics = relicManager.GetRelicsForEffects(PersistentPlayerData.Instance.QueuedRelicUnlocks);
            if(relics.Count > 0)
            {
                var relicItems = new System.Collections.Generic.List<GameObject>();
                foreach (var relic in relics)
                {
                    var capsule = Instantiate(relicCapsulePrefab, relicList);
                    var icon = capsule.GetComponentInChildren<LoadoutIcon>();
                    icon.InitializeRelic(relic);
                    icon.SetupTooltipEventsRelic();
                    relicItems.Add(icon.gameObject);
                }
                relicsCarousel.Initialize(relicItems, false);
                return true;
            }
            else
            {
                relicsCarousel.gameObject.SetActive(false);
                return false;
            }
        }

        /// <summary>
        /// Works the same way as SetupRelics, but for queued orb unlocks; each orb icon starts with
        /// a count of 0.
        /// </summary>
        private bool SetupOrbs()
        {
            var orbs = deckManager.GetOrbPrefabs(PersistentPlayerData.Instance.QueuedOrbUnlocks);
            if(orbs.Count > 0)
            {
                var orbItems = new System.Collections.Generic.List<GameObject>();
                foreach (var orb in orbs)
                {
                    var capsule = Instantiate(orbCapsulePrefab, orbList);
                    var icon = capsule.GetComponentInChildren<LoadoutIcon>();
                    icon.InitializeOrb(orb, 0);
                    icon.SetupTooltipEventsOrb();
                    orbItems.Add(icon.gameObject);
                }
                orbsCarousel.Initialize(orbItems, false);
                return true;
            }
            else
            {
                orbsCarousel.gameObject.SetActive(false);
                return false;
            }
        }

        public void LoadMainMenu()
        {
            PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.MAIN_MENU);
        }

        /// <summary>
        /// Slides the book to local x -250 over 1.5 seconds with a cubic ease-out. The flag set
        /// here also makes any later switch to a controller select the continue button.
        /// </summary>
        public void MoveToRunSummaryDetails()
        {
            _inRunSummaryDetails = true;
            menuBook.DOLocalMoveX (-250, 1.5f).SetEase(Ease.OutCubic);
            if(_isControllerActive)
            {
                EventSystem.current.SetSelectedGameObject(continueButton);
            }
        }
    }
}
