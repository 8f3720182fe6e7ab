using System.Collections.Generic;
using UnityEngine;

namespace CyreNor.UI
{
    /// <summary>
    /// Holds a collider that forwards mouse enter and exit events to an
    /// OutlineToggler, so the toggler can show its mouse over graphics.
    /// 
    /// Optional sub colliders are only enabled while the game camera is
    /// farther away than a set distance from this object.
    /// </summary>
    public class MouseOverOutlineCollider : MonoBehaviour
    {
        [SerializeField] OutlineToggler _outlineToggler;
        [SerializeField] List<Collider> _subColliders;

        const float DISTANCE_TO_ENABLE_SUB_COLLIDERS = 200f;

        /// <summary>
        /// Without an assigned toggler the mouse events are ignored.
        /// </summary>
        void OnMouseEnter()
        {
            if (_outlineToggler != null)
            {
                _outlineToggler.HandleMouseEnter();
            }
        }

        void OnMouseExit()
        {
            if (_outlineToggler != null)
            {
                _outlineToggler.HandleMouseExit();
            }
        }

        private void Update()
        {
            // Does nothing when no sub colliders are assigned, so objects without them pay no
            // per-frame distance cost.
            if (_subColliders != null && _subColliders.Count > 0)
            {
                var distVec = ScrambleEngineManager.ScrambleCam_Game.transform.position - transform.position;
                // Compares squared lengths so no square root is taken each frame; 200 units
                // squared is 40000.
                var shouldEnableSubColliders = (distVec.sqrMagnitude > (DISTANCE_TO_ENABLE_SUB_COLLIDERS * DISTANCE_TO_ENABLE_SUB_COLLIDERS));

                foreach (var subCollider in _subColliders)
                {
                    subCollider.enabled = shouldEnableSubColliders;
                }
            }
        }

    }
}
