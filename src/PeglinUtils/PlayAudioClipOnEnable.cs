/*
 * Each time the object is enabled, plays audioClip once through the first AudioSource on this
 * object or its parents.
 */
using UnityEngine;

namespace PeglinUtils
{
    public class PlayAudioClipOnEnable : MonoBehaviour
    {
        public AudioClip audioClip;

        private void OnEnable()
        {
            GetComponentInParent<AudioSource>().PlayOneShot(audioClip);
        }
    }
}
