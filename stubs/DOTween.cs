// A small working replacement for DOTween (DG.Tweening): only the members that the scripts call.
// Tweens advance each frame by Time.deltaTime on a behaviour in the frame loop, ease out, and
// reach their end value exactly at their duration.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal float duration;
        internal float elapsed;
        internal bool killed;
        internal Action<float> apply;
        private TweenCallback onUpdate;
        private TweenCallback onComplete;

        /// <summary>
        /// Stops the tween where it is; with complete, it first takes its end value and completes.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (complete && !killed)
            {
                apply(1f);
                onComplete?.Invoke();
            }
            killed = true;
        }

        public Tween OnUpdate(TweenCallback action)
        {
            onUpdate = action;
            return this;
        }

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>
        /// Advances one frame; true once the tween is over.
        /// </summary>
        internal bool Step()
        {
            if (killed)
                return true;
            elapsed += Time.deltaTime;
            float t = duration > 0 ? Math.Min(1f, elapsed / duration) : 1f;
            apply(t);
            onUpdate?.Invoke();
            if (t < 1f)
                return false;
            killed = true;
            onComplete?.Invoke();
            return true;
        }
    }

    public class Tweener : Tween
    {
    }

    public static class DOTween
    {
        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            int start = getter();
            return Start(duration, t => setter(t < 1f ? (int)Math.Round(start + (endValue - start) * EaseOut(t)) : endValue));
        }

        internal static TweenerCore<int, int, NoOptions> Start(float duration, Action<float> apply)
        {
            var tween = new TweenerCore<int, int, NoOptions> { duration = duration, apply = apply };
            FrameCallbacks.Add(tween.Step);
            return tween;
        }

        internal static float EaseOut(float t) => t * (2f - t);
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            var start = target.color;
            return DOTween.Start(duration, t =>
            {
                float e = DOTween.EaseOut(t);
                target.color = t < 1f ? new Color(start.r + (endValue.r - start.r) * e, start.g + (endValue.g - start.g) * e, start.b + (endValue.b - start.b) * e, start.a + (endValue.a - start.a) * e) : endValue;
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var start = target.localScale;
            return DOTween.Start(duration, t => target.localScale = t < 1f ? start + (endValue - start) * DOTween.EaseOut(t) : endValue);
        }

        /// <summary>
        /// Swings the scale by punch and back, vibrato times; swings past the start are scaled by
        /// elasticity. Ends where it started.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var start = target.localScale;
            return DOTween.Start(duration, t =>
            {
                float wave = (float)Math.Sin(t * Math.PI * (vibrato + 1)) * (1f - t);
                target.localScale = start + punch * (wave < 0 ? wave * elasticity : wave);
            });
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions
    {
    }
}
