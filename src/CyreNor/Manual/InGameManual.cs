/*
 * Builds the manual screen: one list entry is copied from a template for each configured page, and
 * each is wired to a callback that shows its page and hides the previous one. The static
 * last-selected index outlives this component, so a recreated manual reopens the same page.
 * IsInGame decides whether the back button hides the pause manual or loads the main menu, and
 * whether the play group can appear for pages that carry a built-in scenario. Controller
 * navigation is built in Awake and then patched on every page change.
 */
using System;
using System.Collections.Generic;
using CyreNor.ControllerSupport;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyreNor.Manual
{
    public class InGameManual : MonoBehaviour
    {
        [Serializable]
        private struct ManualPage
        {
           public string _title;
           public GameObject _page;
           public TextAsset _builtInScenario;

           /// <summary>
           /// Parses the text asset on every read; HandlePlayButton reads it only after checking
           /// the asset is set.
           /// </summary>
           public ScenarioDefinition _missionScenario => ScenarioDefinition.FromTextAsset(_builtInScenario);
        }

        /// <summary>
        /// This is a static value to make it so that the same page will always be selected whenever you close
        /// and re-open the manual.
        /// </summary>
        private static int IndexOfLastSelectedPage = 0;
        
        [SerializeField]
        private List<ManualPage> _manualPages;

        [SerializeField]
        private GameObject _manualSectionPrefab;

        /// <summary>
        /// Parallel to _manualPages: entry i was created for page i, which lets Awake pair them by
        /// index.
        /// </summary>
        private List<ManualPageListEntry> _manualEntries = new List<ManualPageListEntry>();
        public List<ManualPageListEntry> ManualEntries => _manualEntries;

        [SerializeField]
        private ButtonNavigationAssigner _pageListNavigationAssigner;
        
        [SerializeField] 
        private Selectable _playButton;

        [SerializeField]
        private GameObject _playButtonGroup;

        [SerializeField] 
        private Selectable _backButton;

        [SerializeField]
        private TextMeshProUGUI _backButtonText;

        [SerializeField] 
        private TextMeshProUGUI _pageNameText;

        private ManualPage _lastSelected;

        private ManualPageListEntry _lastSelectedEntry;
        
        [Header("Pause menu Manual")]
        [SerializeField]
        private PauseMenuManual _pauseMenuManual;

        private void Awake()
        {
            for(int i = 0; i < _manualPages.Count; i++)
            {
                var page =_manualPages[i];
                // Copies join the template's own parent so they share its layout; each copy is
                // activated while the template itself is left as it is.
                var manualSection = Instantiate(_manualSectionPrefab, _manualSectionPrefab.transform.parent, false);
                manualSection.SetActive(true);
                var manualPageEntry = manualSection.GetComponent<ManualPageListEntry>();
                _manualEntries.Add(manualPageEntry);
                // page and manualPageEntry are declared inside the loop, so each callback captures
                // its own pair rather than the last one.
                manualPageEntry.Initialize(page._title, () => HandleManualPageSelected(manualPageEntry, page));
            }

            var navigationListObjects = new List<Selectable>();

            foreach (var sectionListEntry in _manualEntries)
            {
                navigationListObjects.Add(sectionListEntry.SinglePlayerScreenListEntry);
            }

            _pageListNavigationAssigner.NavigableObjectList = navigationListObjects;
            _pageListNavigationAssigner.ConfigureNavigation();

            
            // Relies on at least one page; the first entry's up link is moved from the wrap set by
            // ConfigureNavigation to the back button, and the back button's down link points back
            // at it.
            var firstNavigation = navigationListObjects[0].navigation;
            firstNavigation.selectOnUp = _backButton;
            navigationListObjects[0].navigation = firstNavigation;

            var cancelBtnNav = _backButton.navigation;
            cancelBtnNav.selectOnDown = navigationListObjects[0];
            _backButton.navigation = cancelBtnNav;

            // Restores the remembered page if the index fits both lists, otherwise falls back to
            // page 0; a remembered index of 5 with 3 pages selects the first page.
            if (_manualPages.Count > IndexOfLastSelectedPage && _manualEntries.Count > IndexOfLastSelectedPage)
            {
                HandleManualPageSelected(_manualEntries[IndexOfLastSelectedPage], _manualPages[IndexOfLastSelectedPage]);
            }
            else if (_manualPages.Count > 0)
            {
                HandleManualPageSelected(_manualEntries[0], _manualPages[0]);
            }
        }

        private bool IsInGame => ScrambleEngineManager.ActiveGameplayManager != null;

        private void OnEnable()
        {
            // In game the play group is hidden here, and since HandleManualPageSelected leaves the
            // play group alone in game, it stays hidden.
            if (IsInGame)
            {
                _backButtonText.text = "Return";
                _playButtonGroup.SetActive(false);
            }
            else
            {
                _backButtonText.text = "Return to main menu";
            }

            // Focus moves only for non-mouse users, and to the first entry rather than the
            // remembered page.
            if (UIFocusManager.IsNotUsingMouse() &&
                _manualEntries != null &&
                _manualEntries.Count > 0
               )
            {
                UIFocusManager.SetSelectedUIObject(_manualEntries[0].SinglePlayerScreenListEntry.gameObject);
            }
        }

        private void Update()
        {
            if (gameObject.activeInHierarchy)
            {
                // Cancel steps back in two stages: from a list entry it moves focus to the back
                // button, and a second press there exits. With nothing selected it exits at once;
                // any other selected object ignores Cancel.
                if (BrInput.Player.GetButtonDown("Cancel"))
                {
                    var selectedUIObject = UIFocusManager.SelectedObject;

                    if (selectedUIObject == _backButton.gameObject)
                    {
                        HandleExitButton();
                    }
                    else if (selectedUIObject != null && selectedUIObject.GetComponent<SinglePlayerScreenListEntry>() != null)
                    {
                        UIFocusManager.SetSelectedUIObject(_backButton.gameObject);
                    }
                    else if (selectedUIObject == null)
                    {
                        HandleExitButton();
                    }
                }
            }
        }

        public void HandleExitButton()
        {
            if (IsInGame)
            {
                // Looked up and cached on first use when the serialized reference is unset; if
                // none is found nothing happens.
                if (_pauseMenuManual == null)
                {
                    _pauseMenuManual = FindObjectOfType<PauseMenuManual>();
                }

                if (_pauseMenuManual != null)
                {
                    _pauseMenuManual.Hide();
                }
            }
            else
            {
                ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MainMenu);
            }
        }

        public void HandlePlayButton()
        {
            if (_lastSelected._builtInScenario != null)
            {
                ScrambleEngineManager.LoadMatch(_lastSelected._missionScenario);
            }
        }

        private void HandleManualPageSelected(ManualPageListEntry indexEntry, ManualPage page)
        {
            // _lastSelected starts as a default struct whose _page is null, so the first call has
            // nothing to hide.
            if (_lastSelected._page != null)
            {
                _lastSelected._page.SetActive(false);
            }

            if (!IsInGame)
            {
                if (page._builtInScenario != null)
                {
                    _playButtonGroup.SetActive(true);
                }
                else
                {
                    _playButtonGroup.SetActive(false);
                }
            }

            if (page._page != null)
            {
                page._page.SetActive(true);
            }

            _pageNameText.text = page._title;

            _lastSelected = page;
            // IndexOf compares this struct by field values, so if two pages hold identical fields
            // the first index is stored.
            IndexOfLastSelectedPage = _manualPages.IndexOf(page);
            
            indexEntry.ToggleIsChosen(true);

            // Only the chosen entry links right to the play button, and the play button links left
            // back to it, so moving left returns to the current page's entry.
            var nav = _playButton.navigation;
            nav.selectOnLeft = indexEntry.SinglePlayerScreenListEntry;
            _playButton.navigation = nav;

            nav = indexEntry.SinglePlayerScreenListEntry.navigation;
            nav.selectOnRight = _playButton;
            indexEntry.SinglePlayerScreenListEntry.navigation = nav;

            // The previous entry loses its chosen look and its right link; reselecting the same
            // entry skips this so its link stays.
            if (_lastSelectedEntry != null && _lastSelectedEntry != indexEntry)
            {
                _lastSelectedEntry.ToggleIsChosen(false);
                nav = _lastSelectedEntry.SinglePlayerScreenListEntry.navigation;
                nav.selectOnRight = null;
                _lastSelectedEntry.SinglePlayerScreenListEntry.navigation = nav;
            }
            
            _lastSelectedEntry = indexEntry;
        }
    }
}
