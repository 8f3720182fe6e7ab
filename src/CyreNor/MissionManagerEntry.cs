/*
 * Holds the button, completion toggle and two text labels that MissionManager fills in for one
 * entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class MissionManagerEntry : MonoBehaviour
    {
        public Button _missionButton;
        public Toggle _hasBeenCompletedToggle;
        public TextMeshProUGUI _missionNameText;
        public TextMeshProUGUI _isAvailableText;
    }
}
