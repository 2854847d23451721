// Stand-in for the DOTween library: tweens run in game time inside Engine.RunFrame, call the setter
// with the interpolated value and OnComplete once at the end. Easing is taken as linear.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum UpdateType { Normal, Late, Fixed, Manual }
    public enum Ease { Linear, OutBounce }

    public class Tween
    {
        internal Action<float> setter;
        internal Action onComplete;
        internal object target;
        internal float from, to, duration, elapsed;

        public Tween OnComplete(Action action) { onComplete = action; return this; }
        /// <summary>
        /// The update type is ignored in this stub, while DOTween uses it to choose the loop that
        /// advances the tween.
        /// </summary>
        public Tween SetUpdate(UpdateType updateType) => this;
        public Tween SetEase(Ease ease) => this;
    }

    public static class DOTween
    {
        internal static List<Tween> tweens = new List<Tween>();

        public static Tween To(Action<float> setter, float startValue, float endValue, float duration)
        {
            Tween tween = new Tween { setter = setter, from = startValue, to = endValue, duration = duration };
            tweens.Add(tween);
            return tween;
        }

        internal static void Step(float deltaTime)
        {
            foreach (Tween tween in tweens.ToList())
            {
                tween.elapsed += deltaTime;
                float t = tween.duration > 0f ? Math.Min(1f, tween.elapsed / tween.duration) : 1f;
                tween.setter(tween.from + (tween.to - tween.from) * t);
                if (t >= 1f && tweens.Remove(tween))
                {
                    tween.onComplete?.Invoke();
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOScale(this Transform transform, float endValue, float duration)
        {
            // Every axis starts from localScale.x, unlike DOTween, which starts each axis from its
            // own current value.
            Tween tween = DOTween.To(v => transform.localScale = new Vector3(v, v, v), transform.localScale.x, endValue, duration);
            tween.target = transform;
            return tween;
        }

        /// <summary>Stops the transform's tweens without completing them.</summary>
        public static void DOKill(this Transform transform)
        {
            DOTween.tweens.RemoveAll(t => t.target == transform);
        }
    }
}
