/*
 * Boot step that turns analytics off and resets time scale and screen sleep. It then loads all
 * assets, and once loading calls back, it opens the main menu scene.
 */
using Loading;
using UnityEngine;
using UnityEngine.Analytics;

public class MainMenuInit : MonoBehaviour
{
    private void Awake()
    {
        AnalyticsCommon.ugsAnalyticsEnabled = false;
        Time.timeScale = 1f;
        Screen.sleepTimeout = 120;
    }

    private void Start()
    {
        AssetLoading.Instance.LoadAllAssets(delegate
        {
            // Running in the background is turned on only on platforms that are neither console
            // nor mobile.
            if (!Application.isConsolePlatform && !Application.isMobilePlatform)
            {
                Application.runInBackground = true;
            }
            PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.MAIN_MENU);
        });
    }
}
