/*
 * Each frame, picks a short pilot remark for the selected aircraft during a match and shows it, or
 * hides the text box. In planning outside review, an out-of-bounds warning takes priority over a
 * lined-up enemy. In review, a hit dealt last turn takes priority over a hit taken. Text set
 * through ShowTraitText holds in review until HideTraitText clears it or planning resumes.
 */
using TMPro;
using UnityEngine;

namespace CyreNor
{
    public class PilotPrompt : MonoBehaviour
    {
        [SerializeField] private GameObject _textContainer;
        [SerializeField] private TextMeshProUGUI _tmpText;

        /// <summary>
        /// These are serialized, so values set on the component override the defaults.
        /// </summary>
        [SerializeField] private string _willBeOutOfBoundsText = "Escaping the airspace will save me and my plane!";
        [SerializeField] private string _enemyLinedUpText = "I have him lined up!";
        [SerializeField] private string _hasBeenHitText = "I have been hit!";
        [SerializeField] private string _hasScoredAHitText = "I hit the enemy!";

        private bool _canShowText = false;
        private bool _isShowingTraitText = false;

        private void Start()
        {
            _textContainer.SetActive(false);
        }

        private void Update()
        {
            MatchManager match = ScrambleEngineManager.ActiveGameplayManager as MatchManager;
            if (match == null)
            {
                _textContainer.SetActive(false);
                return;
            }

            Aircraft selectedPlane = SelectionTargettingController.Instance.SelectedObject as Aircraft;
            if(selectedPlane == null)
            {
                _textContainer.SetActive(false);
                return;
            }

            // Text can only show during Planning or while the airspace is in review.
            _canShowText = (match.MatchState == MatchState.Planning || Airspace.GetMode() == AirspaceMode.Review);
            if(!_canShowText)
            {
                _textContainer.SetActive(false);
                return;
            }

            // During planning
            if (match.MatchState == MatchState.Planning && Airspace.GetMode() != AirspaceMode.Review)
            {
                _isShowingTraitText = false;

                // If the airplane would go out of bounds 
                if (selectedPlane.GhostObject.willBeOutOfBounds)
                {
                    ShowText(_willBeOutOfBoundsText);
                    return;
                }

                // If the airplane is targetting an enemy
                if (selectedPlane.OnTargetTail)
                {
                    ShowText(_enemyLinedUpText);
                    return;
                }

                _textContainer.SetActive(false);
            }
            // If not in planning
            else
            {
                // A showing trait message blocks the damage remarks. With no damage either way,
                // the box keeps whatever it last showed.
                if (Airspace.GetMode() == AirspaceMode.Review && !_isShowingTraitText)
                {
                    bool hasDealtDamage = ScrambleEngineManager.StatTracker.HasDealtDamageLastTurn(selectedPlane.info.AirspaceID);
                    bool hasReceivedDamage = ScrambleEngineManager.StatTracker.HasReceivedDamageLastTurn(selectedPlane.info.AirspaceID);

                    if(hasDealtDamage)
                    {
                        ShowText(_hasScoredAHitText);
                    }
                    else if(hasReceivedDamage)
                    {
                        ShowText(_hasBeenHitText);
                    }
                }
                else if(!_isShowingTraitText)
                {
                    HideText();
                }
            }
        }

        public void HideText()
        {
            _textContainer.SetActive(false);
        }

        public void HideTraitText()
        {
            _isShowingTraitText = false;
            _textContainer.SetActive(false);
        }

        public void ShowText(string text)
        {
            _textContainer.SetActive(true);
            _tmpText.text = text;
        }

        /// <summary>
        /// Null or empty text is ignored and leaves the state unchanged. Otherwise the flag stops
        /// Update's review remarks from replacing the text.
        /// </summary>
        public void ShowTraitText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            _isShowingTraitText = true;
            _textContainer.SetActive(true);
            _tmpText.text = text;
        }
    }
}
