using CyreNor;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
	/// <summary>
	/// Colours a fill bar by health fraction: at or below the death threshold uses the death
	/// colour, at or below the damage threshold uses the damage colour, and anything higher uses
	/// the healthy colour.
	/// </summary>
	public class AircraftHealthBar : MonoBehaviour
	{
		[Header("Reference")]
		[SerializeField] private Image _healthFill;
		[SerializeField] private Image _healthBarBG;
		/// <summary>
		/// Set this to read sim states instead of visible states.
		/// </summary>
		[SerializeField] private bool _displaySimStates_Override;


		[Header("Parameters")]
		[SerializeField] private Color _param_healthyColor = new Color(0f, 0.8f, (31f / 255f));
		[SerializeField] private Color _param_deathColor = new Color((188.0f / 255.0f), (4.0f / 255.0f), (4.0f / 255.0f));
		[SerializeField] private Color _param_damageColor = new Color(1.0f, (190f / 255f), (0.0f / 255.0f));
		[SerializeField] private float _param_damageThreshold = 0.66f;
		[SerializeField] private float _param_deathThreshold = 0.33f;
		[SerializeField] private Color _param_aliveBGColor = new Color(0.4f, 0.4f, 0.4f);
		[SerializeField] private Color _param_deadBGColor = new Color(1f, 2.4285715f, 0.4f);


		public void UpdateHealthFill(Aircraft aircraft)
		{
			if (aircraft != null)
			{
				var relevantStateSet = aircraft._visibleStates; // It is usually the case that visible states should be assumed for the health of an aircraft
																// Problem arises when a human player has ordered damage on the controls of an aircraft, and then changes their mind. Seamless switching to simStates will be damaging 
				if (_displaySimStates_Override)
				{
					relevantStateSet = aircraft._simStates;
				}
				// The fill is the HP left over all components, and zero once the aircraft is
				// destroyed.
				float totalHPMax = 0f;
				float totalHPRemaining = 0f;
				for (int i = 0; i < aircraft._damageableComponents.Count; i++)
				{
					totalHPRemaining += Mathf.Max(0f, relevantStateSet.DamageStates.ComponentStates[i].HPRemaining);
					totalHPMax += aircraft._damageableComponents[i]._definition.TotalHP;
				}
				float fillAmt = (relevantStateSet.DamageStates.FullyDestroyed || totalHPMax <= 0f) ? 0f : totalHPRemaining / totalHPMax;


				Color col = _param_healthyColor;
				// For example, with the defaults 0.33 and 0.66, a fill of 0.5 gets the damage
				// colour and a fill of 0.2 gets the death colour.
				if(fillAmt <= _param_deathThreshold)
				{
					col = _param_deathColor;
				}
				else if(fillAmt <= _param_damageThreshold)
				{
					col = _param_damageColor;
				}
				_healthFill.fillAmount = fillAmt;
				_healthFill.color = col;
				if (_healthBarBG != null)
				{
					
					// The background switches to the dead colour only when the fill is zero or
					// less.
					if(fillAmt <= 0f)
					{
						_healthBarBG.color = _param_deadBGColor;
					}
					else
					{
						_healthBarBG.color = _param_aliveBGColor;
					}
				}
			}
		}
	}
}
