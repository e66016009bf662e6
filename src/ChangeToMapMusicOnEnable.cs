/*
 * Enabling this object queues the map song for the current act, index Act minus one, after any
 * jingle finishes.
 */
using Map;
using UnityEngine;

public class ChangeToMapMusicOnEnable : MonoBehaviour
{
    public AudioClip[] mapSongs = new AudioClip[0];
    private void OnEnable() {
        StartCoroutine(BGMController.instance.WaitAndPlayMapMusic(mapSongs[MapController.instance.Act - 1]));
    }
}
