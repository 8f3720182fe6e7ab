/*
 * A toggleable window that lists description tabs on one side and shows the selected tab's panel
 * on the other. Opening it clears old panels and tabs and rebuilds them for the current context;
 * in a match that means a single tab for the selected-unit entry. Clicking a tab instantiates that
 * entry's panel into the info container and marks the tab active. When the UI base is hiding, the
 * window closes and its toggle button is hidden too.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

namespace CyreNor
{
    public class DetailedDescriptionMasterWindow : UIBaseObject
    {
        public static System.Action OnPopulateWindow;

        [SerializeField] private GameObject _windowParent;
        [SerializeField] private GameObject _toggleWindowButton;

        [SerializeField] private Transform _infoContainer;
        [SerializeField] private Transform _tabsContainer;
        [SerializeField] private DetailedDescriptionTab _tabPrefab;
        [SerializeField] private Dictionary<DetailedDescriptionTab, DetailedDescriptionEntry> _tabsEntriesDictionary = new Dictionary<DetailedDescriptionTab, DetailedDescriptionEntry>();
        private DetailedDescriptionTab _activeTab;

        bool _isOpen;

        [SerializeField] private DetailedDescriptionEntry _selectedUnitDescription;

        protected override void Start()
        {
            base.Start();

            // Starts closed, so the window only appears through OpenWindow or ToggleWindow.
            CloseWindow();
        }

        public void CloseWindow()
        {
            _isOpen = false;
            _windowParent.SetActive(false);
        }

        public void OpenWindow()
        {
            _windowParent.SetActive(true);
            _isOpen = true;

            // Create the tabs
            PopulateMasterWindow();
        }

        public void ToggleWindow ()
        {
            if (_isOpen)
            {
                CloseWindow();
            }
            else
            {
                OpenWindow();
            }
        }

        public void PopulateMasterWindow()
        {
            ClearInfo();
            ClearTabs();
            // Clearing first also resets the active tab, which lets the first tab created
            // afterwards show its contents.
            CreateTabsBasedOnContext();
        }

        private void CreateTabsBasedOnContext()
        {
            //Are we in a match?
            if (ScrambleEngineManager.ActiveGameplayManager != null)
            {
                //Match UI
                if (ScrambleEngineManager.ActiveGameplayManager is MatchManager)
                {
                    // Only a MatchManager context gets a tab; with no gameplay manager or one of
                    // another type, the window opens empty.
                    Populate(_selectedUnitDescription); 
                }
            }
        }

        private void ClearInfo ()
        {
            // Destroy is deferred to the end of the frame, so the children stay in place while
            // they are indexed and every one is removed.
            for (int i = 0; i < _infoContainer.childCount; i++)
            {
                Destroy(_infoContainer.GetChild(i).gameObject);
            }
        }

        private void ClearTabs ()
        {
            foreach (DetailedDescriptionTab tab in _tabsEntriesDictionary.Keys)
            {
                Destroy(tab.gameObject);
            }
            _tabsEntriesDictionary.Clear();

            _activeTab = null;
        }

        public void Populate (DetailedDescriptionEntry entry)
        {
            // Tabs are matched by entry reference, so populating the same entry twice reuses its
            // tab and only refreshes the contents.
            if (!_tabsEntriesDictionary.ContainsValue(entry))
            {
                CreateTab(entry);
                
                //Open this tab by default
                if(_activeTab == null)
                {
                    // _activeTab is only set by a tab click, so right after a rebuild the first
                    // new tab's panel is shown.
                    ShowTabContents(entry);
                }
            }
            else //The tab already exists, just show its contents.
            {
                ShowTabContents(entry);
            }
        }

        private void ShowTabContents (DetailedDescriptionEntry entry)
        {
            ClearInfo();

            // A fresh copy of the entry is created each time, after ClearInfo has removed the
            // previous copy.
            Instantiate(entry, _infoContainer);
        }

        private DetailedDescriptionTab CreateTab (DetailedDescriptionEntry entry)
        {
            DetailedDescriptionTab newTab = Instantiate(_tabPrefab, _tabsContainer);

            _tabsEntriesDictionary.Add(newTab, entry);

            newTab.Initialise(entry.TabTitle, () =>
            {
                ShowTabContents(entry);
                _activeTab = newTab;
            });

            return newTab;
        }

        public override void UpdateRenderers()
        {
            if (!_state_Hiding)
            {
                if (!_toggleWindowButton.gameObject.activeSelf)
                {
                    _toggleWindowButton.gameObject.SetActive(true);
                }
            }
            else
            {
                CloseWindow();
                _toggleWindowButton.gameObject.SetActive(false);
            }
        }
    }
}
