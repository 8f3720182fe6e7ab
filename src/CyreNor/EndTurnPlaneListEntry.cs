/*
 * Slides a health-bar RectTransform in from, and back out to, a fixed horizontal offset, and
 * widens it to show selection. Its rest size and position are recorded once in Awake, and every
 * tween either returns to them or offsets from them. Each animating method first kills the running
 * tweens on the bar, so a new animation never competes with an older one.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace CyreNor
{
    public class EndTurnPlaneListEntry : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _healthBarRectTransform;

        [SerializeField]
        private float _animationOffset = -200.0f;

        /// <summary>
        /// Captured in Awake; if a tween is already moving the bar then, the mid-tween values would
        /// become the rest pose.
        /// </summary>
        private Vector2 _originalDelta;
        private Vector2 _originalAnchoredPos;

        public void Awake()
        {
            _originalDelta = _healthBarRectTransform.sizeDelta;
            _originalAnchoredPos = _healthBarRectTransform.anchoredPosition;
        }

        public void AnimateIn(float time, float delay)
        {
            // DOKill removes every tween on this target, including a pending size tween from
            // Select or Deselect.
            _healthBarRectTransform.DOKill();
            // Snaps to the start point before tweening; with the default offset of -200 the bar
            // starts 200 units left of rest.
            _healthBarRectTransform.anchoredPosition = _originalAnchoredPos + new Vector2(_animationOffset, 0);
            _healthBarRectTransform.DOAnchorPos(_originalAnchoredPos, time).SetDelay(delay);
        }

        public void AnimateOut(float time, float delay)
        {
            _healthBarRectTransform.DOKill();
            _healthBarRectTransform.DOAnchorPos(_originalAnchoredPos + new Vector2(_animationOffset, 0), time).SetDelay(delay);
        }

        public void SetSelected()
        {
            // Instant form of Select: a rest width of 100 becomes 150 at once, and the height is
            // unchanged.
            _healthBarRectTransform.sizeDelta = new Vector2(1.5f * _originalDelta.x, _originalDelta.y);
        }

        public void Select()
        {
            _healthBarRectTransform.DOKill();
            _healthBarRectTransform.DOSizeDelta(new Vector2(1.5f * _originalDelta.x, _originalDelta.y), 0.166f);
        }

        public void Deselect()
        {
            _healthBarRectTransform.DOKill();
            _healthBarRectTransform.DOSizeDelta(_originalDelta, 0.166f);
        }
    }
}
