/*
 * Runs an options menu of four category buttons, each paired with a content tab, plus a leave
 * button, and binds every setting control to OptionsModel. Choosing a category hides all tabs,
 * shows its own tab, marks its button as chosen and records it in _lastSelected. Keyboard and
 * gamepad links are set by copying each Selectable's Navigation, editing it and assigning it back.
 * OnEnable and Start wire the leave button into the category column, SetActiveTab aims each
 * category's right link at the open tab, and Start aims each tab entry's left link at its category
 * button.
 */
namespace CyreNor.Options
{
    using System.Collections.Generic;
    using UnityEngine.UI;
    using UnityEngine;

    public class OptionsScreen : MonoBehaviour
    {
        /// <summary>
        /// Each category button pairs with the tab declared after it. Start and the Select methods
        /// link them one to one, so the pairs must match in the inspector.
        /// </summary>
        [SerializeField]
        private OptionsCategory _gameplayButton;

        [SerializeField]
        private OptionsTab _gameplayTab;


        [SerializeField]
        private OptionsCategory _videoButton;

        [SerializeField]
        private OptionsTab _videoTab;


        [SerializeField]
        private OptionsCategory _audioButton;

        [SerializeField]
        private OptionsTab _audioTab;


        [SerializeField]
        private OptionsCategory _controlsButton;

        [SerializeField]
        private OptionsTab _controlsTab;

        /// <summary>
        /// Looking for leave button here because it isn't part of category as much as it's part of the whole screen
        /// </summary>
        [SerializeField]
        private Selectable _leaveButton;

        [SerializeField]
        private ControllerSupport.ButtonNavigationAssigner _categoryGroup;


        [Header("Gamepaly Entries")]
        [SerializeField]
        private OptionMenuToggle _metricToggle;
        [SerializeField]
        private OptionMenuToggle _zeroControlsToggle;

        [Header("Controls Entries")]
        [SerializeField]
        private OptionMenuToggle _invertCameraYToggle;
        [SerializeField]
        private OptionMenuToggle _invertCameraXToggle;
        [SerializeField]
        private OptionMenuToggle _invertControlYToggle;
        [SerializeField]
        private OptionMenuToggle _invertControlXToggle;
        [SerializeField]
        private OptionMenuSlider _joystickSensitivitySlider;

        [Header("Audio Entries")]
        [SerializeField]
        private OptionMenuSlider _audioVolumeSlider;

        [Header("Video Entries")]
        [SerializeField]
        private OptionMenuToggle _vsyncToggle;

        [Header("Pause Menu Options")]
        [SerializeField]
        private PauseMenuOptions _pauseMenuOptions;


        /// <summary>
        /// A new list is built on every read, so each call allocates and callers may change the
        /// result freely.
        /// </summary>
        private List<GameObject> _allTabs
        {
            get
            {
                return new List<GameObject>
                {
                    _gameplayTab.gameObject,
                    _videoTab.gameObject,
                    _audioTab.gameObject,
                    _controlsTab.gameObject
                };
            }
        }


        private List<OptionsCategory> _allCategoryButtons
        {
            get
            {
                return new List<OptionsCategory>
                {
                    _gameplayButton,
                    _videoButton,
                    _audioButton,
                    _controlsButton
                };
            }
        }

