/*
 * Runs scene changes behind a fade: a request blocks pausing, fades a panel to opaque, shows a
 * spinner, then loads the scene through Addressables without activating it. When loading completes
 * the scene is activated, and once activation is done the loading screen is hidden and the busy
 * flag is cleared. While that flag is set, enum requests can be queued, keeping only the latest,
 * and Update starts the queued one once the flag clears; other requests made during a load are
 * dropped. SceneToString turns enum values into Addressables scene keys.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// ReSharper disable InconsistentNaming

namespace Loading
{
    public class PeglinSceneLoader : MonoBehaviour
    {
        public enum Scene
        {
            NONE,
            MAIN_MENU,
            POST_MAIN_MENU,
            FOREST_MAP,
            FOREST_WIN,
            CASTLE_MAP,
            CASTLE_WIN,
            MINES_MAP,
            MINES_WIN,
            BATTLE,
            TEXT_SCENARIO,
            TREASURE,
            PEG_MINIGAME,
            SHOP_SCENARIO,
            RUN_SUMMARY
        }

        public Image fadePanel;
        public GameObject animatingSprite;
        public GameObject slider;
        public bool isLoading;
        /// <summary>
        /// Only one scene is held; queuing again during a load replaces it.
        /// </summary>
        private Scene _queuedScene;
        private bool _isSceneQueued;

        private static PeglinSceneLoader _instance;

        /// <summary>
        /// A created loader is not assigned here; its OnEnable, run by AddComponent, sets
        /// _instance.
        /// </summary>
        public static PeglinSceneLoader Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("PeglinSceneLoader");
                    return go.AddComponent<PeglinSceneLoader>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// There is no duplicate check, so the most recently enabled loader becomes the instance.
        /// </summary>
        private void OnEnable()
        {
            DontDestroyOnLoad(this);
            _instance = this;
        }

        /// <summary>
        /// A queued scene always loads in Single mode, whatever mode was passed when it was queued.
        /// </summary>
        private void Update()
        {
            if (_isSceneQueued && !isLoading)
            {
                _isSceneQueued = false;
                LoadScene(_queuedScene, LoadSceneMode.Single);
            }
        }

        /// <summary>
        /// With queueScene false, a call made during a load is ignored.
        /// </summary>
        public void LoadScene(Scene scene, LoadSceneMode mode = LoadSceneMode.Single, bool queueScene = false)
        {
            if (isLoading && queueScene)
            {
                _queuedScene = scene;
                _isSceneQueued = true;
                return;
            }

            if (isLoading)
                return;

            // Both flags are cleared only in HideLoadingScreen, after the new scene is active.
            PauseMenu.PauseBlock = true;
            isLoading = true;
            DOTween.Sequence()
                // Fade window to black
                .Append(fadePanel.DOFade(1.0f, 0.5f))
                // Animate spinning window icon
                .AppendCallback(() =>
                {
                    if (animatingSprite != null)
                        animatingSprite.SetActive(true);
                })
                .AppendCallback(() =>
                {
                    // The load begins only after the 0.5 second fade finishes, so the screen is
                    // already dark when loading starts.
                    StartCoroutine(LoadSceneAsync(SceneToString(scene), mode));
                })
                .Play();
        }
        
        /// <summary>
        /// Sets isLoading, so repeated calls are blocked by it, and queued requests wait
        /// until this load has finished.
        /// </summary>
        public void LoadScene(int sceneId, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (isLoading)
                return;
            
            PauseMenu.PauseBlock = true;
            isLoading = true;
            DOTween.Sequence()
                // Fade window to black
                .Append(fadePanel.DOFade(1.0f, 0.5f))
                // Animate spinning window icon
                .AppendCallback(() =>
                {
                    if (animatingSprite != null)
                        animatingSprite.SetActive(true);
                })
                .AppendCallback(() => { StartCoroutine(LoadSceneAsync(sceneId, mode)); })
                .Play();
        }

        private System.Collections.IEnumerator LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // Loads at priority 100 without activating, since activateOnLoad is false; activation
            // happens in LoadSceneInstance, and the coroutine itself ends one frame after starting
            // the load.
            var handle = Addressables.LoadSceneAsync(sceneName, mode, false, 100);
            handle.Completed += LoadSceneInstance;
            yield return null;
        }

        private System.Collections.IEnumerator LoadSceneAsync(int sceneID, LoadSceneMode mode)
        {
            var handle = Addressables.LoadSceneAsync(sceneID, mode, false, 100);
            handle.Completed += LoadSceneInstance;
            yield return null;
        }

        private void LoadSceneInstance(AsyncOperationHandle<SceneInstance> operation)
        {
            // HideLoadingScreen runs only after activation reports done, so the fade-out reveals
            // the new scene.
            operation.Result.ActivateAsync().completed += asyncOperation =>
            {
                if (asyncOperation.isDone)
                {
                    HideLoadingScreen();
                }
            };
        }
        
        /// <summary>
        /// Each UI piece is null-checked; the slider is destroyed on the first hide, so later loads
        /// skip it.
        /// </summary>
        private void HideLoadingScreen()
        {
            if (animatingSprite != null)
                animatingSprite.SetActive(false);
                    
            if (fadePanel != null)
                fadePanel.DOFade(0f, 0.5f);

            if (slider != null)
                Destroy(slider.gameObject);
            
            isLoading = false;
            PauseMenu.PauseBlock = false;
        }

        private static string SceneToString(Scene scene)
        {
            // NONE is logged as an error and falls back to the main menu, and values with no case
            // reach the same fallback through default.
            if (scene == Scene.NONE)
            {
                Debug.LogError("A scene value was not set properly");
                return "MainMenu";
            }

            switch (scene)
            {
                case Scene.BATTLE:
                    return "Battle";
                case Scene.MAIN_MENU:
                    return "MainMenu";
                case Scene.MINES_MAP:
                    return "MinesMap";
                case Scene.MINES_WIN:
                    return "FinalWinScene";
                case Scene.TREASURE:
                    return "Treasure";
                case Scene.CASTLE_MAP:
                    return "CastleMap";
                case Scene.CASTLE_WIN:
                    return "CastleWinScene";
                case Scene.FOREST_MAP:
                    return "ForestMap";
                case Scene.FOREST_WIN:
                    return "ForestWinScene";
                case Scene.RUN_SUMMARY:
                    return "RunSummary";
                case Scene.PEG_MINIGAME:
                    return "PegMinigame";
                case Scene.POST_MAIN_MENU:
                    return POST_MAIN_MENU_SCENE;
                case Scene.SHOP_SCENARIO:
                    return "ShopScenario";
                case Scene.TEXT_SCENARIO:
                    return "TextScenario";
                default:
                    return "MainMenu";
            }
        }

        /// <summary>
        /// Public so other code can use the same key that SceneToString returns for POST_MAIN_MENU.
        /// </summary>
        public const string POST_MAIN_MENU_SCENE = "PostMainMenu";
    }
}
