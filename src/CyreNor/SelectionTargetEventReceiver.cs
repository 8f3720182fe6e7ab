/*
 * Relays the selection controller's static selection and target change events to UnityEvents
 * configured in the inspector, so scene objects can react without code. Subscriptions are made in
 * Awake and removed in OnDestroy, so the static events do not keep calling destroyed receivers.
 */
using System;
using UnityEngine;

namespace CyreNor
{
    public class SelectionTargetEventReceiver : MonoBehaviour
    {
        /// <summary>
        /// Concrete serializable subclasses let Unity show and save these generic UnityEvents in
        /// the inspector.
        /// </summary>
        [Serializable]
        private class SelectionChangedEvent : UnityEngine.Events.UnityEvent<MonoBehaviour> { }

        [Serializable]
        private class TargetChangedEvent : UnityEngine.Events.UnityEvent<MonoBehaviour, MonoBehaviour> { }

        [SerializeField] private SelectionChangedEvent OnSelectionChanged;

        [SerializeField] private TargetChangedEvent OnTargetChanged;

        private void Awake()
        {
            SelectionTargettingController.OnSelectedObjectChanged += HandleSelectionChanged;
            SelectionTargettingController.OnTargettedObjectChanged += HandleTargetChanged;
        }

        private void OnDestroy()
        {
            SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectionChanged;
            SelectionTargettingController.OnTargettedObjectChanged -= HandleTargetChanged;
        }

        private void HandleSelectionChanged(MonoBehaviour newlySelectedObject)
        {
            if (OnSelectionChanged != null)
            {
                OnSelectionChanged.Invoke(newlySelectedObject);
            }
        }

        /// <summary>
        /// Forwards the new target first and the current selection second, matching the
        /// two-argument event order.
        /// </summary>
        private void HandleTargetChanged(MonoBehaviour newlyTargetedObject, MonoBehaviour currentlySelectedObject)
        {
            if (OnTargetChanged != null)
            {
				OnTargetChanged.Invoke(newlyTargetedObject, currentlySelectedObject);
            }
        }
    }
}
