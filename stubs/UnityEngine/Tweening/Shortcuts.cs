// Stand-in for the tweening library's shortcuts (DG.Tweening ShortcutExtensions and the UI module):
// DOMove, DOLocalMoveY/Z, DORotate and DOScale on transforms; DOFade on canvas groups and graphics;
// DOFillAmount and DOGradientColor on images. Each reads its start value when it begins.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // A float from its value when the tween begins to endValue.
        internal static Tweener Float(object target, float duration, Func<float> get, Action<float> set, float endValue)
        {
            float start = 0;
            return new Tweener(target, duration, () => start = get(), t => set(Mathf.LerpUnclamped(start, endValue, t)));
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = default;
            return new Tweener(target, duration, () => start = target.position,
                t => target.position = Vector3.LerpUnclamped(start, endValue, t));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            Float(target, duration, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue);

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration) =>
            Float(target, duration, () => target.localPosition.z, z => { var p = target.localPosition; p.z = z; target.localPosition = p; }, endValue);

        // Turns by the shortest way to the rotation the euler angles give.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            Quaternion start = Quaternion.identity, end = Quaternion.Euler(endValue);
            return new Tweener(target, duration, () => start = target.rotation,
                t => target.rotation = Quaternion.Slerp(start, end, t));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = default;
            return new Tweener(target, duration, () => start = target.localScale,
                t => target.localScale = Vector3.LerpUnclamped(start, endValue, t));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            ShortcutExtensions.Float(target, duration, () => target.alpha, a => target.alpha = a, endValue);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            ShortcutExtensions.Float(target, duration, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue);

        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            ShortcutExtensions.Float(target, duration, () => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp01(endValue));

        // As the library does: through the gradient's colour keys in turn (alpha keys are not used),
        // from the image's colour when the first key is after 0, the last key reached at the end.
        public static Tweener DOGradientColor(this Image target, Gradient gradient, float duration)
        {
            var times = new List<float>();
            var colors = new List<Color>();
            return new Tweener(target, duration, () =>
            {
                GradientColorKey[] keys = gradient.colorKeys;
                if (keys.Length == 0 || keys[0].time > 0) { times.Add(0); colors.Add(target.color); }
                foreach (var k in keys) { times.Add(k.time); colors.Add(k.color); }
                times[times.Count - 1] = 1;
            }, t =>
            {
                int i = 1;
                while (i < times.Count - 1 && t > times[i]) i++;
                if (times.Count == 1) { target.color = colors[0]; return; }
                float span = times[i] - times[i - 1];
                float f = span > 0 ? Mathf.Clamp01((t - times[i - 1]) / span) : 1;
                Color a = colors[i - 1], b = colors[i];
                target.color = new Color(a.r + (b.r - a.r) * f, a.g + (b.g - a.g) * f, a.b + (b.b - a.b) * f, a.a + (b.a - a.a) * f);
            });
        }
    }
}
