/*
 * Turns the warning icon on only while the aircraft is alive in its sim states, its roll, yaw and
 * pitch commands match the previous inputs, and guns are not firing.
 */
using CyreNor;
using UnityEngine;

namespace CyreNor
{
	public class AircraftHasInteractedWarning : MonoBehaviour
	{
		[SerializeField] private GameObject _warningIcon;


		public void UpdateWarning(Aircraft aircraft)
		{
			if (aircraft != null)
			{
				_warningIcon.SetActive((aircraft.IsAlive_SimStates &&
					aircraft.PrevControlInputs.Roll == aircraft.ControlInputCommands.Roll &&
					aircraft.PrevControlInputs.Yaw == aircraft.ControlInputCommands.Yaw &&
					aircraft.PrevControlInputs.Pitch == aircraft.ControlInputCommands.Pitch &&
					!aircraft.ControlInputCommands.FireGuns));
			}
		}
	}
}
