using UnityEngine;

namespace CyreNor {

    /// <summary>
    /// Allows servers to "steal" control from the user until they are loaded. The main use
    /// case is to prevent the player from touching stuff (such as the HUD) while their cockpit
    /// is loading.
    /// </summary>
    public abstract class GameplayManager : MonoBehaviour {

        //
        // Constructors
        //
        protected GameplayManager() {
            // intentionally left empty
        }

        //
        // API
        //
        public virtual void GrantControl() {
        }
        /// <summary>
        /// Both hooks do nothing by default; subclasses override only the side they need.
        /// </summary>
        public virtual void RevokeControl() {
        }
    }
}
