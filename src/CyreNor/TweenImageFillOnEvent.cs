/*
 * Animates an Image's fillAmount from its current value to a set target over a set duration
 * whenever the configured event fires. The listener is registered in Awake, and each firing starts
 * a fresh DOTween tween using getter and setter lambdas.
 */
using DG.Tweening;
using CyreNor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class TweenImageFillOnEvent : MonoBehaviour
    {
        public EventDef Event;
        public float fillTo;
        public Image image;
        public float duration = .3f;
        private void Awake()
        {
            // Event is read in Awake, so changing it later does not move the subscription.
            EventAggregator.Listen(this, Event, () => { Tween(); });
        }

        void Tween()
        {
            DG.Tweening.DOTween.To(() => 
                image.fillAmount, 
            x => 
                image.fillAmount = x,
                fillTo, 
                duration);
        }
    }
}
