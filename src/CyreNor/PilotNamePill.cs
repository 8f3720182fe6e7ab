/*
 * Shows the short name of an aircraft's pilot; both the aircraft and its pilot must be non-null.
 */
using TMPro;
using UnityEngine;

namespace CyreNor
{
    public class PilotNamePill : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _pilotName;

        public void UpdateNameBadge(Aircraft aircraft)
        {
            _pilotName.text = aircraft._pilot.ShortName;
        }
    }
}
