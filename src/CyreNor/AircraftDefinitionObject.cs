/*
 * Wraps an AircraftDefinition value in an asset created from the editor menu.
 */
using UnityEngine;

namespace CyreNor
{
    [CreateAssetMenu(fileName = "NewAircraftDefinition", menuName = "Scramble/Aircraft Definition")]
    public class AircraftDefinitionObject : ScriptableObject
    {
        public AircraftDefinition data;
    }
}
