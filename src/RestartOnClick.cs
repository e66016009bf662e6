/*
 * Starts the next scene from a menu button, either loading a fixed scene directly or going through
 * the saved-run flow. Awake finds or creates a ModalPanel and reports a corrupted save once.
 * OnEnable reads the saved map-controller data, and its presence makes ButtonClicked open a
 * continue dialog followed by a new-game confirmation. The paths that end in a load go through
 * Load or StartNewGameFromGameOverScreen, which can fade a panel in with DOTween and stop all
 * tweens before calling PeglinSceneLoader.
 */
using System;
using DG.Tweening;
using Loading;
using static SaveManager;
using ToolBox.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using LocalizationManager = I2.Loc.LocalizationManager;

public class RestartOnClick : MonoBehaviour
{
    private delegate void LoadMethod();

    [FormerlySerializedAs("DebugScene")] public PeglinSceneLoader.Scene directScene = PeglinSceneLoader.Scene.MAIN_MENU;
    [FormerlySerializedAs("LoadDebug")] public bool LoadSceneDirect = false;
    public bool additive = false;
    public bool fade;
    public Image fadePanel;
    public float fadeTime = .6f;
    public bool newGame = true;

    [Header("Save system")] public LoadMapData LoadMap;

    [Header("Prefab references")] [SerializeField]
    private GameObject _modalPanelPrefab;

    // Internal references
    private Map.MapControllerSaveData _mapControllerSaveData;
    private ModalPanel _modalPanel;
    private Rewired.Integration.UnityUI.RewiredEventSystem _rewiredEventSystem;

    private void Awake()
    {
        // Requires an object tagged InputSystem carrying a RewiredEventSystem; it is used to
        // return focus to this button when the dialogs are cancelled.
        _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<Rewired.Integration.UnityUI.RewiredEventSystem>();
        // Find the modal panel
        if (_modalPanel == null)
            _modalPanel = FindObjectOfType<ModalPanel>();

        // Use the prefab if not found already (will turn out to be null)
        if (_modalPanel == null)
        {
            // Instantiating the prefab requires this object to sit under a Canvas, which becomes
            // the panel's parent.
            var canvas = GetComponentInParent<Canvas>();
            _modalPanel = Instantiate(_modalPanelPrefab, canvas.transform).GetComponent<ModalPanel>();
        }

        if (SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted)
        {
            // The flag is cleared before notifying, so the corruption message is shown only once.
            SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted = false;
            // If no panel could be found or created, the message goes to the log instead.
            if (_modalPanel != null)
                _modalPanel.Notify(LocalizationManager.GetTranslation("Menu/save_data_corrupted"));
            else
                Debug.LogWarning("Save data was corrupted. The previous save data was backed up and a new save file will be created.");
        }
    }

    private void OnEnable()
    {
        // Get saved map controller data
        if (SaveManager.Instance.HasRunSaveData())
        {
            // Loaded only when run save data exists; the as-cast yields null for any other saved
            // type, which ButtonClicked then treats as no save to continue.
            _mapControllerSaveData = DataSerializer.Load<SaveObjectData>("MapController", DataSerializer.SaveType.RUN) as Map.MapControllerSaveData;
        }
    }

    public void DeleteSaveAndLoadScene()
    {
        SaveManager.RequestDelete();
        ButtonClicked();
    }

    public void ButtonClicked()
    {
        // Direct mode always sets up a new game for directScene and ignores any saved run.
        if (LoadSceneDirect)
        {
            LoadMap.SceneToLoad = directScene;
            LoadMap.NewGame = true;
            LoadMap.ContinueGame = false;
            Load();
        }
        else
        {
            // Ask to continue if saved map controller data exists
            if (_mapControllerSaveData != null)
            {
                // Yes continues the saved run; No leads to a second dialog rather than straight to
                // a new game.
                _modalPanel.Choice(LocalizationManager.GetTranslation("Menu/continue_game"), ContinueClicked, ContinueCanceled);
            }
            else
            {
                SetUpNewGameOnLoadMapData();
                Load();
            }
        }
    }

    public void LoadNextScene()
    {
        Load();
    }

    private void ContinueClicked()
    {
        // The saved scene is stored as a number and cast back to the scene enum.
        LoadMap.SceneToLoad = (PeglinSceneLoader.Scene)_mapControllerSaveData.Scene;
        LoadMap.NewGame = false;
        LoadMap.ContinueGame = true;
        Load();
    }

    private void ContinueCanceled()
    {
        // Confirming deletes the save and starts fresh; cancelling hands focus back to this
        // button.
        _modalPanel.Choice(LocalizationManager.GetTranslation("Menu/start_new_game_delete_old_data"), StartNewGame, SaveModalCanceled);
    }

    private void SaveModalCanceled()
    {
        // Both the menu hookup's remembered selection and the live selection are set, so
        // controller navigation resumes on this button.
        _rewiredEventSystem.GetComponent<PeglinUI.ControllerSupport.ControllerMenuHookup>().LastSelected = gameObject;
        _rewiredEventSystem.SetSelectedGameObject(gameObject);
    }

    private void StartNewGame()
    {
        SaveManager.RequestDelete();
        SetUpNewGameOnLoadMapData();
        Load();
    }

    private void SetUpNewGameOnLoadMapData()
    {
        LoadMap.NewGame = true;
        LoadMap.ContinueGame = false;
        LoadMap.SceneToLoad = LoadMap.NewGameScene;
    }

    public void Load()
    {
        if (fade)
        {
            fadePanel.gameObject.SetActive(true);
            fadePanel.enabled = true;
            // The panel's alpha tweens from 0 to 1 over fadeTime (0.6 s by default); on completion
            // every running tween is killed before the scene load starts.
            fadePanel.DOFade(1, fadeTime).From(0).onComplete = () =>
            {
                DOTween.KillAll();
                DoLoad();
            };
        }
        else
            DoLoad();
    }

    public void StartNewGameFromGameOverScreen()
    {
        // LoadMap is prepared for a new game before the fade, while the load itself uses
        // directScene.
        SetUpNewGameOnLoadMapData();
        if (fade)
        {
            fadePanel.gameObject.SetActive(true);
            fadePanel.enabled = true;
            fadePanel.DOFade(1, fadeTime).From(0).onComplete = () =>
            {
                DOTween.KillAll();
                DoLoadGameInit();
            };
        }
        else
        {
            DoLoadGameInit();
        }
    }

    public void StartNewGameFromWinScreen()
    {
        // The win screen uses the same new-game path as the game-over screen.
        StartNewGameFromGameOverScreen();
    }

    private void DoLoad()
    {
        // The additive flag chooses between adding the scene and replacing the current ones.
        LoadSceneMode loadSceneMode = additive ? LoadSceneMode.Additive : LoadSceneMode.Single;
        // Only direct mode loads here, using directScene; the LoadMap values set by the other
        // paths are not read in this method.
        if (LoadSceneDirect)
        {
            PeglinSceneLoader.Instance.LoadScene(directScene, loadSceneMode);
        }
        else
        {
            Debug.LogError("Attempted to load scenes by build index!");
        }
    }

    private void DoLoadGameInit()
    {
        LoadSceneMode loadSceneMode = additive ? LoadSceneMode.Additive : LoadSceneMode.Single;
        // Unlike DoLoad, this loads directScene whether or not LoadSceneDirect is set.
        PeglinSceneLoader.Instance.LoadScene(directScene, loadSceneMode);
    }
}
