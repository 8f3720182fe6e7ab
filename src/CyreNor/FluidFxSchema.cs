/*
 * An editor-creatable asset for one fluid effect type, holding the prefab the pool instantiates
 * and a frame length value.
 */
using UnityEngine;

namespace CyreNor
{
    [CreateAssetMenu(fileName = "NewFluidFxSchema", menuName = "Scramble/Fluid Fx Schema")]
    public class FluidFxSchema : ScriptableObject, IPoolObjSchemaConstraints
    {
        public GameObject VisualPrefab;

        public GameObject GetVisualPrefab()
        {
            return VisualPrefab;
        }

        public int FrameLength = 150;
    }
}
