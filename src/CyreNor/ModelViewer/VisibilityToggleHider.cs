/*
 * Fades a canvas group in and out as the pointer enters and leaves a parent event trigger.
 * HidingEnabled decides whether leaving fades it out: setting it true fades out at once, and
 * setting it false snaps the group fully visible. Pointer enter always fades it back in.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace CyreNor.ModelViewer
{
    public class VisibilityToggleHider : MonoBehaviour
    {
        [SerializeField]
        EventTrigger _graphicsParentEventTrigger;

        [SerializeField]
        CanvasGroup _canvasGroup;

        bool _hidingEnabled;
        public bool HidingEnabled
        {
            set
            {
                _hidingEnabled = value;
                if (value)
                {
                    // Each fade first kills any running fade on the group, so rapid toggling never
                    // leaves two tweens fighting over alpha.
                    DOTween.Kill(_canvasGroup, false);
                    _canvasGroup.DOFade(0, ANIM_TIME);
                }
                else
                {
                    DOTween.Kill(_canvasGroup, false);
                    // Set directly rather than tweened, so the graphics are fully visible the
                    // moment hiding is switched off.
                    _canvasGroup.alpha = 1;
                }

            }
        }

        const float ANIM_TIME = .15f;

        void Awake()
        {
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerEnter;
            entry.callback.AddListener((eventData) =>
                 {
                     HandlePointerEnter();
                 });
            // The entries are appended to the trigger's existing list, so any triggers set up in
            // the inspector keep working.
            _graphicsParentEventTrigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerExit;
            entry.callback.AddListener((eventData) =>
                {
                    HandlePointerExit();
                });
            _graphicsParentEventTrigger.triggers.Add(entry);
        }

        void HandlePointerEnter()
        {
            DOTween.Kill(_canvasGroup, false);
            _canvasGroup.DOFade(1, ANIM_TIME);
        }

        void HandlePointerExit()
        {
            // With hiding disabled the group stays visible after the pointer leaves.
            if (_hidingEnabled)
            {
                DOTween.Kill(_canvasGroup, false);
                _canvasGroup.DOFade(0, ANIM_TIME);
            }
        }
    }
}
