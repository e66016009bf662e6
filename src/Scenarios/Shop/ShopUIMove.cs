/*
 * Slides the attached RectTransform vertically and returns the tweens so callers can chain them.
 * MoveIn records the current y and eases it to -10, and MoveBack eases it back to that recorded y,
 * so MoveIn has to run first.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Scenarios.Shop
{
    public class ShopUIMove: MonoBehaviour
    {
        public float animationDuration = 2.5f;

        /// <summary>
        /// Holds the y recorded by the last MoveIn and stays 0 until MoveIn has run.
        /// </summary>
        private float startingPos;

        public Tween MoveIn()
        {
            var rectTransform = GetComponent<RectTransform>();
            startingPos = rectTransform.anchoredPosition.y;
            var myTween = DOTween.To(() => rectTransform.anchoredPosition,
                v => rectTransform.anchoredPosition = v,
                new Vector2(rectTransform.anchoredPosition.x, -10), animationDuration).SetEase(Ease.OutQuint);
            return myTween;
        }

        public Tween MoveBack()
        {
            var rectTransform = GetComponent<RectTransform>();
            var myTween = DOTween.To(() => rectTransform.anchoredPosition,
                v => rectTransform.anchoredPosition = v,
                new Vector2(rectTransform.anchoredPosition.x, startingPos), animationDuration).SetEase(Ease.InQuint);
            return myTween;
        }
    }
}
