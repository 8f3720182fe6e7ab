/*
 * A set-up menu for a single-player match; when its fade-in completes and no mouse is in use, it
 * gives focus to the single-player menu's current selection.
 */
using UnityEngine;

namespace CyreNor
{
    public class SinglePlayerMatchSetUpScrambleMenu : ScrambleMenu
    {
        [Header("Single Palyer Match Set Up:")]
        [SerializeField]
        private SinglePlayerMatchSetUpMenu _singlePlayerMenu;

        public override GameObject GetCurrentSelectedUIGameObject()
        {
            return _singlePlayerMenu.GetCurrentSelectedGameObject();
        }

        /// <summary>
        /// Returns the current selection, the same as GetCurrentSelectedUIGameObject.
        /// </summary>
        public override GameObject GetFirstSelectableUIGameObject()
        {
            return _singlePlayerMenu.GetCurrentSelectedGameObject();
        }

        protected override void Start()
        {
            base.Start();
            OnTransitionInComplete.AddListener(() => 
            {
                if (UIFocusManager.IsNotUsingMouse())
                {
                    UIFocusManager.SetSelectedUIObject(GetCurrentSelectedUIGameObject());
                }
            });
        }
    }
}