        /// <summary>
        /// On the first enable, Unity runs this after OnEnable. By then the category buttons
        /// already point right into the gameplay tab.
        /// </summary>
        private void Start()
        {
            // Navigation is a struct, so editing selectable.navigation.selectOnLeft directly would
            // not compile. The loop copies it, sets left to go back to this tab's category button,
            // then assigns it back.
            foreach (var selectable in _gameplayTab.NavigationAssigner.NavigableObjectList)
            {
                var navigation = selectable.navigation;
                navigation.selectOnLeft = _gameplayButton.CallbackButton;
                selectable.navigation = navigation;
            }

            foreach (var selectable in _audioTab.NavigationAssigner.NavigableObjectList)
            {
                var navigation = selectable.navigation;
                navigation.selectOnLeft = _audioButton.CallbackButton;
                selectable.navigation = navigation;
            }

            foreach (var selectable in _videoTab.NavigationAssigner.NavigableObjectList)
            {
                var navigation = selectable.navigation;
                navigation.selectOnLeft = _videoButton.CallbackButton;
                selectable.navigation = navigation;
            }

            foreach (var selectable in _controlsTab.NavigationAssigner.NavigableObjectList)
            {
                var navigation = selectable.navigation;
                navigation.selectOnLeft = _controlsButton.CallbackButton;
                selectable.navigation = navigation;
            }

            // Closes the column at the top: up from the category group's first selectable goes to
            // the leave button, and down from the leave button returns there. OnEnable links the
            // bottom end.
            var firstSelectable = _categoryGroup.GetFirstSelectable();


            var tabNavigation = firstSelectable.navigation;
            tabNavigation.selectOnUp = _leaveButton;
            firstSelectable.navigation = tabNavigation;

            tabNavigation = _leaveButton.navigation;
            tabNavigation.selectOnDown = firstSelectable;
            _leaveButton.navigation = tabNavigation;

            // Each control receives the stored value to display and a callback that writes changes
            // back. Vsync and volume go through setter methods rather than direct property
            // assignment.
            _metricToggle.Init(OptionsModel.UseMetric, isOn => OptionsModel.UseMetric = isOn);
            _zeroControlsToggle.Init(OptionsModel.ZeroControlsOnturnStart, isOn => OptionsModel.ZeroControlsOnturnStart = isOn);
            _vsyncToggle.Init(OptionsModel.VSyncEnabled, isOn => OptionsModel.SetVSyncEnabled(isOn));
            _invertCameraYToggle.Init(OptionsModel.InvertCameraY, isOn => OptionsModel.InvertCameraY = isOn);
            _invertCameraXToggle.Init(OptionsModel.InvertCameraX, isOn => OptionsModel.InvertCameraX = isOn);
            _invertControlYToggle.Init(OptionsModel.InvertControlY, isOn => OptionsModel.InvertControlY = isOn);
            _invertControlXToggle.Init(OptionsModel.InvertControlX, isOn => OptionsModel.InvertControlX = isOn);
            _joystickSensitivitySlider.Init(OptionsModel.JoystickSensitivity, value => OptionsModel.JoystickSensitivity = value);
            _audioVolumeSlider.Init(OptionsModel.OverallVolume, value => OptionsModel.SetOverallAudioVolume(value));
        }


