/*
 * On start, gives UI focus to the OK button. Its public handlers, meant to be wired to buttons,
 * pass the player's choice to AnalyticsManager.HandleConsentScreen (true to accept, false to opt
 * out) or open the privacy policy page in the system browser.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class AnalyticsConsentScreen : MonoBehaviour
    {
        [SerializeField] private Button _okButton;

        // MonoBehaviours: /////////////////////////////////////////////////////

        private void Start()
        {
            UIFocusManager.SetSelectedUIObject(_okButton.gameObject);
        }

        //#####################################################################

        public void HandleOkayButton()
        {
            AnalyticsManager.HandleConsentScreen(true);
        }

        //---------------------------------------------------------------------

        public void HandleOptOutButton()
        {
            AnalyticsManager.HandleConsentScreen(false);
        }

        //---------------------------------------------------------------------

        public void HandlePrivacyPolicyButton()
        {
            Application.OpenURL("https://unity.com/legal/privacy-policy");
        }
    }

}
