/*
 * Each time the component is enabled, clears the static data to load and current map node,
 * destroys any existing MapController, then raises OnLoadMainMenu.
 */
using System;
using Map;
using UnityEngine;

public class DestroyMapController : MonoBehaviour
{
    public static Action OnLoadMainMenu;

    private void OnEnable()
    {
        StaticGameData.dataToLoad = null;
        StaticGameData.currentNode = null;
        if(MapController.instance != null)
            Destroy(MapController.instance.gameObject);
        OnLoadMainMenu?.Invoke();
    }
}
