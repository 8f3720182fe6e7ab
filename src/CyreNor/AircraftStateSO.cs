using UnityEngine;

namespace CyreNor
{
    //This object is to serve as storage for an aircraft's state. It brings a few benefits:

    //1. A clean vessel for as easy-as possible serialization, diff checking, and comparing
    //2. A point for the damage system to filter down adverse effects with (Inherit and craft an override)
    [System.Serializable]
    [CreateAssetMenu(fileName = "AircraftStateStorage", menuName = "Scramble/AircraftStateSO")]
    public class AircraftStateSO : ScriptableObject
    {
        /// <summary>
        /// Single payload of this storage asset.
        /// </summary>
        public AircraftPhysicsStates PhysicsStates;
    }
}
