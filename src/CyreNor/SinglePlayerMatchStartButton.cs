/*
 * A Button that sets its own scale and decoration visibility for each selection state and plays UI
 * sounds, then runs Unity's normal transition.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
	/// <summary>
	/// Adds decorations and scales depending on state
	/// </summary>
	public class SinglePlayerMatchStartButton : Button
	{
		[SerializeField] private GameObject _decoration;

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			switch (state)
			{
				case SelectionState.Normal:
				{
					// Normal and Disabled hide the decoration; the other three states show it.
					transform.localScale = 1 * Vector3.one;
					_decoration.SetActive(false);
					break;
				}
				case SelectionState.Highlighted:
				{
					transform.localScale = 1 * Vector3.one;
					_decoration.SetActive(true);
						
					// Plays on every entry into Highlighted or Selected, so mouse hover and
					// controller focus both make a sound.
					FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.MouseOver);

					break;
				}
				case SelectionState.Pressed:
				{
					// Shrinks to 90% while pressed; the other states restore full scale.
					transform.localScale = 0.9f * Vector3.one;
					_decoration.SetActive(true);
					FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.ButtonClick);

					break;
				}
				case SelectionState.Selected:
				{
					transform.localScale = 1 * Vector3.one;
					_decoration.SetActive(true);
						
					FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.MouseOver);

					break;
				}
				case SelectionState.Disabled:
				{
					transform.localScale = 1 * Vector3.one;
					_decoration.SetActive(false);
					break;
				}
			}

			// Still runs, so any color or sprite transition set on the button also applies.
			base.DoStateTransition(state, instant);
		}
	}
}
