/*
 * Shows the selected aircraft's active buff constraints, read from its visible states, as text
 * refreshed every frame. Selection changes arrive through a static event that is subscribed in
 * Start and removed in OnDestroy.
 */
using UnityEngine;
using TMPro;
using CyreNor;

namespace CyreNor
{
	public class TraitConstraintStateViewer : UIBaseObject
	{
		public TextMeshProUGUI _textBox;


		private Aircraft _selectedAircraft;
		// Start is called before the first frame update
		protected override void Start()
		{
			base.Start();
			SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChange;
		}

		void OnDestroy()
		{
			SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChange;
		}

		// Update is called once per frame
		void Update()
		{
			if (_selectedAircraft != null)
			{
				BuffConstraintsState visibleConstraints = _selectedAircraft._visibleStates.BuffConstraints;

				string activeString = visibleConstraints.StringOfActiveStates();
				string desiredText = "-Active Constraints-\n";
				// When there are no active constraints, the box is emptied instead of showing a
				// bare header.
				if (activeString == "")
				{
					desiredText = "";
				}
				else
				{
					desiredText += activeString;
				}
				_textBox.text = desiredText;
			}
		}
		public override void UpdateRenderers()
		{
			if (_state_Hiding)
			{
				_textBox.gameObject.SetActive(false);
				return;
			}
			_textBox.gameObject.SetActive(true);
		}
		/// <summary>
		/// Anything that is not an Aircraft, null included, clears the selection, and Update then
		/// stops rewriting the text.
		/// </summary>
		public void HandleSelectedObjectChange(MonoBehaviour selectedObject)
		{
			if (selectedObject is Aircraft)
			{
				_selectedAircraft = selectedObject as Aircraft;
			}
			else
			{
				_selectedAircraft = null;
			}
		}
	}
}
