/*
 * An editor asset holding a bailed pilot's visuals, aero data and three timings: the delay before
 * leaving the aircraft, the chute countdown that starts after that, and the offset at which the
 * chute animation begins.
 */
using UnityEngine;

namespace CyreNor
{
    [CreateAssetMenu(fileName = "NewBailedPilotSchema", menuName = "Scramble/Bailed Pilot Schema")]
    public class BailedPilotSchema : ScriptableObject, IPoolObjSchemaConstraints
    {
        public GameObject VisualPrefab;
        public GameObject ChuteGraphics;
        public BailedPilotAeroDefinition AeroDefinition;

        public GameObject GetVisualPrefab()
        {
            return VisualPrefab;
        }

        public float BailTime = 2f;
        public float ChuteDeployTime = 2f;

        public float ChuteAnimationStartTime = 2.5f;
    }
}
