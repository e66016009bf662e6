/*
 * Whenever this object is enabled, the shared music controller switches to defeat audio.
 */
using Map;
using UnityEngine;

public class ChangeMusicOnEnable : MonoBehaviour
{
    private void OnEnable() {
        BGMController.instance.SetDefeatAudio();
    }
}
