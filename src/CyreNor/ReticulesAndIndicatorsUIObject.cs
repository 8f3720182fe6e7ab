/*
 * Enables the reticle drawer whenever this UI object isn't hiding, then re-sends the current
 * selection so the drawer's selected aircraft is current.
 */
using UnityEngine;

namespace CyreNor
{
	public class ReticulesAndIndicatorsUIObject : UIBaseObject
	{
		[SerializeField]
		ReticlesAndIndicators _reticulesAndIndicators;

		public override void UpdateRenderers()
		{
			bool _enabled = !_state_Hiding;
			_reticulesAndIndicators.enabled = _enabled;
			
			if (_enabled)
			{
				_reticulesAndIndicators.HandleSelectedObjectChanged(SelectionTargettingController.Instance.SelectedObject);
            }
        }
	}
}
