/*
 * Base for scenario editor widgets: GrantControl activates the listed GameObjects and, if the flag
 * is set, locks selection; RevokeControl deactivates them and releases the lock. The subclasses
 * here call the base first, and a null list is skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    //
    // Extend this class to make a complex editing UI detail.
    //
    public abstract class ScenarioEditorWidget : MonoBehaviour
    {
        [SerializeField]
        private bool _lockSelectionOnControlGranted = false;

        [SerializeField]
        private List<GameObject> _enableOnControlGranted;

        public virtual void GrantControl(MonoBehaviour selectedObject)
        {
            if (_enableOnControlGranted != null)
            {
                foreach (GameObject gO in _enableOnControlGranted)
                {
                    gO.SetActive(true);
                }
            }

            if (_lockSelectionOnControlGranted)
            {
                SelectionTargettingController.SetSelectionLock(true);
            }
        }

        public virtual void RevokeControl()
        {
            if (_enableOnControlGranted != null)
            {
                foreach (GameObject gO in _enableOnControlGranted)
                {
                    gO.SetActive(false);
                }
            }

            if (_lockSelectionOnControlGranted)
            {
                SelectionTargettingController.SetSelectionLock(false);
            }
        }
    }
}
