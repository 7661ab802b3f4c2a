// Stand-in for DOTween (DG.Tweening): tweens that move a value from where it is when they start to the
// end value over scaled time, frame by frame, and sequences of them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public delegate void TweenCallback();

    public class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal int loops = 1, loopsDone;
        internal bool playing = true, killed, begun;
        internal Action begin;
        internal Action<float> apply;
        internal bool inSequence;

        // Advances by dt; returns true once all loops are done.
        internal virtual bool Advance(float dt)
        {
            if (!begun)
            {
                begun = true;
                begin?.Invoke();
            }
            elapsed += dt;
            // Progress is applied linearly here, while DOTween eases by default (OutQuad).
            apply(duration <= 0 ? 1 : Math.Min(elapsed / duration, 1));
            if (elapsed < duration)
            {
                return false;
            }
            loopsDone++;
            elapsed = 0;
            return loops >= 0 && loopsDone >= loops;
        }

        internal bool TargetGone => target is UnityEngine.Object o && !o;
    }

    public class Tweener : Tween { }

    public class Sequence : Tween
    {
        internal readonly List<Tween> items = new List<Tween>();
        int index;

        internal override bool Advance(float dt)
        {
            if (items.Count == 0)
            {
                return true;
            }
            if (items[index].Advance(dt))
            {
                items[index].loopsDone = 0;
                index++;
            }
            if (index < items.Count)
            {
                return false;
            }
            index = 0;
            loopsDone++;
            return loops >= 0 && loopsDone >= loops;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        public static void KillAll()
        {
            running.Clear();
        }

        internal static T Add<T>(T t) where T : Tween
        {
            running.Add(t);
            return t;
        }

        internal static void Step(float dt)
        {
            foreach (Tween t in running.ToArray())
            {
                if (t.killed || t.inSequence || t.TargetGone)
                {
                    t.killed = true;
                }
                else if (t.playing && t.Advance(dt))
                {
                    t.killed = true;
                }
            }
            running.RemoveAll(t => t.killed);
        }

        internal static int ForTarget(object target, Action<Tween> action)
        {
            List<Tween> found = running.FindAll(t => ReferenceEquals(t.target, target) && !t.killed);
            found.ForEach(action);
            return found.Count;
        }

        internal static Tweener To(object target, float duration, Action begin, Action<float> apply)
        {
            return Add(new Tweener { target = target, duration = duration, begin = begin, apply = apply });
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// loopType is ignored, so Yoyo and Incremental replay like Restart. In DOTween, Yoyo runs
        /// back and forth and Incremental adds the change again on each loop.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            t.inSequence = true;
            s.items.Add(t);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// complete is ignored: the tween just stops where it is. In DOTween, complete true first
        /// sends it to its end state.
        /// </summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
            {
                t.killed = true;
            }
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null)
            {
                t.playing = true;
            }
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static Vector3 Lerp(Vector3 a, Vector3 b, float k) => a + (b - a) * k;

        /// <summary>
        /// snapping is ignored here; in DOTween it rounds the values to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 end, float duration, bool snapping = false)
        {
            Vector3 start = default;
            return DOTween.To(t, duration, () => start = t.position, k => t.position = Lerp(start, end, k));
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration, bool snapping = false)
        {
            Vector3 start = default;
            return DOTween.To(t, duration, () => start = t.localPosition, k => t.localPosition = Lerp(start, end, k));
        }

        public static Tweener DOLocalMoveY(this Transform t, float end, float duration, bool snapping = false)
        {
            float start = 0;
            return DOTween.To(t, duration, () => start = t.localPosition.y, k => t.localPosition = new Vector3(t.localPosition.x, start + (end - start) * k, t.localPosition.z));
        }

        public static Tweener DOScale(this Transform t, Vector3 end, float duration)
        {
            Vector3 start = default;
            return DOTween.To(t, duration, () => start = t.localScale, k => t.localScale = Lerp(start, end, k));
        }

        public static Tweener DOScale(this Transform t, float end, float duration) => t.DOScale(new Vector3(end, end, end), duration);

        public static Tweener DOScaleY(this Transform t, float end, float duration)
        {
            float start = 0;
            return DOTween.To(t, duration, () => start = t.localScale.y, k => t.localScale = new Vector3(t.localScale.x, start + (end - start) * k, t.localScale.z));
        }

        /// <summary>
        /// mode is ignored and the Euler angles are lerped straight. A turn from 350 to 10 degrees
        /// therefore sweeps 340 degrees back, while DOTween's Fast mode takes the short 20-degree
        /// way.
        /// </summary>
        public static Tweener DORotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = default;
            return DOTween.To(t, duration, () => start = t.eulerAngles, k => t.eulerAngles = Lerp(start, end, k));
        }

        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            Vector3 start = default;
            return DOTween.To(t, duration, () => start = t.localPosition, k => t.localPosition = k >= 1 ? start : start + new Vector3(UnityEngine.Random.Range(-strength, strength), UnityEngine.Random.Range(-strength, strength), 0) * (1 - k));
        }

        public static Tweener DOShakePosition(this Camera c, float duration, float strength = 3, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return c.transform.DOShakePosition(duration, strength, vibrato, randomness);
        }

        public static Tweener DOFade(this Graphic g, float end, float duration)
        {
            float start = 0;
            return DOTween.To(g, duration, () => start = g.color.a, k => g.color = new Color(g.color.r, g.color.g, g.color.b, start + (end - start) * k));
        }

        public static Tweener DOFade(this CanvasGroup g, float end, float duration)
        {
            float start = 0;
            return DOTween.To(g, duration, () => start = g.alpha, k => g.alpha = start + (end - start) * k);
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.ForTarget(target, t => t.killed = true);
        public static int DOPause(this Component target) => DOTween.ForTarget(target, t => t.playing = false);
        public static int DOPlay(this Component target) => DOTween.ForTarget(target, t => t.playing = true);
    }
}
