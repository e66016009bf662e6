/*
 * Runs the main menu's new-run and continue flow. On enable it checks for a run save: if one
 * exists, it loads the saved map controller data and run stats and shows the continue button; if
 * not, it gives this button first focus and turns on its sine-wave text. Moving to and from
 * character select fades one canvas group, tweens the camera between two Y heights, then swaps
 * which canvas group is active. A new run requests deletion of the save, fills LoadMap for a new
 * game and restarts run stats. Continue fills LoadMap from the saved scene. Both paths end in
 * Load, which can fade the screen first and then loads the post-main-menu scene.
 */
using System;
using DG.Tweening;
using I2.Loc;
using Loading;
using Map;
using Peglin;
using Peglin.Achievements;
using Rewired;
using Rewired.Integration.UnityUI;
using Saving;
using static SaveManager;
using Stats;
using ToolBox.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ControllerMenuHookup = PeglinUI.ControllerSupport.ControllerMenuHookup;
using Random = UnityEngine.Random;

namespace PeglinUI.MainMenu
{
    // handles main menu button behavior
    public class PlayButton : MonoBehaviour
    {
        #region saving
        // data used to load map
        [Header("Save system")]
        public LoadMapData LoadMap;

        // modal panel for save option confirmation
        [Header("Prefab references")] [SerializeField]
        private GameObject _modalPanelPrefab = null;

        /// <summary>
        /// Filled in OnEnable only when a run save exists; ContinueClicked reads its Scene, so
        /// continuing depends on that load having happened.
        /// </summary>
        private MapControllerSaveData _mapControllerSaveData;

        /// <summary>
        /// Found in the scene or created from _modalPanelPrefab in Awake.
        /// </summary>
        private ModalPanel _modalPanel;
        #endregion


        [Header("GameObject Refs")]
        public CanvasGroup _mainCanvasGroup;

        public CanvasGroup _characterSelectGroup;

        public Button continueButton;

        public CruciballParticleToggle CruciballParticleSystem;


        //  BUTTON BEHAVIOR

        public bool additive;

        public bool fade;

        public Image fadePanel;

        public float screenFadeTime = 0.65f;

        public float characterSelectCameraY = 2f;

        public float canvasFadeTime = .65f;

        public float characterSelectFadeTime = .35f;

        [Header("Vars")]
        private float _mainCanvasCameraY;

        public float cameraMoveTime = 1.65f;

        // reference to parent of all buttons
        public Transform buttonParent;

        private Button _button;

        private RewiredEventSystem _rewiredEventSystem;

        private void Awake()
        {
            _button = GetComponent<Button>();
            // Needs a GameObject tagged InputSystem carrying a RewiredEventSystem; without one,
            // Awake throws here.
            _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();

            // Starting camera height, used as the tween target when returning from character
            // select.
            _mainCanvasCameraY = Camera.main.transform.position.y;

            if (_modalPanel == null)
            {
                // An existing panel in the scene is reused; the prefab is instantiated under the
                // parent canvas only when none is found.
                _modalPanel = FindObjectOfType<ModalPanel>();
            }

            if (_modalPanel == null)
            {
                var canvas = GetComponentInParent<Canvas>();

                var modalPanelObject = Instantiate(_modalPanelPrefab, canvas.transform);
                _modalPanel = modalPanelObject.GetComponent<ModalPanel>();
            }

            // if save data was corrupted on launch
            if (SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted)
            {
                // turn this off back to basic
                SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted = false;

                // Null here only if the instantiated prefab has no ModalPanel; the warning log is
                // the fallback for that case.
                if (_modalPanel != null)
                {
                    _modalPanel.Notify(LocalizationManager.GetTranslation("Menu/save_data_corrupted"));
                }
                else
                {
                    Debug.LogWarning(
                        "Save data was corrupted. The previous save data was backed up and a new save file will be created.");
                }
            }
        }

        private void OnEnable()
        {
            // Decides which button is shown and which object gets initial controller focus.
            var hasRunSave = SaveManager.Instance.HasRunSaveData();

            // if has run save data, continue game is active, else, play button is active
            if (hasRunSave)
            {
                _mapControllerSaveData =
                    DataSerializer.Load<SaveObjectData>("MapController", DataSerializer.SaveType.RUN) as
                        MapControllerSaveData;

                // Loaded run stats go into the shared StaticGameData before any button is pressed.
                StaticGameData.CurrentRunStats = LoadRunStats();
            }
            else
            {
                // for quick confirmation of new run
                _rewiredEventSystem.firstSelectedGameObject = gameObject;
            }

            continueButton.gameObject.SetActive(hasRunSave);
            
            // The sine-wave text effect runs only when there is no run to continue.
            GetComponent<DOTweenSinWaveText>().enabled = !hasRunSave;
        }

        private RunStats LoadRunStats()
        {
            // A missing entry comes back as null and is replaced by fresh RunStats below.
            var runStatsSaveData = (CurrentRunStatsSaveData) DataSerializer.Load<SaveObjectData>(
                CurrentRunStatsSaveData.KEY,
                DataSerializer.SaveType.RUN);

            if (runStatsSaveData == null)
            {
                Debug.LogWarning("No runstats save data found for run, creating new one from scratch...");
                return new RunStats();
            }

            return new RunStats(runStatsSaveData.runStatsSaveData);
        }

        // called from run start with new game button
        public void MovetoCharacterSelect()
        {
            // disable all buttons to avoid transition issues
            foreach (var button in buttonParent.GetComponentsInChildren<Button>())
            {
                // Keeps the menu from taking new clicks while the transition runs.
                button.interactable = false;
            }

            // OnComplete belongs to the whole sequence, so the canvas swap waits for both the fade
            // and the camera move: 0.65 + 1.65 = 2.3 s with the defaults.
            DOTween.Sequence()
                .Append(_mainCanvasGroup.DOFade(0f, canvasFadeTime))
                .OnComplete(SwitchToRunConfigCanvas)
                .Append(Camera.main.transform.DOMoveY(characterSelectCameraY, cameraMoveTime))
                .Play();
        }

