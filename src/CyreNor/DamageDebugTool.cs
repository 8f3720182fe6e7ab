using UnityEngine;

namespace CyreNor
{
	/// <summary>
	/// While MasterKey is held, letter keys cycle the health of one part on the selected aircraft.
	/// </summary>
	public class DamageDebugTool : MonoBehaviour
	{
		protected Aircraft _selectedAircraft;

		public KeyCode MasterKey;

		// Start is called before the first frame update
		void Start()
		{
			SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;
		}

		void OnDestroy()
		{
			SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
		}

		// Update is called once per frame
		void Update()
		{
			if (Input.GetKey(MasterKey) && _selectedAircraft != null)
			{
				//debug the commands every time the button is pressed
				string rtf_prefix = "-Damage Hot Keys-\n";
				string rtf_aileronLeft = "Y: Left Aileron\n";
				string rtf_aileronRight = "U: Right Aileron\n";
				string rtf_elevator = "I: Elevator\n";
				string rtf_rudder = "O: Rudder\n";
				string rtf_engine = "E: Engine";

				string debugText = rtf_prefix + rtf_aileronLeft + rtf_aileronRight + rtf_elevator + rtf_rudder + rtf_engine;

				// Calculate target position for the help text (10m above plane you're in possession of)
				Vector3 targetPosition = _selectedAircraft._visibleStates.PhysicsStates.Position + Vector3.up * 10f;

				if (Input.GetKeyDown(MasterKey))
				{
					Debug.Log(debugText);
				}

				// Detect which component to eject
				bool buttonPressed = false;
				DamagePartType damageToCycle = DamagePartType.Engine_Center;

				if (Input.GetKeyDown(KeyCode.Y))
				{
					buttonPressed = true;
					damageToCycle = DamagePartType.Aileron_Left;
				}
				else if (Input.GetKeyDown(KeyCode.U))
				{
					buttonPressed = true;
					damageToCycle = DamagePartType.Aileron_Right;
				}
				else if (Input.GetKeyDown(KeyCode.I))
				{
					buttonPressed = true;
					damageToCycle = DamagePartType.Elevator_Left;
				}
				else if (Input.GetKeyDown(KeyCode.O))
				{
					buttonPressed = true;
					damageToCycle = DamagePartType.Rudder_Left;
				}
				else if (Input.GetKeyDown(KeyCode.E))
				{
					buttonPressed = true;
					damageToCycle = DamagePartType.Engine_Center;
				}

				if (buttonPressed)
				{
					// Find the associated component and eject it
					foreach (DamageComponent component in _selectedAircraft._damageableComponents)
					{
						if (component._definition.PartType == damageToCycle)
						{
							component.OverrideHealth_Cycle();
							// Only the first matching part cycles; later parts of the same type
							// are left.
							break;
						}
					}
				}
			}
		}

		private void HandleSelectedObjectChanged(MonoBehaviour newlySelectedObject)
		{
			// Any non-aircraft selection clears the target, disabling the hot keys.
			_selectedAircraft = newlySelectedObject is Aircraft ? newlySelectedObject as Aircraft : null;
		}
	}
}
