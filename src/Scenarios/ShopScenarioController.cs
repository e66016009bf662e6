/*
 * On scene start, hides the shop UI and fades a full-screen curtain from opaque to clear over
 * introFadeTime. The pause menu stays blocked until the fade completes and the curtain is turned
 * off.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Scenarios
{
    public class ShopScenarioController : MonoBehaviour
    {
        public Image curtain;
        public float introFadeTime = .6f;
        public GameObject shopUI;
        void Awake()
        {
            shopUI.SetActive(false);

            curtain.enabled = true;
            PauseMenu.PauseBlock = true;
            curtain.DOFade(0, introFadeTime).From(1f).onComplete = () =>
            {
                curtain.enabled = false;
                PauseMenu.PauseBlock = false;
            };
        }
    }
}
