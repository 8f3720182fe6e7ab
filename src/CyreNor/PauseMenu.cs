using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Base class to inherit from that will get hooked up to the OnPause() and OnUnpause() events.
    /// 
    /// You can use this for anything that needs to mirror pausing and unpausing, e.g. in-world pause
    /// menus or full screen pause menus.
    /// </summary>
    public class PauseMenu : MonoBehaviour
    {
        protected virtual void Awake()
        {
            // Subclasses that override Awake must call base.Awake to receive pause events.
            ScrambleEngineManager.OnGamePaused += OnPause;
            ScrambleEngineManager.OnGameUnpaused += OnUnpause;

            // Every menu begins in the unpaused state, so subclasses need their references ready
            // before calling base.
            OnUnpause();
        }

        protected virtual void OnDestroy()
        {
            ScrambleEngineManager.OnGamePaused -= OnPause;
            ScrambleEngineManager.OnGameUnpaused -= OnUnpause;
        }

        public virtual void OnPause()
        {

        }

        public virtual void OnUnpause()
        {

        }
    }
}
