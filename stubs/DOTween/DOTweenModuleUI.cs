// Stand-in for DOTween's UI and sprite modules: the DO... shortcuts on CanvasGroup, Graphic, RectTransform, Slider, ScrollRect and SpriteRenderer.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.FloatTween(() => target.alpha, x => target.alpha = x, endValue, duration, target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.Fade(() => target.color, c => target.color = c, endValue, duration, target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return ShortcutExtensions.ColorTween(() => target.color, c => target.color = c, endValue, duration, target);
        }

        /// <summary>
        /// The snapping flag is ignored here, whereas in DOTween true rounds the tweened values to
        /// integers.
        /// </summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            TweenerCore<Vector2, Vector2, VectorOptions> t = DOTween.To(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
            t.target = target;
            return t;
        }

        /// <summary>Tweens only the y of the anchored position.</summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            TweenerCore<Vector2, Vector2, VectorOptions> t = DOTween.To(
                () => target.anchoredPosition,
                v =>
                {
                    Vector2 current = target.anchoredPosition;
                    current.y = v.y;
                    target.anchoredPosition = current;
                },
                new Vector2(0f, endValue), duration);
            t.target = target;
            return t;
        }

        /// <summary>
        /// The snapping flag is ignored here, unlike DOTween, where it rounds the slider value to
        /// integers.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.FloatTween(() => target.value, x => target.value = x, endValue, duration, target);
        }

        /// <summary>
        /// The snapping flag is ignored here, unlike DOTween, where it rounds the tweened value.
        /// </summary>
        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.FloatTween(() => target.verticalNormalizedPosition, x => target.verticalNormalizedPosition = x, endValue, duration, target);
        }
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return ShortcutExtensions.Fade(() => target.color, c => target.color = c, endValue, duration, target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return ShortcutExtensions.ColorTween(() => target.color, c => target.color = c, endValue, duration, target);
        }
    }
}
