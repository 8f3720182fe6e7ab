/*
 * Runs the multiplayer deployment phase, in which players claim air sections. Granting control
 * sets the camera and airspace modes, gives the UI a play-section callback and subscribes to
 * selection and section-owner events; revoking removes those subscriptions. Picking a section to
 * play claims it directly when hosting or requests it as a client, and CheckAndSwitchToMatch
 * starts the match once every connected player controls a section.
 */
using Torletro.RoutingServer;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public class AirspaceDeploymentManager : GameplayManager
    {
        [SerializeField]
        private AirspaceDeploymentUI _deploymentUI;

        private AirSection _selectedSection;

        #region Overrides

        public override void GrantControl()
        {
            base.GrantControl();

            // Runs before subscribing, so the UI is set up before any selection or owner-change
            // event reaches it.
            Initialize();

            SelectionTargettingController.OnSelectedObjectChanged += HandleSelectionChanged;
            AirSection.OnControllingPlayerSet += HandleAirSectionOnControllingPlayerSet;
        }

        public override void RevokeControl()
        {
           
            // These removals pair with the subscriptions in GrantControl; without them a later
            // grant would attach the handlers twice.
            base.RevokeControl();

            SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectionChanged;
            AirSection.OnControllingPlayerSet -= HandleAirSectionOnControllingPlayerSet;
        }
        #endregion

        private void Initialize()
        {
            //set control mode
            ScrambleEngineManager.ScrambleCam_Game.SetControlMode(ControlMode.Aircraft);
            Airspace.SetMode(AirspaceMode.MultiplayerDeployment);
            _deploymentUI.Init(HandleUserSelectedSectionToPlay);
        }
        private void HandleUserSelectedSectionToPlay(AirSection section)
        {
            // Input stays off until the outcome is known; HandleUserSelectedSectionResponse turns
            // it back on only after a failure.
            _deploymentUI.ToggleInteractivity(false);

            if (NetServerManager.IsHosting)
            {
                ScrambleServerManager.Instance.HostSetControllingPlayerForSection(ScrambleServerManager.Instance.LocalPlayer()._id, section);
            }
            else
            {
                ScrambleServerManager.Instance.ClientRequestControlSection(section);
            }

        }

        public void HandleUserSelectedSectionResponse(bool success)
        {
            if (!success)
            {
                _deploymentUI.ToggleInteractivity(true);
            }
        }

        private void HandleAirSectionOnControllingPlayerSet(AirSection playerAssignedSection)
        {
            _deploymentUI.HandleSectionPlayerUpdated(playerAssignedSection);
        }

        public void CheckAndSwitchToMatch()
        {
            // Collects the connected player IDs, then strikes out each one that controls a
            // section. Players 1, 2 and 3 with sections held by 1 and 3 leave [2], so there is no
            // switch. An empty room leaves nothing and switches at once.
            List<int> currentPlayers = new List<int>();

            foreach(NetPlayer np in ScrambleServerManager.Instance.ActiveRoom._connectedPlayers)
            {
                currentPlayers.Add(np._id);
            }

            foreach(AirSection section in Airspace.AllSections())
            {
                if (currentPlayers.Contains(section._ControllingPlayerID))
                {
                    currentPlayers.Remove(section._ControllingPlayerID);

                }
            }

            if (currentPlayers.Count <= 0)
            {
                ScrambleEngineManager.SwitchToMatchManager(ScrambleServerManager.MultiplayerScenarioDefinition.ScenarioDefinition.MatchRules);
            }
        }

        private void HandleSelectionChanged(MonoBehaviour selectedObject)
        {
            // Any other kind of selection keeps the previously selected section.
            if(selectedObject is Aircraft)
            {
                _selectedSection = (selectedObject as Aircraft).info.section;
                _deploymentUI.SetSelectedSection(_selectedSection);
            }
        }
    }
}
