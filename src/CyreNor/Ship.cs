/*
 * Moves a ship in a straight line along its forward axis by speed times the shared visible
 * simulation time, measured from its Start position, and passes that time to its child smoke
 * effects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public class Ship : MonoBehaviour
    {
        private float _speed = 8.3f;
        private float _lastUpdatedTime = float.NegativeInfinity;
        
        private Vector3 _startPosition;
        private List<ShipSmokeEffect> _shipSmokeEffects = new List<ShipSmokeEffect>();
        
        private void Start()
        {
            _startPosition = transform.position;
            _shipSmokeEffects = new List<ShipSmokeEffect>(GetComponentsInChildren<ShipSmokeEffect>());
        }
        
        private void Update()
        {
            var visibleTime = SimulationMaster.VisibleSimTime;
            
            // Skipped when the time is unchanged; negative infinity makes the first frame apply.
            // Time 10 places it 83 units out.
            if (_lastUpdatedTime != visibleTime)
            {
                transform.position = _startPosition + visibleTime * _speed * transform.forward;

                foreach (var effect in _shipSmokeEffects)
                {
                    effect.SetState(visibleTime);
                }

                _lastUpdatedTime = visibleTime;
            }
        }
    }
}
