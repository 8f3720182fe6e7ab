/*
 * Wires explicit up and down navigation through an ordered list of Selectables so a controller can
 * step through it, optionally wrapping between the bottom and the top. ConfigureNavigation runs
 * from Awake when the flag is set, or can be called by other code after it replaces the list
 * through NavigableObjectList. Links are set only on entries that are active in the hierarchy and
 * interactable, and the two private search helpers make those links skip any entry that is not.
 * The public first and last getters let callers pick an entry to focus.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor.ControllerSupport
{
    public class ButtonNavigationAssigner : MonoBehaviour
    {
        [SerializeField] 
        private List<Selectable> _navigableObjectList;

        public List<Selectable> NavigableObjectList
        {
            get => _navigableObjectList;
            set => _navigableObjectList = value;
        }
        
        [SerializeField]
        private bool _loop = true;

        [SerializeField]
        private bool _configureOnAwake = true;

        private void Awake()
        {
            if (_configureOnAwake)
            {
                ConfigureNavigation();
            }
        }
        
        /// <summary>
        /// Needs at least two entries; a null, empty or single-entry list changes nothing. Inactive
        /// or non-interactable entries keep their previous navigation. Example: with A, B
        /// (inactive), C, A's down link becomes C and C's up link becomes A.
        /// </summary>
        public void ConfigureNavigation()
        {
            if (_navigableObjectList != null && _navigableObjectList.Count > 1)
            {
                for (int i = 0; i < _navigableObjectList.Count; i++)
                {
                    var targetSelectable = _navigableObjectList[i];
                    
                    if (targetSelectable.gameObject.activeInHierarchy && targetSelectable.interactable)
                    {
                        var navigation = targetSelectable.navigation;

                        navigation.mode = Navigation.Mode.None;
                        navigation.mode = Navigation.Mode.Explicit;
                        
                        // The first entry gets no up link here and the last no down link; those
                        // ends stay as they were unless looping sets them below.
                        if (i > 0)
                        {
                            navigation.selectOnUp = GetPreviousSelectable(_navigableObjectList, i-1);
                        }

                        if (i + 1 < _navigableObjectList.Count)
                        {
                            navigation.selectOnDown = GetNextSelectable(_navigableObjectList, i+1);
                        }

                        targetSelectable.navigation = navigation;
                    }
                }

                // Wrapping is written to entries 0 and Count-1 without checking their state, while
                // the targets come from the same skipping search, so the top's up link is the last
                // usable entry and the bottom's down link the first usable one.
                if (_loop)
                {
                    var topSelectable = _navigableObjectList[0];
                    var topNav = topSelectable.navigation;
                    
                    topNav.mode = Navigation.Mode.Explicit;
                    topNav.selectOnUp = GetPreviousSelectable(_navigableObjectList, _navigableObjectList.Count - 1);
                    topSelectable.navigation = topNav;
                    
                    var bottomSelectable = _navigableObjectList[_navigableObjectList.Count - 1];
                    var bottomNav = bottomSelectable.navigation;
                    
                    bottomNav.mode = Navigation.Mode.Explicit;
                    bottomNav.selectOnDown = GetNextSelectable(_navigableObjectList, 0);
                    bottomSelectable.navigation = bottomNav;
                }
            }
        }

        /// <summary>
        /// Checks only activeSelf, so unlike the navigation links it can return an entry that is
        /// non-interactable or under an inactive parent; returns null if no entry is active.
        /// </summary>
        public Selectable GetFirstSelectable()
        {
            for (int i = 0; i < _navigableObjectList.Count; i++)
            {
                if (_navigableObjectList[i].gameObject.activeSelf)
                {
                    return _navigableObjectList[i];
                }
            }

            return null;
        }
        
        public Selectable GetLastSelectable()
        {
            for (int i = _navigableObjectList.Count - 1; i >= 0; i--)
            {
                if (_navigableObjectList[i].gameObject.activeSelf)
                {
                    return _navigableObjectList[i];
                }
            }

            return null;
        }
        
        /// <summary>
        /// Searches forward from startIndex inclusive and returns null when no later entry is
        /// usable, which leaves that link empty.
        /// </summary>
        private Selectable GetNextSelectable(List<Selectable> list, int startIndex)
        {
            for (int i = startIndex; i < list.Count; i++)
            {
                var currentSelectable = list[i];
                if (currentSelectable.gameObject.activeInHierarchy &&
                    currentSelectable.interactable)
                {
                    return currentSelectable;
                }
            }

            return null;
        }

        private Selectable GetPreviousSelectable(List<Selectable> list, int startIndex)
        {
            for (int i = startIndex; i >= 0; i--)
            {
                var currentSelectable = list[i];
                if (currentSelectable.gameObject.activeInHierarchy &&
                    currentSelectable.interactable)
                {
                    return currentSelectable;
                }
            }

            return null;
        }
    }
}
