// Stand-in for DOTween's ShortcutExtensions: the DO... shortcuts on Transform, Camera, Material and Component, targeted so DOKill finds them.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Every shortcut here ignores its snapping and randomness arguments. In DOTween, snapping
    /// rounds the tweened values to integers and randomness varies the direction of each shake
    /// step.
    /// </summary>
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The fixed seed makes every run give the same shake offsets, whereas DOTween draws them
        /// from UnityEngine.Random.
        /// </summary>
        private static readonly System.Random ShakeRandom = new System.Random(12345);

        // Component and Material

        /// <summary>Kills the tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static int DOKill(this Material target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, float duration)
        {
            return Fade(() => target.color, c => target.color = c, endValue, duration, target);
        }

        // Camera

        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Shake(target.transform, target, duration, new Vector3(strength, strength, 0f), vibrato, fadeOut);
        }

        public static Tweener DOShakePosition(this Camera target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Shake(target.transform, target, duration, strength, vibrato, fadeOut);
        }

        // Transform

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector3Tween(() => target.position, v => target.position = v, AxisConstraint.None, endValue, duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Vector3Tween(() => target.position, v => target.position = v, AxisConstraint.X, new Vector3(endValue, 0f, 0f), duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Vector3Tween(() => target.position, v => target.position = v, AxisConstraint.Y, new Vector3(0f, endValue, 0f), duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector3Tween(() => target.localPosition, v => target.localPosition = v, AxisConstraint.None, endValue, duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Vector3Tween(() => target.localPosition, v => target.localPosition = v, AxisConstraint.X, new Vector3(endValue, 0f, 0f), duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Vector3Tween(() => target.localPosition, v => target.localPosition = v, AxisConstraint.Y, new Vector3(0f, endValue, 0f), duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector3Tween(() => target.localScale, v => target.localScale = v, AxisConstraint.None, endValue, duration, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Rotates to the euler angles; Fast takes the shortest way, FastBeyond360 turns the whole amount.</summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            TweenerCore<Quaternion, Vector3, QuaternionOptions> t = TweenManager.Create<Quaternion, Vector3, QuaternionOptions>(
                () => target.rotation, q => target.rotation = q, endValue, duration, ValuePlugins.Rotation);
            t.target = target;
            if (mode == RotateMode.Fast)
            {
                t.adjustEndValue = (start, end) => t.isRelative ? end : new Vector3(
                    start.x + ShortestAngle(end.x - start.x), start.y + ShortestAngle(end.y - start.y), start.z + ShortestAngle(end.z - start.z));
            }
            return t;
        }

        /// <summary>Moves to endValue in numJumps arcs of jumpPower height; a Sequence, as in DOTween.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            int jumps = Math.Max(1, numJumps);
            // Each arc here is a parabolic height offset on one linear move. DOTween instead joins
            // separate X and Z moves with a relative Y tween of jumpPower that loops up and down
            // twice per jump, easing out going up and in coming down.
            TweenPlugin<Vector3, Vector3> plugin = new TweenPlugin<Vector3, Vector3>(
                v => v, (a, b) => a + b, (a, b) => a - b, (a, f) => a * f,
                (a, b, t) =>
                {
                    if (t >= 1f)
                    {
                        return b;
                    }
                    Vector3 p = ValuePlugins.Lerp3(a, b, t);
                    float local = t * jumps - (float)Math.Floor(t * jumps);
                    p.y += jumpPower * 4f * local * (1f - local);
                    return p;
                });
            TweenerCore<Vector3, Vector3, VectorOptions> move = TweenManager.Create<Vector3, Vector3, VectorOptions>(
                () => target.position, v => target.position = v, endValue, duration, plugin);
            move.target = target;
            move.easeType = Ease.Linear;
            Sequence s = DOTween.Sequence().Append(move);
            s.target = target;
            s.easeType = Ease.OutQuad;
            return s;
        }

        /// <summary>Moves through the waypoints (from the current position) at constant speed.</summary>
        public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            // pathMode and gizmoColor are ignored here. In DOTween, gizmoColor tints the path
            // gizmo drawn in the editor.
            Path p = new Path(pathType, path, resolution);
            TweenPlugin<Vector3, Path> plugin = new TweenPlugin<Vector3, Path>(
                v => p.Build(v), (a, b) => b, (a, b) => b, (a, f) => a, (a, b, t) => b.GetPoint(t));
            TweenerCore<Vector3, Path, PathOptions> t = TweenManager.Create<Vector3, Path, PathOptions>(
                () => target.position, v => target.position = v, p, duration, plugin);
            t.target = target;
            return t;
        }

        /// <summary>Punches the local position towards punch and back, in a decaying oscillation that ends where it began.</summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            int swings = Math.Max(1, (int)Math.Round(vibrato * duration));
            float bounce = Mathf.Clamp01(elasticity);
            TweenerCore<Vector3, Vector3, VectorOptions> t = TweenManager.Create<Vector3, Vector3, VectorOptions>(
                () => target.localPosition, v => target.localPosition = v, Vector3.zero, duration,
                ValuePlugins.Offset(time =>
                {
                    if (time <= 0f || time >= 1f)
                    {
                        return Vector3.zero;
                    }
                    float f = (1f - time) * (float)Math.Sin(Math.PI * swings * time);
                    return punch * (f < 0f ? f * bounce : f);
                }));
            t.target = target;
            t.easeType = Ease.Linear;
            return t;
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return Shake(target, target, duration, new Vector3(strength, strength, 0f), vibrato, fadeOut);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return Shake(target, target, duration, strength, vibrato, fadeOut);
        }

        // Helpers shared with the other shortcut classes

        /// <summary>A Vector3 tween; with an axis, only that axis of the value is written.</summary>
        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector3Tween(DOGetter<Vector3> getter, DOSetter<Vector3> setter, AxisConstraint axis, Vector3 endValue, float duration, object target)
        {
            DOSetter<Vector3> write = setter;
            if (axis != AxisConstraint.None)
            {
                write = v =>
                {
                    Vector3 current = getter();
                    switch (axis)
                    {
                        case AxisConstraint.X:
                            current.x = v.x;
                            break;
                        case AxisConstraint.Y:
                            current.y = v.y;
                            break;
                        default:
                            current.z = v.z;
                            break;
                    }
                    setter(current);
                };
            }
            TweenerCore<Vector3, Vector3, VectorOptions> t = TweenManager.Create<Vector3, Vector3, VectorOptions>(getter, write, endValue, duration, ValuePlugins.Vec3);
            t.target = target;
            t.plugOptions.axisConstraint = axis;
            return t;
        }

        /// <summary>A color tween that writes only the alpha.</summary>
        internal static TweenerCore<Color, Color, ColorOptions> Fade(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration, object target)
        {
            TweenerCore<Color, Color, ColorOptions> t = TweenManager.Create<Color, Color, ColorOptions>(
                getter,
                c =>
                {
                    Color current = getter();
                    current.a = c.a;
                    setter(current);
                },
                new Color(0f, 0f, 0f, endValue), duration, ValuePlugins.Col);
            t.target = target;
            return t;
        }

        internal static TweenerCore<Color, Color, ColorOptions> ColorTween(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration, object target)
        {
            TweenerCore<Color, Color, ColorOptions> t = TweenManager.Create<Color, Color, ColorOptions>(getter, setter, endValue, duration, ValuePlugins.Col);
            t.target = target;
            return t;
        }

        internal static TweenerCore<float, float, FloatOptions> FloatTween(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, object target)
        {
            TweenerCore<float, float, FloatOptions> t = TweenManager.Create<float, float, FloatOptions>(getter, setter, endValue, duration, ValuePlugins.Float);
            t.target = target;
            return t;
        }

        /// <summary>Shakes the local position through random offsets (smaller towards the end with fadeOut), ending where it began.</summary>
        private static Tweener Shake(Transform transform, object target, float duration, Vector3 strength, int vibrato, bool fadeOut)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            Vector3[] points = new Vector3[n + 1];
            for (int i = 1; i < n; i++)
            {
                float decay = fadeOut ? 1f - (float)i / n : 1f;
                points[i] = new Vector3(Random1() * strength.x, Random1() * strength.y, Random1() * strength.z) * decay;
            }
            TweenerCore<Vector3, Vector3, VectorOptions> t = TweenManager.Create<Vector3, Vector3, VectorOptions>(
                () => transform.localPosition, v => transform.localPosition = v, Vector3.zero, duration,
                ValuePlugins.Offset(time =>
                {
                    if (time <= 0f || time >= 1f)
                    {
                        return Vector3.zero;
                    }
                    float f = time * n;
                    int i = Math.Min(n - 1, (int)f);
                    return ValuePlugins.Lerp3(points[i], points[i + 1], f - i);
                }));
            t.target = target;
            t.easeType = Ease.Linear;
            return t;
        }

        private static float Random1()
        {
            return (float)(ShakeRandom.NextDouble() * 2.0 - 1.0);
        }

        private static float ShortestAngle(float delta)
        {
            delta %= 360f;
            if (delta > 180f)
            {
                delta -= 360f;
            }
            else if (delta < -180f)
            {
                delta += 360f;
            }
            return delta;
        }
    }
}