        // called from character select cancel button
        public void ReturnFromCharacterSelect()
        {
            // re-enable all buttons
            foreach (var button in buttonParent.GetComponentsInChildren<Button>())
            {
                button.interactable = true;
            }

            // Particles stop before the character select canvas fades, so they are not left
            // running on the main menu.
            CruciballParticleSystem.DisableSystem();

            // Same pattern as entering: the swap runs after characterSelectFadeTime +
            // cameraMoveTime, 0.35 + 1.65 = 2.0 s with the defaults.
            DOTween.Sequence()
                .Append(_characterSelectGroup.DOFade(0f, characterSelectFadeTime))
                .OnComplete(SwitchToMainCanvas)
                .Append(Camera.main.transform.DOMoveY(_mainCanvasCameraY, cameraMoveTime))
                .Play();
        }

        private void SwitchToRunConfigCanvas()
        {
            _mainCanvasGroup.gameObject.SetActive(false);
            _characterSelectGroup.gameObject.SetActive(true);
            // From(0f) restarts the alpha at 0, so the fade-in always begins invisible whatever
            // the group's earlier alpha.
            _characterSelectGroup.GetComponent<CanvasGroup>().DOFade(1f, canvasFadeTime).From(0f);


            // Clears the selection so nothing on the now-inactive main canvas stays selected.
            _rewiredEventSystem.SetSelectedGameObject(null);

            // Particles show only when cruciball is on and the release demo is off.
            if (PersistentPlayerData.Instance.CruciballActive && !ReleaseDemoManager.ReleaseDemoActive)
            {
                CruciballParticleSystem.EnableSystem();
            }
        }

        private void SwitchToMainCanvas()
        {
            _mainCanvasGroup.gameObject.SetActive(true);
            _mainCanvasGroup.GetComponent<CanvasGroup>().DOFade(1f, canvasFadeTime).From(0f);

            _characterSelectGroup.gameObject.SetActive(false);

            // Gives controller focus back to this button on the main canvas.
            _rewiredEventSystem.SetSelectedGameObject(gameObject);
        }

        // loads next scene based on initial vars (used for continue button)
        public void LoadNextScene()
        {
            Load();
        }

        // confirms selection on run config screen
        public void ConfirmRunConfigAndStartGame()
        {
            // force new run, no continue saving
            SaveManager.RequestDelete();

            SetUpNewGameOnLoadMapData();

            Load();
        }

        // called from the continue button
        public void ContinueClicked()
        {
            // The saved scene is stored as a number and cast to the loader's enum.
            LoadMap.SceneToLoad = (PeglinSceneLoader.Scene) _mapControllerSaveData.Scene;
            LoadMap.NewGame = false;
            LoadMap.ContinueGame = true;
            
            // refresh run stats if there is no data from save to set
            if (StaticGameData.CurrentRunStats == null)
            {
                StaticGameData.CurrentRunStats = new RunStats();
            }
            else
            {
                StaticGameData.CurrentRunStats.Reset();
            }

            PersistentPlayerData.Instance.ClobberBestiaryDataWithMemoryValues();

            Load();
        }

        private void SaveModalCanceled()
        {
            // Points the menu hookup's LastSelected and the event system's selection back to this
            // button once the modal closes.
            _rewiredEventSystem.GetComponent<ControllerMenuHookup>().LastSelected = gameObject;
            _rewiredEventSystem.SetSelectedGameObject(gameObject);
        }

        private void SetUpNewGameOnLoadMapData()
        {
            LoadMap.NewGame = true;
            LoadMap.ContinueGame = false;
            // New games always start in LoadMap.NewGameScene, whatever scene the old save held.
            LoadMap.SceneToLoad = LoadMap.NewGameScene;

            // refresh stats, or create if first time
            if (StaticGameData.CurrentRunStats == null)
            {
                StaticGameData.CurrentRunStats = new RunStats();
            }
            else
            {
                StaticGameData.CurrentRunStats.Reset();
            }

            // The stopwatch is reset and then started, so run time counts from this moment;
            // startDate uses local time.
            StaticGameData.CurrentRunStats.runTimerSw.Reset();
            StaticGameData.CurrentRunStats.runTimerSw.Start();
            StaticGameData.CurrentRunStats.startDate = DateTime.Now;
            // Needs a LoadoutManager in the scene. The run counts as custom if it uses a custom
            // loadout or a custom seed.
            var loadoutManager = FindObjectOfType<LoadoutManager.LoadoutManager>();
            StaticGameData.CurrentRunStats.isCustomRun =
                loadoutManager.hasCustomLoadout || loadoutManager.seedInputPopup.hasCustomSeed;
        }

        public void Load()
        {
            // With fade on, the load waits until fadePanel has faded from 0 to fully opaque, 0.65
            // s by default.
            if (fade)
            {
                fadePanel.gameObject.SetActive(true);
                fadePanel.enabled = true;

                fadePanel.DOFade(1f, screenFadeTime).From(0f).OnComplete(() =>
                {
                    // kill all remaining tweens when loading to next scene
                    DOTween.KillAll();
                    DoLoad();
                });
            }
            else
            {
                DoLoad();
            }
        }

        private void DoLoad()
        {
            // Loads in single mode, replacing the loaded scenes with POST_MAIN_MENU on both the
            // continue and the new-run paths.
            PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.POST_MAIN_MENU, LoadSceneMode.Single);
        }
    }
}
