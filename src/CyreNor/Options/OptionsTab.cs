/*
 * Exposes a tab's serialized ButtonNavigationAssigner read-only, so the options screen can reach
 * the tab's selectables and its first entry.
 */
namespace CyreNor.Options
{
    using UnityEngine;

    using ControllerSupport;

    public class OptionsTab : MonoBehaviour
    {
        [SerializeField]
        private ButtonNavigationAssigner _navigationAssigner;
        public ButtonNavigationAssigner NavigationAssigner
        {
            get
            {
                return _navigationAssigner;
            }
        }
    }
}
