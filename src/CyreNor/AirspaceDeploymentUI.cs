/*
 * Builds one marker per airspace section from a template prefab and passes a marker's play request
 * on to the callback given to Init. The canvas group starts non-interactable, and a coroutine
 * checks the server manager every frame until it reports that all players have loaded, then
 * enables it. Init must run before SetSelectedSection or HandleSectionPlayerUpdated, because both
 * look up markers in the list that Init fills.
 */
using FMODUnity;
using FMOD.Studio;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Drawing;
using Color = UnityEngine.Color;

namespace CyreNor {
    /// <summary>
    /// Also known as the "Mission Select UI," this is the one that is used in the Airspace scene. It's used for users to
    /// make their first pick to spawn into a map.
    /// </summary>
    public class AirspaceDeploymentUI : MonoBehaviour {


        [SerializeField] private CanvasGroup _omniCanvasGroup;
        [SerializeField] private GameObject _sectionMarkerPrefab;
        private List<AirspaceDeploymentSectionMarker> _markers = new List<AirspaceDeploymentSectionMarker>();
        /// <summary>
        /// The marker currently shown as selected, which stays null until SetSelectedSection first
        /// finds a marker.
        /// </summary>
        private AirspaceDeploymentSectionMarker _selectedMarker;

        private Action<AirSection> _onUserSelectedSectionToPlay;

        private void Start() {
            _omniCanvasGroup.interactable = false;
            StartCoroutine(WaitForPlayerLoadsBeforeEnabling());
        }

        private IEnumerator WaitForPlayerLoadsBeforeEnabling() {
            Debug.Log("Waiting for all players to load before enabling Section Selection UI");
            while(!ScrambleServerManager.Instance.HaveAllPlayersLoadedAirspace()) {
                yield return null;
            }
            Debug.Log("All players have loaded. Enabling section Selection UI");
            _omniCanvasGroup.interactable = true;
        }

        public void Init(Action<AirSection> onUserSelectedSectionToPlay = null) {

            _onUserSelectedSectionToPlay = onUserSelectedSectionToPlay;

            foreach(var section in Airspace.AllSections()) {
                // Each clone is parented under the template's own parent so it lands in the same
                // layout, and it is activated explicitly because it copies the template's active
                // state.
                var newMarkerObject = Instantiate(_sectionMarkerPrefab, _sectionMarkerPrefab.transform.parent, false);
                newMarkerObject.SetActive(true);
                var markerComponent = newMarkerObject.GetComponent<AirspaceDeploymentSectionMarker>();
                markerComponent.SetSection(section, HandlePlayThisSection);
                _markers.Add(markerComponent);
                Debug.Log("Spawned Select Section Marker: " + section._SquadronID);
            }
        }

        /// <summary>
        /// If Init was given no callback, a marker's play request does nothing.
        /// </summary>
        private void HandlePlayThisSection(AirspaceDeploymentSectionMarker marker) {
            _onUserSelectedSectionToPlay?.Invoke(marker.Section);
        }
        
        public void SetSelectedSection(AirSection section) {

            // A section with no marker leaves the current selection unchanged.
            var selectedMarker = GetMarkerForSection(section);
            if(selectedMarker != null) {

                // The previous marker is deselected first, so only one marker at a time is shown
                // as selected.
                if(_selectedMarker != null) {
                    _selectedMarker.SetDeselected();
                }

                selectedMarker.SetSelected();
                _selectedMarker = selectedMarker;
                Debug.Log("Setting Select Section Marker: " + selectedMarker.Section._SquadronID);
            }
        }

        public void HandleSectionPlayerUpdated(AirSection section) {
            // The section must have a marker created by Init, because the lookup returns null
            // otherwise.
            var marker = GetMarkerForSection(section);
            marker.SetPlayer(section._ControllingPlayer);
        }

        private AirspaceDeploymentSectionMarker GetMarkerForSection(AirSection section) {
            // Returns the first marker whose section matches with ==, or null if Init made none
            // for it.
            foreach(var marker in _markers) {
                if(marker.Section == section) {
                    return marker;
                }
            }
            return null;
        }

        public void ToggleInteractivity(bool isInteractable) {
            _omniCanvasGroup.interactable = isInteractable;
        }
    }
}
