/*
 * Shows which pilot traits an aircraft carries and whether each one currently holds. Start builds
 * hidden displays for every trait in the library, keyed by definition. Each frame during a match,
 * and whenever renderers refresh while not hiding, the selected aircraft (or its target, when that
 * option is set) is matched against those displays by trait ID, and each matching display is
 * coloured by its icon type. A list of big images is coloured by the pilot's trait order.
 */
using CyreNor.Events;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
	public class TraitTriggerDisplayManager : UIBaseObject
	{
		[Header("References")]
		[SerializeField] private TraitTriggerDisplay _traitTriggerDisplayPrefab;
		[SerializeField] private Transform _traitTriggerDisplayContainer;
		[SerializeField] private PilotPrompt _pilotPrompt;

		[SerializeField] private Transform _targetAircraftTraitsContainer;

		[SerializeField] private Image _traitImagePrefab;
		[SerializeField] private Transform _traitImageContainer;

		[SerializeField] private List<Image> _ref_bigTraitImagesList = new List<Image>();

		[Header("Parameters")]
		[SerializeField] private Color _param_activePositiveColor = Color.green;
		[SerializeField] private Color _param_activeNegativeColor = Color.red;
		[SerializeField] private Color _param_activeNeutralColor = Color.yellow;
		[SerializeField] private Color _param_disabledColor = Color.white;

		[Header("Options")]
		[SerializeField] private bool _opt_enableCenterScreenTraits = false;
		[SerializeField] private bool _opt_renderTargetAircraft  = false;

		/// <summary>
		/// Keyed by LoadedDefinition; Dictionary.Add throws if two library entries share one
		/// definition.
		/// </summary>
		private Dictionary<PilotTraitDefinition, TraitTriggerDisplay> _selectedAircraftTraitDisplays = new Dictionary<PilotTraitDefinition, TraitTriggerDisplay>();
		private Dictionary<PilotTraitDefinition, Image> _selectedAircraftTraitIcons  = new Dictionary<PilotTraitDefinition, Image>();

		/// <summary>
		/// Filled only when a target container is assigned.
		/// </summary>
		private Dictionary<PilotTraitDefinition, TraitTriggerDisplay> _targettedAircraftTraitDisplays = new Dictionary<PilotTraitDefinition, TraitTriggerDisplay>();
		private Aircraft _targettedAircraft;

		// Start is called before the first frame update
		protected override void Start()
		{
			base.Start();
			foreach(var traitType in PilotTraitLibrary.GetAllPilotTraits())
			{
				var display = Instantiate(_traitTriggerDisplayPrefab, _traitTriggerDisplayContainer);
				_selectedAircraftTraitDisplays.Add(traitType.LoadedDefinition,display);
				display.Initialise(traitType.LoadedDefinition);
				display.gameObject.SetActive(false);

				var iconInstance = Instantiate(_traitImagePrefab, _traitImageContainer);
				_selectedAircraftTraitIcons.Add(traitType.LoadedDefinition, iconInstance);
				iconInstance.gameObject.SetActive(false);
				iconInstance.sprite = traitType.Icon;

				// Without a target container no target displays are made, and
				// UpdateTargettedAircraftDisplays also skips its work.
				if (_targetAircraftTraitsContainer != null)
				{
					var targetDisplay = Instantiate(_traitTriggerDisplayPrefab, _targetAircraftTraitsContainer);
					targetDisplay.Initialise(traitType.LoadedDefinition);
					_targettedAircraftTraitDisplays.Add(traitType.LoadedDefinition, targetDisplay);
					targetDisplay.gameObject.SetActive(false);
				}
			}
		}
		public override void UpdateRenderers()
		{
			if (_state_Hiding)
			{
				// Hides only the two display sets; the centre icon container and the big images
				// keep their state.
				HideMe();
			}
			else
			{
				UpdateAllDisplays();
			}
		}
		protected void HideMe()
		{
			foreach (var kvp in _selectedAircraftTraitDisplays)
			{
				kvp.Value.gameObject.SetActive(false);
			}
			foreach (var kvp in _targettedAircraftTraitDisplays)
			{
				kvp.Value.gameObject.SetActive(false);
			}
		}
		void Update()
		{
			// Outside a match nothing refreshes per frame, though UpdateRenderers can still
			// redraw.
			if(ScrambleEngineManager.ActiveGameplayManager as MatchManager != null)
			{
				if (!_state_Hiding)
				{
					UpdateAllDisplays();
				}
			}
		}




		private void UpdateAllDisplays()
		{
			UpdateSelectedAircraftDisplays();
			UpdateTargettedAircraftDisplays();
		}
		private void UpdateSelectedAircraftDisplays()
		{
			// _selectedAircraft comes from the base class. With the option on and no target,
			// renderedAircraft becomes null and the trait displays keep their last state.
			Aircraft renderedAircraft = _selectedAircraft;
			if (_opt_renderTargetAircraft && _selectedAircraft != null)
			{
				renderedAircraft = _selectedAircraft.MyTarget;
			}

			foreach (var kvp in _selectedAircraftTraitDisplays)
			{
				RenderSingleTraitDisplay(kvp, renderedAircraft);
			}
			if(renderedAircraft != null)
			{
				var renderedPilotTraits = renderedAircraft._pilot.Traits;
				// Big images follow the pilot's trait order: with traits A and B but one big
				// image, only A's result colours image 0. Extra images keep their colour.
				for(int i = 0; i < renderedPilotTraits.Count; i++)
				{
					var trait = renderedPilotTraits[i];
					bool evaluation = trait.EvaluateAgainstAircraft_VisibleStates(renderedAircraft);
					Color desColor = _param_disabledColor;
					if (evaluation)
					{
						// Any icon type outside these three leaves desColor at the disabled
						// colour.
						switch (trait.LoadedDefinition.SimpleIconType)
						{
							case PilotTrait_SimpleIconType.Circle:
								desColor = _param_activePositiveColor;
								break;
							case PilotTrait_SimpleIconType.Diamond:
								desColor = _param_activeNegativeColor;
								break;
							case PilotTrait_SimpleIconType.Triangle:
								desColor = _param_activeNeutralColor;
								break;
						}
					}
					if (_ref_bigTraitImagesList.Count > i)
					{
						_ref_bigTraitImagesList[i].color = desColor;
					}
				}
			}
			// The centre icon container is shown or hidden only by this option, checked on each
			// call and toggled only when its state differs.
			if (_opt_enableCenterScreenTraits)
			{
				if (!_traitImageContainer.gameObject.activeSelf) { _traitImageContainer.gameObject.SetActive(true); }
			}
			else
			{
				if (_traitImageContainer.gameObject.activeSelf) { _traitImageContainer.gameObject.SetActive(false); }
			}
		}
		private void UpdateTargettedAircraftDisplays()
		{
			if (_targetAircraftTraitsContainer != null && _targettedAircraft != null)
			{
				foreach (var kvp in _targettedAircraftTraitDisplays)
				{
					RenderSingleTraitDisplay(kvp, _targettedAircraft);
				}
			}
		}


		private void RenderSingleTraitDisplay(KeyValuePair<PilotTraitDefinition, TraitTriggerDisplay> kvp, Aircraft planeToAssess)
		{
			// A null plane changes nothing, so the display keeps whatever it last showed.
			if(planeToAssess != null)
			{
				PilotTraitDefinition traitDefinition = kvp.Key;
				var traitDisplay = kvp.Value;
				Image iconImage = traitDisplay.MyImage;

				bool evaluation = false;
				bool transmittingTrait = false;

				foreach (var trait in planeToAssess._pilot.Traits)
				{
					// Matched by TraitID, not by reference; if the pilot has the same ID twice,
					// the last match's evaluation wins.
					if (trait.LoadedDefinition.TraitID == traitDefinition.TraitID)
					{
						transmittingTrait = true;
						evaluation = trait.EvaluateAgainstAircraft_VisibleStates(planeToAssess);
					}
				}
				traitDisplay.gameObject.SetActive(transmittingTrait);
				iconImage.gameObject.SetActive(transmittingTrait);
				if (transmittingTrait)
				{
					if (evaluation)
					{
						// No case matches other icon types, so the image keeps its previous
						// colour.
						switch (traitDefinition.SimpleIconType)
						{
							case PilotTrait_SimpleIconType.Circle:
								iconImage.color = _param_activePositiveColor;
								break;
							case PilotTrait_SimpleIconType.Diamond:
								iconImage.color = _param_activeNegativeColor;
								break;
							case PilotTrait_SimpleIconType.Triangle:
								iconImage.color = _param_activeNeutralColor;
								break;
						}
					}
					else
					{
						iconImage.color = _param_disabledColor;
					}
				}
			}
		}

	}
}
