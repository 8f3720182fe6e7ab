/*
 * Drives the in-match replay overlay: the turn number, either the turn-by-turn or the continuous
 * controls depending on ReplayManager.ReplayMode, and buttons to advance a turn or take over play.
 * UpdateRenderers shows or hides the whole container from the base class's hiding state.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
	public class ReplayUIController : UIBaseObject
	{
		[SerializeField] private GameObject _masterContainer;
		[SerializeField] private Button _advanceTurnButton;
		[SerializeField] private Button _assumeControlButton;
		[SerializeField] private Image _turnScrollImage;
		[SerializeField] private TextMeshProUGUI _turnIndexText;

		[SerializeField] private GameObject _turnByTurnContainer;
		[SerializeField] private GameObject _unbrokenContainer;

		[SerializeField] private GameObject _settingControlsText;

		private void Awake()
		{
			_advanceTurnButton.onClick.AddListener(OnAdvanceTurnButtonClicked);
			_assumeControlButton.onClick.AddListener(OnAssumeControlButtonClicked);
		}

		/// <summary>
		/// Taking control stops reading the replay file, hides the overlay and switches the
		/// airspace to Preview mode.
		/// </summary>
		private void OnAssumeControlButtonClicked()
		{
			ReplayManager.StopLoadingReplayFromFile();
			HideUI();
			UIMaster.SetAirspaceMode(AirspaceMode.Preview);
		}

		private void OnAdvanceTurnButtonClicked()
		{
			// Requires the active gameplay manager to be a MatchManager. Otherwise the as-cast
			// yields null and the call fails.
			MatchManager matchManager = ScrambleEngineManager.ActiveGameplayManager as MatchManager;
			matchManager.EndLocalPlayerPhase();
		}

		public override void UpdateRenderers()
		{
			if (_state_Hiding)
			{
				HideUI();

				return;
			}

			ShowUI();
		}

		private void HideUI()
		{
			_masterContainer.SetActive(false);
		}

		private void ShowUI()
		{
			_masterContainer.SetActive(true);

			if (ReplayManager.ReplayMode == ReplayMode.TurnByTurn)
			{
				_turnByTurnContainer.SetActive(true);
				_unbrokenContainer.SetActive(false);
			}
			else
			{
				_turnByTurnContainer.SetActive(false);
				_unbrokenContainer.SetActive(true);
			}

			// CurrentTurnIndex counts from zero, so index 0 shows "Turn 1".
			_turnIndexText.text = "Turn " + (SimulationMaster.CurrentTurnIndex + 1);
		}

		void AnimateText()
		{
			StartCoroutine(TextAnimation());
		}

		/// <summary>
		/// Resets the scale to 1 and waits 1.5 s, then shrinks toward 0.4 over the rest of the
		/// submission delay. Each frame it lerps from the current scale with a growing t, reaching
		/// 0.4 when t hits 1. For example, a 3 s delay gives a 1.5 s shrink. A delay of 1.5 s or
		/// less skips the shrink.
		/// </summary>
		System.Collections.IEnumerator TextAnimation()
		{
			_settingControlsText.transform.localScale = Vector3.one;
			float finalScale = 0.4f;
			float timer = 0;
			float animationStartTime = 1.5f;

			yield return new WaitForSeconds(animationStartTime);

			float animationDuration = ReplayManager.WaitUntilTurnSubmissionOnUnbrokenReplay - animationStartTime;

			while (timer < animationDuration)
			{
				timer += Time.deltaTime;
				_settingControlsText.transform.localScale = Vector3.one * Mathf.Lerp(_settingControlsText.transform.localScale.x, finalScale, timer / animationDuration);
				yield return null;
			}

			yield return new WaitForSeconds(ReplayManager.WaitUntilTurnSubmissionOnUnbrokenReplay);
		}
	}
}
