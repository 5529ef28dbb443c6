// Stand-in for the DOTween plug-in (namespace DG.Tweening): the tweens the scripts start move
// their target linearly over game time, and OnComplete runs when one ends. Written from the
// scripts' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal Transform target;
        internal float start, duration;
        /// <summary>
        /// Progress k is linear here; DOTween eases with OutQuad by default, so values partway
        /// through a tween differ, though end values match.
        /// </summary>
        internal Action<float> apply;
        internal TweenCallback onComplete;
        static readonly List<Tween> running = new List<Tween>();

        internal static Tweener Run(Transform target, float duration, Action<float> apply)
        {
            var t = new Tweener { target = target, start = Time.time, duration = duration, apply = apply };
            running.Add(t);
            return t;
        }

        [ModuleInitializer]
        internal static void Hook()
        {
            Engine.Tick += () =>
            {
                foreach (var t in running.ToList())
                {
                    if (!t.target) { running.Remove(t); continue; }
                    float k = t.duration <= 0 ? 1 : Mathf.Clamp01((Time.time - t.start) / t.duration);
                    t.apply(k);
                    if (k < 1) continue;
                    running.Remove(t);
                    try { t.onComplete?.Invoke(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            };
            Engine.Resetting += running.Clear;
        }
    }

    public class Tweener : Tween { }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// The snapping argument is ignored here and in the other moves, unlike DOTween, where true
        /// rounds the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 from = t.localPosition;
            return Tween.Run(t, duration, k => t.localPosition = Vector3.Lerp(from, endValue, k));
        }
        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false)
        {
            float from = t.localPosition.x;
            return Tween.Run(t, duration, k => { var p = t.localPosition; p.x = from + (endValue - from) * k; t.localPosition = p; });
        }
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false)
        {
            float from = t.localPosition.y;
            return Tween.Run(t, duration, k => { var p = t.localPosition; p.y = from + (endValue - from) * k; t.localPosition = p; });
        }
        public static Tweener DOScale(this Transform t, float endValue, float duration)
        {
            Vector3 from = t.localScale;
            return Tween.Run(t, duration, k => t.localScale = Vector3.Lerp(from, Vector3.one * endValue, k));
        }
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 from = t.anchoredPosition;
            return Tween.Run(t, duration, k => t.anchoredPosition = Vector2.Lerp(from, endValue, k));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