        /// <summary>
        /// Every time the screen is shown, it resets to the gameplay tab. SelectGameplayTab may
        /// focus that tab's first entry, but the later check then moves focus to the gameplay
        /// button when the mouse is not in use.
        /// </summary>
        private void OnEnable()
        {
            DisableAllContent();

            // Up from the leave button reaches the controls button, and down from the controls
            // button reaches the leave button, so the leave button sits below the category column.
            var navigation = _leaveButton.navigation;
            navigation.selectOnUp = _controlsButton.CallbackButton;
            _leaveButton.navigation = navigation;

            navigation = _controlsButton.CallbackButton.navigation;
            navigation.selectOnDown = _leaveButton;
            _controlsButton.CallbackButton.navigation = navigation;

            SelectGameplayTab();

            if (UIFocusManager.IsNotUsingMouse())
            {
                UIFocusManager.SetSelectedUIObject(_gameplayButton.CallbackButton.gameObject);
            }
        }
        private void Update()
        {
            // With focus on a category button, one Start press moves focus to the leave button and
            // a second press leaves the screen. With focus on an object lacking
            // ButtonWithCallback, such as a slider, focus returns to the last chosen category
            // button. A ButtonWithCallback outside any category is left as it is.
            if (gameObject.activeInHierarchy && BrInput.Player.GetButtonDown((int)InputConsts.Actions.Start))
            {
                //if we're on the leave button, leave options screen; from a category button, go to the leave button
                var lastSelected = UIFocusManager.SelectedObject;
                if (lastSelected == _leaveButton.gameObject)
                {
                    HandleLeaveButton();
                }
                else
                {
                    var selected = lastSelected.GetComponent<ButtonWithCallback>();
                    if (selected != null)
                    {
                        if (selected.GetComponentInParent<OptionsCategory>() != null)
                        {
                            UIFocusManager.SetSelectedUIObject(_leaveButton.gameObject);
                        }
                    }
                    else
                    {
                        // Every Select method sets _lastSelected, and OnEnable calls
                        // SelectGameplayTab, so it holds a category once the screen has been
                        // enabled.
                        UIFocusManager.SetSelectedUIObject(_lastSelected.CallbackButton.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Hides every tab and clears the chosen mark on all four buttons. Each Select method calls
        /// this first so that only one tab ends up shown and marked.
        /// </summary>
        private void DisableAllContent()
        {
            foreach (var obj in _allTabs)
            {
                obj.SetActive(false);
            }
            foreach (var button in _allCategoryButtons)
            {
                button.ToggleIsChosen(false);
            }
        }

        public void SelectGameplayTab()
        {
            DisableAllContent();
            SetActiveTab(_gameplayTab);
            _gameplayButton.ToggleIsChosen(true);
            _lastSelected = _gameplayButton;
        }

        public void SelectVideoTab()
        {
            DisableAllContent();
            SetActiveTab(_videoTab);
            _videoButton.ToggleIsChosen(true);
            _lastSelected = _videoButton;
        }

        public void SelectAudioTab()
        {
            DisableAllContent();
            SetActiveTab(_audioTab);
            _audioButton.ToggleIsChosen(true);
            _lastSelected = _audioButton;
        }

        public void SelectControlsTab()
        {
            DisableAllContent();
            SetActiveTab(_controlsTab);
            _controlsButton.ToggleIsChosen(true);
            _lastSelected = _controlsButton;
        }

        /// <summary>
        /// Shows the tab, then sets the right link of all four category buttons to the tab's first
        /// selectable. Pressing right from any category then enters the open tab rather than a
        /// hidden one.
        /// </summary>
        private void SetActiveTab(OptionsTab tab)
        {
            tab.gameObject.SetActive(true);

            var initialSelectable = tab.NavigationAssigner.GetFirstSelectable();
            //update right navigation of each tab so it can get into tab from keyboard
            foreach (var category in _allCategoryButtons)
            {
                var tmpNav = category.CallbackButton.navigation;
                tmpNav.selectOnRight = initialSelectable;
                category.CallbackButton.navigation = tmpNav;
            }

            if (UIFocusManager.IsNotUsingMouse())
            {
                UIFocusManager.SetSelectedUIObject(initialSelectable.gameObject);
            }
        }

        /// <summary>
        /// Used by rebind controls button
        /// </summary>
        public void LaunchControlsMapper()
        {
            ControlRebindingScreenHelper.ShowControlRebinding();
        }

        /// <summary>
        /// Category whose tab was last opened. Update reads it to send focus back out of a tab.
        /// </summary>
        OptionsCategory _lastSelected;

        /// <summary>
        /// True while a gameplay manager is active. This decides whether leaving hides the pause
        /// options or loads the main menu.
        /// </summary>
        private bool IsInGame
        {
            get
            {
                return ScrambleEngineManager.ActiveGameplayManager != null;
            }
        }

        public void HandleLeaveButton()
        {
            if (IsInGame)
            {
                // When the field is unassigned, the scene is searched for the object and the
                // result is cached in it, so later calls skip the search. If none is found,
                // nothing is hidden.
                if (_pauseMenuOptions == null)
                {
                    _pauseMenuOptions = FindObjectOfType<PauseMenuOptions>();
                }

                if (_pauseMenuOptions != null)
                {
                    _pauseMenuOptions.Hide();
                }
            }
            else
            {
                // Outside a game, leaving loads the main menu set-up screen.
                ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MainMenu);
            }
        }
    }
}
