/*
 * Shakes the Encirclepedia rect for 0.5 s and plays this object's sound. Shake strength is 3 times
 * the screenshake intensity setting, so 0.5 gives 1.5.
 */
using DG.Tweening;
using UnityEngine;

namespace PeglinUI.Encirclepedia
{
    public class StampTextScreenshake : MonoBehaviour
    {
        public RectTransform Encirclopedia;
        AudioSource _audioSource;

        void OnEnable()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        public void DoScreenshake()
        {
            Encirclopedia.DOShakePosition(0.5f, 3f*SettingsManager.Instance.ScreenshakeInstensity);
            _audioSource.Play();
        }
    }
}
