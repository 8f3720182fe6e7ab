// Stand-in for DOTween's ShortcutExtensions (Demigiant): the DO... tweens the game starts on transforms,
// with the component as the tween's target. Snapping is accepted and not applied (the game passes false).
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.To(t, () => t.position, v => t.position = v, endValue, duration, Lerp);

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.To(t, () => t.localPosition, v => t.localPosition = v, endValue, duration, Lerp);

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            DOTween.To(t, () => t.localPosition.x, x => t.localPosition = new Vector3(x, t.localPosition.y, t.localPosition.z), endValue, duration, Lerp);

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            DOTween.To(t, () => t.localPosition.y, y => t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z), endValue, duration, Lerp);

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            DOTween.To(t, () => t.localScale, v => t.localScale = v, endValue, duration, Lerp);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Quaternion q0 = default;
            Vector3 e0 = default, d = default;
            return DOTween.Make(t, () =>
            {
                q0 = t.rotation;
                e0 = t.eulerAngles;
                d = endValue - e0;
                if (mode == RotateMode.Fast)
                {
                    d = new Vector3(Wrap(d.x), Wrap(d.y), Wrap(d.z));
                }
            }, e => t.rotation = mode == RotateMode.WorldAxisAdd ? Quaternion.Euler(endValue * e) * q0
                : mode == RotateMode.LocalAxisAdd ? q0 * Quaternion.Euler(endValue * e)
                : Quaternion.Euler(e0 + d * e), duration);
        }

        // Shakes localPosition through vibrato-per-second random offsets that fade out, ending where it began.
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10)
        {
            // DOTween's version also takes randomness, snapping and fadeOut arguments; here each
            // offset direction is fully random and the strength always fades towards zero.
            var rnd = new System.Random();
            Vector3 start = default;
            Vector3[] offsets = null;
            var tween = DOTween.Make(t, () =>
            {
                start = t.localPosition;
                offsets = new Vector3[Math.Max(2, (int)(vibrato * duration)) + 1];
                for (int i = 1; i < offsets.Length - 1; i++)
                {
                    var dir = new Vector3((float)rnd.NextDouble() * 2 - 1, (float)rnd.NextDouble() * 2 - 1, (float)rnd.NextDouble() * 2 - 1);
                    offsets[i] = dir.normalized * strength * (1 - (float)i / (offsets.Length - 1));
                }
            }, e =>
            {
                float p = Math.Clamp(e, 0, 1) * (offsets.Length - 1);
                int i = Math.Min((int)p, offsets.Length - 2);
                t.localPosition = start + Lerp(offsets[i], offsets[i + 1], p - i);
            }, duration);
            tween.easeType = Ease.Linear;
            return tween;
        }

        /// <summary>
        /// These public Lerp helpers are not part of DOTween's ShortcutExtensions; the stub's DO...
        /// methods and DOTweenModuleUI use them to interpolate.
        /// </summary>
        public static float Lerp(float a, float b, float e) => a + (b - a) * e;

        public static Vector2 Lerp(Vector2 a, Vector2 b, float e) => a + (b - a) * e;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float e) => a + (b - a) * e;

        public static Color Lerp(Color a, Color b, float e) => a + (b - a) * e;

        static float Wrap(float a) => ((a + 180) % 360 + 360) % 360 - 180;
    }
}
