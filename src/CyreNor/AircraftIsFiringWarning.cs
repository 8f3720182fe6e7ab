/*
 * Shows the firing icon while the aircraft's gun-fire input command is set; a null aircraft leaves
 * the icon as it was.
 */
using UnityEngine;

namespace CyreNor
{
    public class AircraftIsFiringWarning : MonoBehaviour
    {
        [SerializeField]
        private GameObject _firingIcon;

        public void UpdateWarning(Aircraft aircraft)
        {
            if(aircraft != null)
            {
                _firingIcon.SetActive(aircraft.ControlInputCommands.FireGuns);
            }
        }
    }
}
