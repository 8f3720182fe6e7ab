/*
 * Runs the in-room lobby screen after a match is joined or hosted. The host picks a scenario in
 * the selection widget, previews it on the map and confirms it, which passes it to
 * MultiplayerScenarioDefinition. Updates arriving through OnScenarioDefinitionUpdated fill the map
 * and enable the ready/start button. The host's start and leave actions can go through a shared
 * warning window whose okay action is held in _onWarningOkay. If the active room becomes null, the
 * screen returns to the server browser.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Torletro.RoutingServer;

using TMPro;

namespace CyreNor
{
    
    public class MultiplayerRoomMenu : MonoBehaviour
    {
        /// <summary>
        /// Covers the whole screen. StartGame turns its interaction off, and OnEnable and Leave
        /// turn it back on.
        /// </summary>
        [SerializeField] private CanvasGroup _omniCanvasGroup;

        [SerializeField] private MultiplayerRoomMap _map;

        [Space(10)]
        [Header("Ready/Start Button and Host Warnings")]
        
        [SerializeField] private Button _readyStartButton;
        [SerializeField] private TextMeshProUGUI _readyStartButtonText;

        [SerializeField] private GameObject _warningWindow;
        [SerializeField] private TextMeshProUGUI _warningWindowText;
        [SerializeField] private TextMeshProUGUI _warningWindowOkayText;
        [SerializeField] private TextMeshProUGUI _warningWindowCancelText;

        /// <summary>
        /// Set just before the warning window is shown, and cleared after okay or cancel.
        /// </summary>
        private Action _onWarningOkay;

        #region Scenario selection and set up
        
        [Space(10)]
        [Header("Host Select Scenario")]
        [SerializeField] private ScenarioSelectionWidget _scenarioSelectionWidget;
        [SerializeField] private CanvasGroup _selectionWidgetCanvasGroup;
        [SerializeField] private Button _mapPanelScenarioSelectConfirmButton;
        [SerializeField] private GameObject _mapPanelHostSelectScenarioInstructionText;

        /// <summary>
        /// The host's previewed choice, which is sent to others only when the confirm button is
        /// pressed.
        /// </summary>
        private ScenarioDefinition _hostSelectedScenario;

        [Space(10)]
        [Header("Client Select Scenario")]
        [SerializeField] private GameObject _mapPanelWaitForHostText;
        
        #endregion

        #region Unity messages

        /// <summary>
        /// Subscribed in Awake rather than OnEnable, so scenario and room updates keep arriving
        /// while the screen is hidden. SetMapScenarioSelected itself ignores them while inactive.
        /// </summary>
        private void Awake()
        {
            MultiplayerScenarioDefinitionWrapper.OnScenarioDefinitionUpdated += SetMapScenarioSelected;
            
            ScrambleServerManager.Instance.ActiveRoomUpdated += HandleActiveRoomUpdated;
            _scenarioSelectionWidget.OnScenarioSelected += HandleScenarioSelectionChanged;
        }

        private void OnDestroy()
        {
            MultiplayerScenarioDefinitionWrapper.OnScenarioDefinitionUpdated -= SetMapScenarioSelected;

            ScrambleServerManager.Instance.ActiveRoomUpdated -= HandleActiveRoomUpdated;
        }

        private void OnEnable()
        {            
            _omniCanvasGroup.interactable = true;

            // Stays off until SetMapScenarioSelected receives a non-null scenario.
            _readyStartButton.interactable = false;

            if(NetServerManager.IsHosting)
            {
                _readyStartButtonText.text = "Start Match!";
            }
            else
            {
                _readyStartButtonText.text = "Ready Up!";
            }
            
            // Host path: the picker starts interactable with confirm off, and the early return
            // skips the client setup below.
            if (ScrambleServerManager.Instance.IsHost())
            {
                _scenarioSelectionWidget.gameObject.SetActive(true);
                _mapPanelScenarioSelectConfirmButton.gameObject.SetActive(true);
                _mapPanelScenarioSelectConfirmButton.interactable = false;
                _selectionWidgetCanvasGroup.interactable = true;
                _mapPanelHostSelectScenarioInstructionText.SetActive(true);
                
                _mapPanelWaitForHostText.gameObject.SetActive(false);
                return;
            }

            //host already selected a scenario before client entered the room
            if (ScrambleServerManager.MultiplayerScenarioDefinition.ScenarioDefinition != null)
            {
                // Catches up on a scenario set while this screen was inactive, since
                // SetMapScenarioSelected ignores updates then. activeInHierarchy is true inside
                // OnEnable, so this call takes effect.
                SetMapScenarioSelected(ScrambleServerManager.MultiplayerScenarioDefinition.ScenarioDefinition);
            }
            else
            {
                _scenarioSelectionWidget.gameObject.SetActive(false);
                
                _mapPanelHostSelectScenarioInstructionText.SetActive(false);
                _mapPanelWaitForHostText.gameObject.SetActive(true);
            }
        }

        #endregion

        #region Leaving messages

        public void HandleLeaveButton()
        {
            // The warning appears only when hosting with more than one connected player. Otherwise
            // the player leaves straight away.
            if (NetServerManager.IsHosting && ScrambleServerManager.Instance.ActiveRoom._connectedPlayers.Count > 1)
            {
                _warningWindowText.text = "Leave room? Leaving the room will close the room for all players.";
                _onWarningOkay = () =>
                {
                    Leave();
                };

                _warningWindow.SetActive(true);
            }
            else
            {
                Leave();
            }
        }

        private void Leave()
        {
            // Restores interaction in case StartGame had disabled it, then leaves the room and
            // returns to the server browser.
            _omniCanvasGroup.interactable = true;
            ScrambleServerManager.Instance.LeaveRoom();
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MultiplayerServerBrowser);
        }

        private void HandleActiveRoomUpdated()
        {
            //might have been kicked from room
            if (ScrambleServerManager.Instance.ActiveRoom == null)
            {
                // A null active room after an update means this player is no longer in a room, so
                // the screen closes itself.
                Leave();
            }
        }
        
        #endregion
        
        #region Start match 
        
        /// <summary>
        /// The host compares connected players with scenario sections. With 2 players and 4
        /// sections it warns that bots fill the empty sections; with 5 players and 4 sections it
        /// warns about spectators; equal counts start at once. The host branch reads the scenario's
        /// sections, and ready/start is only made interactable once a non-null scenario arrives.
        /// Clients only toggle their ready state.
        /// </summary>
        public void HandleReadyButtonPressed()
        {
            if (NetServerManager.IsHosting)
            {
                int numConnectedPlayers = ScrambleServerManager.Instance.ActiveRoom._connectedPlayers.Count;
                int numSectionsInScenario = ScrambleServerManager.MultiplayerScenarioDefinition.ScenarioDefinition.Sections.Count;

                if (numConnectedPlayers < numSectionsInScenario)
                {
                    _warningWindowText.text = "Not enough players to fill sections. Empty sections will be played by bots.";
                    _onWarningOkay = () =>
                    {
                        StartGame();
                    };
                    _warningWindow.SetActive(true);
                }
                else if (numConnectedPlayers > numSectionsInScenario)
                {
                    _warningWindowText.text = "Not enough sections for all players. Some players will be forced to spectate.";
                    _onWarningOkay = () =>
                    {
                        StartGame();
                    };
                    _warningWindow.SetActive(true);
                }
                else
                {
                    StartGame();
                }
            }
            else
            {
                ScrambleServerManager.Instance.SendTogglePlayerReadyStatus();
            }
        }

        private void StartGame()
        {
            // Blocks further clicks once the start request is sent. Leave turns interaction back
            // on.
            _omniCanvasGroup.interactable = false;
            ScrambleServerManager.Instance.StartGame();
        }
        #endregion

        #region Warning handling
        public void HandleWarningOkayButton()
        {
            _warningWindow.SetActive(false);

            if (_onWarningOkay != null)
            {
                _onWarningOkay();
            }
            // Cleared after running, so a later okay press without a new warning does nothing.
            _onWarningOkay = null;
        }

        public void HandleWarningCancelButton()
        {
            _warningWindow.SetActive(false);
            _onWarningOkay = null;
        }
        
        #endregion
        
        #region Select scenario relateds
        /// <summary>
        /// Preview on the host only; nothing is sent until confirm. A null selection clears the map
        /// and disables confirm, so confirm can only be pressed with a scenario chosen.
        /// </summary>
        private void HandleScenarioSelectionChanged(ScenarioDefinition scenarioDefinition)
        {
            if (scenarioDefinition == null)
            {
                _hostSelectedScenario = null;

                _map.DepopulateMap();
                _mapPanelScenarioSelectConfirmButton.interactable = false;
            }
            else
            {
                _hostSelectedScenario = scenarioDefinition;

                _map.PopulateMapFromScenarioDefinition(_hostSelectedScenario);
                _mapPanelScenarioSelectConfirmButton.interactable = true;
            }
        }
        
        /// <summary>
        /// SetScenarioForAllPlayers sends this choice to everyone. The widget stays
        /// non-interactable until the host's picker is shown again.
        /// </summary>
        public void HandleScenarioSelectConfirmButton()
        {
            //lock down the scenario selection after locking it in so nobody can mistakenly click around
            _selectionWidgetCanvasGroup.interactable = false;
            _mapPanelScenarioSelectConfirmButton.interactable = false;
            // _hostSelectedScenario is non-null here, because the confirm button is made
            // interactable only when a non-null scenario was selected.
            ScrambleServerManager.MultiplayerScenarioDefinition.SetScenarioForAllPlayers(_hostSelectedScenario);
        }
        
        private void SetMapScenarioSelected(ScenarioDefinition scenarioDefinition)
        {
            // Updates arriving while the screen is hidden are dropped. OnEnable reads the current
            // scenario again for clients.
            if (this.gameObject.activeInHierarchy == false)
            {
                return;
            }
            
            // Passing null clears the map, because PopulateMapFromScenarioDefinition depopulates
            // before checking for null.
            _map.PopulateMapFromScenarioDefinition(scenarioDefinition);
            
            if (scenarioDefinition == null)
            {
                _readyStartButton.interactable = false;
               
                // When the scenario is cleared, the host gets the picker back in an interactable
                // state and clients go back to the waiting text.
                if (NetServerManager.IsHosting)
                {
                    _scenarioSelectionWidget.gameObject.SetActive(true);
                    _selectionWidgetCanvasGroup.interactable = true;
                    _mapPanelScenarioSelectConfirmButton.gameObject.SetActive(true);
                    _mapPanelWaitForHostText.gameObject.SetActive(false);
                    _mapPanelHostSelectScenarioInstructionText.gameObject.SetActive(true);
                }
                else
                {
                    _scenarioSelectionWidget.gameObject.SetActive(false);
                    _mapPanelScenarioSelectConfirmButton.gameObject.SetActive(false);
                    _mapPanelWaitForHostText.gameObject.SetActive(true);
                    _mapPanelHostSelectScenarioInstructionText.gameObject.SetActive(false);
                }
            }
            else
            {
                // With a scenario set, all selection UI is hidden for host and clients alike, and
                // ready/start becomes pressable.
                _scenarioSelectionWidget.gameObject.SetActive(false);
                _mapPanelScenarioSelectConfirmButton.gameObject.SetActive(false);
                _mapPanelWaitForHostText.gameObject.SetActive(false);
                _mapPanelHostSelectScenarioInstructionText.gameObject.SetActive(false);

                _readyStartButton.interactable = true;
            }
        }
        #endregion
    }
}
