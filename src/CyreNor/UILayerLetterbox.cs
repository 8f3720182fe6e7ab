/*
 * Fades the letterbox canvas group to fully opaque when shown and fully transparent when hidden,
 * tweening its alpha over 0.17 seconds on each redraw.
 */
using DG.Tweening;
using UnityEngine;

namespace CyreNor
{
    public class UILayerLetterbox : UIBaseObject
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;

        public override void UpdateRenderers()
        {
            bool shouldBeVisible = (!_state_Hiding);
            _canvasGroup.DOFade(shouldBeVisible ? 1 : 0, 0.17f);
        }
    }
}
