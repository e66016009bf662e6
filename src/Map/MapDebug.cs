/*
 * In the editor, pressing F5 reloads the scene named by the sibling MapController's thisScene.
 */
using UnityEngine;

using Loading;

namespace Map
{
    public class MapDebug : MonoBehaviour
    {
        void Update()
        {
            if (Application.isEditor && Input.GetKeyDown(KeyCode.F5))
            {
                PeglinSceneLoader.Instance.LoadScene(GetComponent<MapController>().thisScene);
            }
        }
    }
}
