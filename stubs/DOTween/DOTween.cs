// Stand-in for DOTween's DOTween class and tween manager: tweens outside Sequences advance on PlayerLoop.Ticked and are cleared on PlayerLoop.Resetting.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Create<float, float, FloatOptions>(getter, setter, endValue, duration, ValuePlugins.Float);
        }

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return TweenManager.Create<int, int, NoOptions>(getter, setter, endValue, duration, ValuePlugins.Int);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return TweenManager.Create<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, ValuePlugins.Vec2);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return TweenManager.Create<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, ValuePlugins.Vec3);
        }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenManager.Create<Color, Color, ColorOptions>(getter, setter, endValue, duration, ValuePlugins.Col);
        }

        /// <summary>Kills the tweens whose target (or id) is the given object; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            if (targetOrId == null)
            {
                return 0;
            }
            foreach (Tween t in TweenManager.Tweens.ToArray())
            {
                // Only the target is compared in this stub, so a tween whose id matches but whose
                // target differs is left alive, unlike DOTween, which kills tweens matching either
                // the id or the target.
                if (t.active && Equals(t.target, targetOrId))
                {
                    TweenManager.Kill(t, complete);
                    count++;
                }
            }
            return count;
        }

        public static int KillAll(bool complete = false)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Tweens.ToArray())
            {
                if (t.active)
                {
                    TweenManager.Kill(t, complete);
                    count++;
                }
            }
            return count;
        }

        /// <summary>Kills every tween without calling its callbacks.</summary>
        public static void Clear(bool destroy = false)
        {
            // The destroy argument is ignored in this stub; in DOTween, passing true also destroys
            // DOTween's own object and resets its initialization and settings.
            TweenManager.Clear();
        }

        /// <summary>The active tweens with this target, or null when there are none.</summary>
        public static List<Tween> TweensByTarget(object target, bool playingOnly = false)
        {
            List<Tween> result = null;
            if (target == null)
            {
                return null;
            }
            foreach (Tween t in TweenManager.Tweens)
            {
                if (t.active && Equals(t.target, target) && (!playingOnly || t.isPlaying))
                {
                    (result ??= new List<Tween>()).Add(t);
                }
            }
            return result;
        }
    }

    internal static class TweenManager
    {
        internal static readonly List<Tween> Tweens = new List<Tween>();

        static TweenManager()
        {
            PlayerLoop.Ticked += Update;
            PlayerLoop.Resetting += Clear;
        }

        internal static TweenerCore<T1, T2, TPlugOptions> Create<T1, T2, TPlugOptions>(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, TweenPlugin<T1, T2> plugin)
            where TPlugOptions : struct
        {
            TweenerCore<T1, T2, TPlugOptions> t = new TweenerCore<T1, T2, TPlugOptions>(getter, setter, endValue, duration, plugin);
            Add(t);
            return t;
        }

        internal static void Add(Tween t)
        {
            t.creationFrame = Time.frameCount;
            Tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            Tweens.Remove(t);
        }

        internal static void Kill(Tween t, bool complete)
        {
            if (complete)
            {
                t.DoComplete();
            }
            t.DoKill();
        }

        internal static void Clear()
        {
            foreach (Tween t in Tweens.ToArray())
            {
                t.Deactivate();
            }
            Tweens.Clear();
        }

        /// <summary>One frame: tweens made during this frame start (after any delay) but only advance from the next one.</summary>
        private static void Update()
        {
            foreach (Tween t in Tweens.ToArray())
            {
                if (!t.active || t.sequenceParent != null)
                {
                    continue;
                }
                if (t.Broken)
                {
                    t.DoKill();
                    continue;
                }
                if (!t.isPlaying)
                {
                    continue;
                }
                float dt = t.creationFrame == Time.frameCount ? 0f : t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                try
                {
                    t.Advance(dt);
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a tween whose getter or setter fails is killed, not the frame.
                    Debug.LogWarning("DOTween safe mode: a tween was killed after an error inside it: " + e);
                    t.DoKill();
                    continue;
                }
                if (t.targetLost)
                {
                    t.DoKill();
                }
            }
        }
    }
}
