/*
 * Shows a button only while a replay is running; clicking it stops loading the replay from file
 * and hides the button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class ReplayContinuePlayingButton : MonoBehaviour 
    {
        [SerializeField]
        private Button buttonComponent;

        private void Awake()
        {
            // Awake runs before OnEnable, so the button starts hidden, and OnEnable then shows it
            // only when ScrambleEngineManager.IsInReplay is true.
            buttonComponent.onClick.AddListener(OnButtonClicked);
            buttonComponent.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            if(ScrambleEngineManager.IsInReplay)
            {
                buttonComponent.gameObject.SetActive(true);
            }
            else
            {
                buttonComponent.gameObject.SetActive(false);
            }
        }

        private void OnButtonClicked()
        {
            StopLoadingReplay();
            buttonComponent.gameObject.SetActive(false);
        }

        public void StopLoadingReplay()
        {
            ReplayManager.StopLoadingReplayFromFile();
        }
    }
}
