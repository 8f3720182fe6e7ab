// Stand-in for DOTween's UI module DOTweenModuleUI (Demigiant): tweens of rect transforms, canvas groups
// and graphics (Image, Text, TextMeshPro), with the component as the tween's target.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        /// <summary>
        /// Snapping is ignored in this stub; in DOTween a true value rounds the tweened values to
        /// whole numbers.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.To(t, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration, ShortcutExtensions.Lerp);

        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.To(t, () => t.sizeDelta, v => t.sizeDelta = v, endValue, duration, ShortcutExtensions.Lerp);

        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) =>
            DOTween.To(g, () => g.alpha, v => g.alpha = v, endValue, duration, ShortcutExtensions.Lerp);

        public static Tweener DOColor(this Graphic g, Color endValue, float duration) =>
            DOTween.To(g, () => g.color, v => g.color = v, endValue, duration, ShortcutExtensions.Lerp);

        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            DOTween.To(g, () => g.color.a, a => g.color = new Color(g.color.r, g.color.g, g.color.b, a), endValue, duration, ShortcutExtensions.Lerp);
    }
}
