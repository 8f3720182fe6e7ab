/*
 * A Button that forwards each selection state to an optional callback, so owning entries can draw
 * their own look. Like the start button, it plays hover and click sounds and then runs the base
 * transition.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
	public class SinglePlayerScreenListEntry : Button
	{
		/// <summary>
		/// Each callback receives the instant flag; unassigned ones are skipped by the
		/// null-conditional calls below.
		/// </summary>
		public Action<bool> ApplyNormalGraphic;
		public Action<bool> ApplyHighlightedGraphic;
		public Action<bool> ApplyPressedGraphic;
		public Action<bool> ApplySelectedGraphic;
		public Action<bool> ApplyDisabledGraphic;

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			switch (state)
			{
				case SelectionState.Normal:
				{
					ApplyNormalGraphic?.Invoke(instant);
					break;
				}
				case SelectionState.Highlighted:
				{
					ApplyHighlightedGraphic?.Invoke(instant);
					// Hover and focus play the same sound, and a press plays the click.
					FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.MouseOver);
					break;
				}
				case SelectionState.Pressed:
				{
					ApplyPressedGraphic?.Invoke(instant);
					FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.ButtonClick);
					break;
				}
				case SelectionState.Selected:
				{
					ApplySelectedGraphic?.Invoke(instant);
					FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.MouseOver);
					break;
				}
				case SelectionState.Disabled:
				{
					ApplyDisabledGraphic?.Invoke(instant);
					break;
				}
			}
						
			base.DoStateTransition(state, instant);
		}
	}
}
