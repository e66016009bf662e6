// Stand-in for DOTween's TweenerCore<T1, T2, TPlugOptions> (DG.Tweening.Core): one value, read when it starts and set each frame up to its end.
using System;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal readonly DOGetter<T1> getter;
        internal readonly DOSetter<T1> setter;
        internal readonly TweenPlugin<T1, T2> plugin;
        internal T2 startValue;
        internal T2 endValue;
        internal T2 changeValue;
        internal TPlugOptions plugOptions;

        /// <summary>Called after the start and end values are known, to adjust the end value (shortest rotation).</summary>
        internal Func<T2, T2, T2> adjustEndValue;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, TweenPlugin<T1, T2> plugin)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Math.Max(0f, duration);
            this.plugin = plugin;
        }

        internal override void Startup()
        {
            if (!startValueSet)
            {
                startValue = plugin.ToValue(getter());
                if (isRelative)
                {
                    endValue = plugin.Add(startValue, endValue);
                }
            }
            if (adjustEndValue != null)
            {
                endValue = adjustEndValue(startValue, endValue);
            }
            changeValue = plugin.Subtract(endValue, startValue);
        }

        /// <summary>Sets the start value now (From), instead of reading it when the tween starts.</summary>
        internal void SetFrom(T2 fromValue, bool setImmediately, bool relative)
        {
            if (relative)
            {
                fromValue = plugin.Add(plugin.ToValue(getter()), fromValue);
            }
            startValue = fromValue;
            startValueSet = true;
            if (setImmediately && !TargetDestroyed)
            {
                setter(plugin.Lerp(startValue, endValue, 0f));
            }
        }

        internal override void Render(int loopIndex, float position)
        {
            bool backwards = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
            float ratio = duration <= 0f ? 1f : position / duration;
            if (backwards)
            {
                ratio = 1f - ratio;
            }
            Apply(EaseFraction(ratio), loopType == LoopType.Incremental ? loopIndex : 0);
        }

        internal override void RenderRewound()
        {
            Apply(0f, 0);
        }

        private void Apply(float eased, int increments)
        {
            if (TargetDestroyed)
            {
                // As DOTween's safe mode: the tween (or the Sequence holding it) is killed on the manager's next look.
                for (Tween t = this; t != null; t = t.sequenceParent)
                {
                    t.targetLost = true;
                }
                return;
            }
            T2 from = startValue;
            T2 to = endValue;
            if (increments > 0)
            {
                T2 offset = plugin.Scale(changeValue, increments);
                from = plugin.Add(from, offset);
                to = plugin.Add(to, offset);
            }
            setter(plugin.Lerp(from, to, eased));
        }
    }

    /// <summary>How one kind of value is read, combined and interpolated.</summary>
    internal sealed class TweenPlugin<T1, T2>
    {
        internal readonly Func<T1, T2> ToValue;
        internal readonly Func<T2, T2, T2> Add;
        internal readonly Func<T2, T2, T2> Subtract;
        internal readonly Func<T2, float, T2> Scale;
        internal readonly Func<T2, T2, float, T1> Lerp;

        internal TweenPlugin(Func<T1, T2> toValue, Func<T2, T2, T2> add, Func<T2, T2, T2> subtract, Func<T2, float, T2> scale, Func<T2, T2, float, T1> lerp)
        {
            ToValue = toValue;
            Add = add;
            Subtract = subtract;
            Scale = scale;
            Lerp = lerp;
        }
    }

    /// <summary>The plugins of the value kinds that the shortcuts and DOTween.To tween. Lerp gives exactly b at t = 1.</summary>
    internal static class ValuePlugins
    {
        internal static readonly TweenPlugin<float, float> Float = new TweenPlugin<float, float>(
            v => v, (a, b) => a + b, (a, b) => a - b, (a, f) => a * f, (a, b, t) => L(a, b, t));

        internal static readonly TweenPlugin<int, int> Int = new TweenPlugin<int, int>(
            v => v, (a, b) => a + b, (a, b) => a - b, (a, f) => (int)Math.Round(a * f),
            (a, b, t) => (int)Math.Round(a * (1.0 - t) + b * (double)t));

        internal static readonly TweenPlugin<Vector2, Vector2> Vec2 = new TweenPlugin<Vector2, Vector2>(
            v => v, (a, b) => a + b, (a, b) => a - b, (a, f) => a * f,
            (a, b, t) => new Vector2(L(a.x, b.x, t), L(a.y, b.y, t)));

        internal static readonly TweenPlugin<Vector3, Vector3> Vec3 = new TweenPlugin<Vector3, Vector3>(
            v => v, (a, b) => a + b, (a, b) => a - b, (a, f) => a * f, Lerp3);

        internal static readonly TweenPlugin<Color, Color> Col = new TweenPlugin<Color, Color>(
            v => v,
            (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a),
            (a, b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a),
            (a, f) => new Color(a.r * f, a.g * f, a.b * f, a.a * f),
            (a, b, t) => new Color(L(a.r, b.r, t), L(a.g, b.g, t), L(a.b, b.b, t), L(a.a, b.a, t)));

        /// <summary>Rotations are tweened through their euler angles.</summary>
        internal static readonly TweenPlugin<Quaternion, Vector3> Rotation = new TweenPlugin<Quaternion, Vector3>(
            q => q.eulerAngles, (a, b) => a + b, (a, b) => a - b, (a, f) => a * f, (a, b, t) => Quaternion.Euler(Lerp3(a, b, t)));

        internal static float L(float a, float b, float t)
        {
            return a * (1f - t) + b * t;
        }

        internal static Vector3 Lerp3(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(L(a.x, b.x, t), L(a.y, b.y, t), L(a.z, b.z, t));
        }

        /// <summary>A Vector3 plugin whose value is the start value plus an offset that depends on the eased time.</summary>
        internal static TweenPlugin<Vector3, Vector3> Offset(Func<float, Vector3> offset)
        {
            return new TweenPlugin<Vector3, Vector3>(
                v => v, (a, b) => a + b, (a, b) => a - b, (a, f) => a * f, (a, b, t) => a + offset(t));
        }
    }
}
