/*
 * Turns off the Button on this same GameObject at Start, but only when running on a mobile
 * platform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUtils
{
    public class DisableButtonOnMobile : MonoBehaviour
    {
        void Start()
        {
            if (Application.isMobilePlatform)
                GetComponent<Button>().enabled = false;
        }
    }
}
