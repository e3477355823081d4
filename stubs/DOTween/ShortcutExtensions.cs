// Stand-in for DOTween (Demigiant), written for this build: the engine shortcuts the game calls.
// Each tween is registered with the object it is called on, which DOKill/DOPause/DOPlay look up.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The fixed seed makes each run shake through the same offsets, unlike DOTween, which
        /// draws them from UnityEngine.Random.
        /// </summary>
        static readonly System.Random random = new System.Random(7);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Lerp(new TweenerCore<Vector3, Vector3, VectorOptions>(), target, duration, () => target.position, v => target.position = Snap(v, snapping), endValue, LerpVector);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) { return MoveAxis(target, 0, endValue, duration, false, snapping); }
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) { return MoveAxis(target, 1, endValue, duration, false, snapping); }
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false) { return MoveAxis(target, 2, endValue, duration, false, snapping); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Lerp(new TweenerCore<Vector3, Vector3, VectorOptions>(), target, duration, () => target.localPosition, v => target.localPosition = Snap(v, snapping), endValue, LerpVector);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) { return MoveAxis(target, 0, endValue, duration, true, snapping); }
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) { return MoveAxis(target, 1, endValue, duration, true, snapping); }

        /// <summary>Adds byValue to the position over time, so several of these on one transform add up.</summary>
        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            Vector3 added = Vector3.zero;
            return Lerp(new Tweener(), target, duration, () => added, v => { target.position = Snap(target.position + v - added, snapping); added = v; }, byValue, LerpVector);
        }

        /// <summary>Fast turns the short way on each euler axis; LocalAxisAdd turns by endValue about the local axes.</summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return Rotate(target, endValue, duration, mode, false); }
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return Rotate(target, endValue, duration, mode, true); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) { return DOScale(target, new Vector3(endValue, endValue, endValue), duration); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Lerp(new TweenerCore<Vector3, Vector3, VectorOptions>(), target, duration, () => target.localScale, v => target.localScale = v, endValue, LerpVector);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Offset(target, duration, () => target.localScale, v => target.localScale = v, Punch(punch, vibrato, elasticity));
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Offset(target, duration, () => target.localEulerAngles, v => target.localEulerAngles = v, Punch(punch, vibrato, elasticity));
        }

        /// <summary>
        /// randomness is not read in this stub, unlike DOTween, where it limits how far each shake
        /// direction may turn from the last.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return Offset(target, duration, () => target.localPosition, v => target.localPosition = Snap(v, snapping), Shake(strength, vibrato, duration, fadeOut));
        }

        /// <summary>
        /// randomness is not read in this stub either, unlike DOTween, where it shapes how the
        /// shake directions vary.
        /// </summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Offset(target, duration, () => target.localScale, v => target.localScale = v, Shake(strength, vibrato, duration, fadeOut));
        }

        /// <summary>Moves straight to endValue while hopping numJumps parabolic arcs of height jumpPower.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 start = Vector3.zero;
            int jumps = Math.Max(numJumps, 1);
            Sequence s = new Sequence();
            s.startup = () => start = target.position;
            s.apply = (e, k) =>
            {
                float u = e * jumps - (float)Math.Floor(e * jumps);
                target.position = Snap(LerpVector(start, endValue, e + k) + Vector3.up * (jumpPower * 4f * u * (1f - u)), snapping);
            };
            s.Init(target, duration);
            return s;
        }

        /// <summary>Walks from the current position through the waypoints in world space at constant speed.</summary>
        public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            // pathType, pathMode, resolution and gizmoColor are not read in this stub, unlike
            // DOTween, where resolution sets how finely curved paths are sampled and gizmoColor
            // colours the path drawn in the editor.
            Vector3[] points = new Vector3[path.Length + 1];
            Array.Copy(path, 0, points, 1, path.Length);
            Path walk = null;
            TweenerCore<Vector3, Path, PathOptions> t = new TweenerCore<Vector3, Path, PathOptions>();
            t.startup = () => { points[0] = target.position; walk = new Path(points); };
            t.apply = (e, k) => target.position = walk.At(e);
            t.Init(target, duration);
            return t;
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, float duration)
        {
            return Lerp(new TweenerCore<Color, Color, ColorOptions>(), target, duration, () => target.color, c => target.color = c, endValue, LerpColor);
        }

        public static TweenerCore<float, float, FloatOptions> DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return Lerp(new TweenerCore<float, float, FloatOptions>(), target, duration, () => target.fieldOfView, v => target.fieldOfView = v, endValue, LerpFloat);
        }

        public static TweenerCore<float, float, FloatOptions> DOIntensity(this Light target, float endValue, float duration)
        {
            return Lerp(new TweenerCore<float, float, FloatOptions>(), target, duration, () => target.intensity, v => target.intensity = v, endValue, LerpFloat);
        }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
        public static int DOPause(this Component target) { return DOTween.SetPlaying(target, false); }
        public static int DOPlay(this Component target) { return DOTween.SetPlaying(target, true); }

        // A tween from the value read at start (or, after From(), from the given value) to the end value.
        // Loop k of an incremental tween plays at e + k, so each loop carries on from the last.
        internal static R Lerp<R, V>(R t, object target, float duration, Func<V> get, Action<V> set, V end, Func<V, V, float, V> lerp) where R : Tween
        {
            V start = default(V);
            t.startup = () => start = get();
            t.apply = (e, k) => set(lerp(start, end, e + k));
            t.from = () => { start = end; end = get(); set(start); t.startup = null; };
            t.Init(target, duration);
            return t;
        }

        // A tween that adds an offset to the value read at start; the offset is zero again at the end.
        static Tweener Offset(Transform target, float duration, Func<Vector3> get, Action<Vector3> set, Func<float, Vector3> offset)
        {
            Vector3 start = Vector3.zero;
            Tweener t = new Tweener();
            t.startup = () => start = get();
            t.apply = (e, k) => set(start + offset(e));
            t.Init(target, duration);
            return t;
        }

        // Swings vibrato half-waves, the backward ones scaled by elasticity, fading out linearly.
        static Func<float, Vector3> Punch(Vector3 punch, int vibrato, float elasticity)
        {
            return e =>
            {
                float s = (float)Math.Sin(Math.PI * Math.Max(vibrato, 1) * e);
                return punch * ((s < 0f ? s * elasticity : s) * (1f - e));
            };
        }

        // Straight segments through random points within strength on each axis, starting and ending at zero.
        static Func<float, Vector3> Shake(float strength, int vibrato, float duration, bool fadeOut)
        {
            int n = Math.Max(2, (int)Math.Round(vibrato * duration));
            Vector3[] points = new Vector3[n + 1];
            for (int i = 1; i < n; i++)
            {
                float fade = fadeOut ? 1f - (float)i / n : 1f;
                points[i] = new Vector3(Rand(), Rand(), Rand()) * (strength * fade);
            }
            return e =>
            {
                float x = Math.Max(0f, Math.Min(1f, e)) * n;
                int i = Math.Min((int)x, n - 1);
                return LerpVector(points[i], points[i + 1], x - i);
            };
        }

        static float Rand() { return (float)(random.NextDouble() * 2.0 - 1.0); }

        static TweenerCore<Vector3, Vector3, VectorOptions> MoveAxis(Transform target, int axis, float endValue, float duration, bool local, bool snapping)
        {
            return Lerp(new TweenerCore<Vector3, Vector3, VectorOptions>(), target, duration,
                () => Axis(local ? target.localPosition : target.position, axis),
                x =>
                {
                    Vector3 p = local ? target.localPosition : target.position;
                    if (snapping) x = (float)Math.Round(x);
                    if (axis == 0) p.x = x; else if (axis == 1) p.y = x; else p.z = x;
                    if (local) target.localPosition = p; else target.position = p;
                }, endValue, LerpFloat);
        }

        static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotate(Transform target, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            TweenerCore<Quaternion, Vector3, QuaternionOptions> t = new TweenerCore<Quaternion, Vector3, QuaternionOptions>();
            if (mode == RotateMode.LocalAxisAdd)
            {
                Quaternion from = Quaternion.identity;
                return Lerp(t, target, duration, () => { from = local ? target.localRotation : target.rotation; return Vector3.zero; },
                    v => { if (local) target.localRotation = from * Quaternion.Euler(v); else target.rotation = from * Quaternion.Euler(v); }, endValue, LerpVector);
            }
            return Lerp(t, target, duration, () => local ? target.localEulerAngles : target.eulerAngles,
                v => { if (local) target.localEulerAngles = v; else target.eulerAngles = v; }, endValue, LerpEuler);
        }

        static float Axis(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
        }

        static float Wrap(float degrees) { return degrees - 360f * (float)Math.Floor((degrees + 180f) / 360f); }

        internal static float LerpFloat(float a, float b, float t) { return a + (b - a) * t; }
        internal static Vector3 LerpVector(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
        static Vector3 LerpEuler(Vector3 a, Vector3 b, float t) { return a + new Vector3(Wrap(b.x - a.x), Wrap(b.y - a.y), Wrap(b.z - a.z)) * t; }

        static Color LerpColor(Color a, Color b, float t)
        {
            return new Color(LerpFloat(a.r, b.r, t), LerpFloat(a.g, b.g, t), LerpFloat(a.b, b.b, t), LerpFloat(a.a, b.a, t));
        }
    }
}
