/*
 * Shows AI status from ScrambleEngineManager.AIManager every frame, reading "Processing" or
 * "Complete". A "blocked" notice appears only while the AI is calculating, not yet ready for
 * planning, and not in review mode, and it is hidden as soon as planning is ready.
 */
using TMPro;
using UnityEngine;

namespace CyreNor.AISystem
{
    public class AIWidget : MonoBehaviour
    {
       #region Private Fields

            [SerializeField]
            private TextMeshProUGUI _statusText = null, _blockedText = null;

        
       #endregion // private fields
       #region Private Methods
       void Update()
            {

                if (ScrambleEngineManager.AIManager.IsCalculating == true)
                {
                    _statusText.text = "AI: Processing";
                    // In any other case the notice keeps whatever state it had on the previous
                    // frame.
                    if (ScrambleEngineManager.AIManager.ReadyToEnterPlanning == false && Airspace.GetMode() != AirspaceMode.Review)
                    {
                        _blockedText.gameObject.SetActive(true);
                    }
                }
                else
                {
                    _statusText.text = "AI: Complete";
                }

                if (ScrambleEngineManager.AIManager.ReadyToEnterPlanning == true)
                {
                    _blockedText.gameObject.SetActive(false);
                }
            }
        #endregion
    }
}
