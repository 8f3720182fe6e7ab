/*
 * Each frame, hands the simulation's visible time to Enviro as its cloud time.
 */
using UnityEngine;

namespace CyreNor
{
    public class EnviroTimeProvider : MonoBehaviour
    {
        void Update()
        {
            Enviro.EnviroManager.instance.SetCloudTime(SimulationMaster.VisibleSimTime);
        }
    }
}
