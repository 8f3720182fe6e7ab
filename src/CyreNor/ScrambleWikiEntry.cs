/*
 * A wiki card that forwards pointer-enter to its controller, which then shows the card's
 * explanation.
 */
using UnityEngine;
using CyreNor;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace CyreNor
{
	public class ScrambleWikiEntry : MonoBehaviour, IPointerEnterHandler
	{
		[SerializeField] private Image _entryIcon;
		[SerializeField] private ScrambleWikiController _matchCardController;
		[SerializeField] private TextMeshProUGUI _overviewText;
		public string ExplanationText;
		/// <summary>
		/// Write-only: the value goes straight into the text component and is not kept.
		/// </summary>
		public string OverviewText { set { _overviewText.text = value; }}
		public void OnPointerEnter(PointerEventData eventData)
		{
			_matchCardController.HandleEntrySelected(this);
		}
		public void SetController(ScrambleWikiController controller)
		{
			_matchCardController = controller;
		}
	}
}
