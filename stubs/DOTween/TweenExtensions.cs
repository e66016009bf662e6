// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions: chained settings (ease, loops, From ...) and controls (Kill, Complete ...).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeType = ease;
                t.easeCurve = null;
            }
            return t;
        }

        /// <summary>Eases through a curve: the value goes where the curve is at each fraction (0..1) of a loop.</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeCurve = animCurve;
            }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return t.SetLoops(loops, t == null ? LoopType.Restart : t.loopType);
        }

        /// <summary>Loops the tween; -1 loops forever. Has no effect on a tween nested in a Sequence.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && t.active && t.sequenceParent == null)
            {
                t.loops = loops < -1 || loops == 0 ? 1 : loops;
                t.loopType = loopType;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && !t.startupDone)
            {
                t.delay = delay;
            }
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (t != null && t.active && !t.startupDone)
            {
                t.isRelative = isRelative;
            }
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t != null && t.active)
            {
                t.autoKill = autoKillOnCompletion;
            }
            return t;
        }

        /// <summary>With true the tween runs on unscaled time, so it plays while Time.timeScale is 0.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.active)
            {
                t.isIndependentUpdate = isIndependentUpdate;
            }
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onStart = action;
            }
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onUpdate = action;
            }
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onStepComplete = action;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onComplete = action;
            }
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onKill = action;
            }
            return t;
        }

        /// <summary>Starts the tween from fromValue (or the current value plus it, when relative) to its end value.</summary>
        public static TweenerCore<T1, T2, TPlugOptions> From<T1, T2, TPlugOptions>(this TweenerCore<T1, T2, TPlugOptions> t, T2 fromValue, bool setImmediately = true, bool isRelative = false)
            where TPlugOptions : struct
        {
            if (t != null && t.active && !t.startupDone)
            {
                t.SetFrom(fromValue, setImmediately, isRelative);
            }
            return t;
        }

        /// <summary>From for a color tween, giving only the start alpha.</summary>
        public static TweenerCore<Color, Color, ColorOptions> From(this TweenerCore<Color, Color, ColorOptions> t, float fromAlphaValue, bool setImmediately = true, bool isRelative = false)
        {
            if (t != null && t.active && !t.startupDone)
            {
                Color from = isRelative ? new Color(0f, 0f, 0f, fromAlphaValue) : t.getter();
                if (!isRelative)
                {
                    from.a = fromAlphaValue;
                }
                t.SetFrom(from, setImmediately, isRelative);
            }
            return t;
        }

        /// <summary>From for a Vector3 tween, giving one number: for the tween's axis, or for every axis.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> From(this TweenerCore<Vector3, Vector3, VectorOptions> t, float fromValue, bool setImmediately = true, bool isRelative = false)
        {
            if (t != null && t.active && !t.startupDone)
            {
                Vector3 from = isRelative ? Vector3.zero : t.getter();
                switch (t.plugOptions.axisConstraint)
                {
                    case AxisConstraint.X:
                        from.x = fromValue;
                        break;
                    case AxisConstraint.Y:
                        from.y = fromValue;
                        break;
                    case AxisConstraint.Z:
                        from.z = fromValue;
                        break;
                    default:
                        from = new Vector3(fromValue, fromValue, fromValue);
                        break;
                }
                t.SetFrom(from, setImmediately, isRelative);
            }
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && t.sequenceParent == null)
            {
                t.isPlaying = true;
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active && t.sequenceParent == null)
            {
                t.isPlaying = false;
            }
            return t;
        }

        /// <summary>Kills the tween (OnKill is called); with complete it first jumps to its end (OnComplete is called).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null && t.active && t.sequenceParent == null)
            {
                TweenManager.Kill(t, complete);
            }
        }

        /// <summary>Jumps to the end, calls OnComplete, and kills the tween if it auto-kills.</summary>
        public static void Complete(this Tween t)
        {
            t?.DoComplete();
        }

        /// <summary>Goes back to the start (and the start of the delay) and plays again.</summary>
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (t == null || !t.active || t.sequenceParent != null)
            {
                return;
            }
            if (changeDelayTo >= 0f)
            {
                t.delay = changeDelayTo;
            }
            t.DoRewind(includeDelay);
            t.isPlaying = true;
        }

        /// <summary>Goes back to the start and pauses.</summary>
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.active || t.sequenceParent != null)
            {
                return;
            }
            t.DoRewind(includeDelay);
            t.isPlaying = false;
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.isPlaying;
        }

        /// <summary>The length of the tween without its delay; with includeLoops, of all its loops (-1 loops: infinity).</summary>
        public static float Duration(this Tween t, bool includeLoops = true)
        {
            return t == null ? 0f : includeLoops ? t.FullDuration : t.LoopDuration;
        }

        /// <summary>A yield instruction that a coroutine waits on until the tween completes or is killed.</summary>
        public static YieldInstruction WaitForCompletion(this Tween t)
        {
            return new TweenCompletion(t);
        }

        private sealed class TweenCompletion : AsyncOperation
        {
            private readonly Tween _tween;

            internal TweenCompletion(Tween tween)
            {
                _tween = tween;
            }

            public override bool isDone => _tween == null || !_tween.active || _tween.isComplete;
        }
    }
}
