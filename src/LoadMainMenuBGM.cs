/*
 * On start, hands the main menu music clip to the shared BGM controller as its map audio, and does
 * nothing if no controller exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadMainMenuBGM : MonoBehaviour
{
    public AudioClip MainMenuBGM;

    void Start()
    {
        if (BGMController.instance != null)
        {
            BGMController.instance.SetMapAudio(MainMenuBGM);
        }
    }
}
