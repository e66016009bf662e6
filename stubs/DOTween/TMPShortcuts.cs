// Stand-in for DOTween's TextMesh Pro module: the TMP_Text shortcuts (DOFade, DOColor, DOCounter) and DOTweenTMPAnimator (DOOffsetChar).
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensionsTMPText
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this TMP_Text target, float endValue, float duration)
        {
            return ShortcutExtensions.Fade(() => target.color, c => target.color = c, endValue, duration, target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this TMP_Text target, Color endValue, float duration)
        {
            return ShortcutExtensions.ColorTween(() => target.color, c => target.color = c, endValue, duration, target);
        }

        /// <summary>Counts the text from fromValue to endValue as whole numbers (with thousands separators if asked).</summary>
        public static TweenerCore<int, int, NoOptions> DOCounter(this TMP_Text target, int fromValue, int endValue, float duration, bool addThousandsSeparator = true, CultureInfo culture = null)
        {
            int value = fromValue;
            CultureInfo format = culture ?? CultureInfo.InvariantCulture;
            TweenerCore<int, int, NoOptions> t = DOTween.To(
                () => value,
                x =>
                {
                    value = x;
                    target.text = addThousandsSeparator ? x.ToString("N0", format) : x.ToString(format);
                },
                endValue, duration);
            t.target = target;
            return t;
        }
    }

    public class DOTweenTMPAnimator
    {
        private readonly Dictionary<int, Vector3> _offsets = new Dictionary<int, Vector3>();

        private readonly TMP_Text _target;

        public DOTweenTMPAnimator(TMP_Text target)
        {
            _target = target;
        }

        /// <summary>Puts every character back at its place.</summary>
        public void Refresh()
        {
            _offsets.Clear();
        }

        /// <summary>Tweens the offset of one character from where it is to endValue.</summary>
        public TweenerCore<Vector3, Vector3, VectorOptions> DOOffsetChar(int charIndex, Vector3 endValue, float duration)
        {
            // The offset is only stored in the dictionary for GetCharOffset to read; unlike
            // DOTween's animator, which moves the character's vertices in the text mesh, this stub
            // never changes what the text shows.
            TweenerCore<Vector3, Vector3, VectorOptions> t = DOTween.To(() => GetCharOffset(charIndex), v => _offsets[charIndex] = v, endValue, duration);
            t.target = _target;
            return t;
        }

        internal Vector3 GetCharOffset(int charIndex)
        {
            return _offsets.TryGetValue(charIndex, out Vector3 offset) ? offset : Vector3.zero;
        }
    }
}
