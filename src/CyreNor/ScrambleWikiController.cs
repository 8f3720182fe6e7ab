/*
 * Fills the wiki's objective list from the current scenario. Objectives of all factions are
 * pooled, and one card is made for each distinct objective type, titled with the enum name and
 * given a fixed explanation. Each card reports back to this controller, and hovering a card copies
 * its explanation into the shared explanation text.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CyreNor;
using TMPro;

namespace CyreNor
{
	public class ScrambleWikiController : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _generalInfoText;
		[SerializeField] private Transform _statsAndTraitsContainer;
		[SerializeField] private Transform _objectiveEntriesContainer;
		[SerializeField] private ScrambleWikiEntry _cardEntryPrefab;
		[SerializeField] private TextMeshProUGUI _explanationText;
		private void Start()
		{
			InitialiseObjectiveDefinitions();
		}
		private void InitialiseObjectiveDefinitions()
		{
			List<Objective> objectives = new List<Objective>();
			foreach (var objectiveSet in ScrambleEngineManager.CurrentScenario.FactionsObjectives)
			{
				objectives.AddRange(objectiveSet.Objectives);
			}
			// Holds the types that already have a card, compared as ints, so a type shared by
			// several factions or repeated in one set yields a single card taken from its first
			// occurrence.
			List<int> objectivesFound = new List<int>();
			foreach (var objective in objectives)
			{
				if (!objectivesFound.Contains((int)objective.Type))
				{
					objectivesFound.Add((int)objective.Type);
					ScrambleWikiEntry wikiCard = Instantiate(_cardEntryPrefab, _objectiveEntriesContainer);
					wikiCard.SetController(this);
					wikiCard.OverviewText = objective.Type.ToString();
					string desc = GetTextFromObjective(objective);
					wikiCard.ExplanationText = desc;
				}
			}
		}
		/// <summary>
		/// A type with no case below returns an empty string, so its card shows no explanation.
		/// </summary>
		private string GetTextFromObjective(Objective objective)
		{
			string desc = string.Empty;
			switch (objective.Type)
			{
				case Objective.ObjectiveType.KillBombers:
					desc = "You must kill as many enemy bombers as you can";
					break;
				case Objective.ObjectiveType.DefendBombers:
					desc = "You must defend as many allied bombers as you can";
					break;
				case Objective.ObjectiveType.InterceptBombers:
					desc = "You must prevent enemy bombers from reaching their destination. Bombers will change direction when fired at.";
					break;
				case Objective.ObjectiveType.EscortBombers:
					desc = "You must ensure allied bombers reach their destination. Bombers will change direction when fired at.";
					break;
				case Objective.ObjectiveType.Survive:
					desc = "You must lose as few aircraft as possible.";
					break;
				case Objective.ObjectiveType.Attrition:
					desc = "Your enemy must lose more aircraft than you do.";
					break;
			}
			return desc;
		}
		private void InitialiseStatsAndTraits()
		{
			var pilots = Airspace.AllPlanes().Cast<Aircraft>().Select(aircraft => aircraft._pilot).ToList();
		}

		/// <summary>
		/// Called from an entry's pointer-enter handler; the last hovered card's text stays until
		/// another card is hovered.
		/// </summary>
		internal void HandleEntrySelected(ScrambleWikiEntry matchCardEntry)
		{
			_explanationText.text = matchCardEntry.ExplanationText;
		}
	}
}
