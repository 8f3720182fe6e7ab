/*
 * Runs the multiplayer match browser. On enable it either asks the player to log in or connects to
 * the lobby, then copies the lobby's received rooms into spawned entry rows keyed by room key.
 * Picking a row makes it the selection that Connect acts on, going through a password modal when
 * the room needs one before asking NetServerManager to join. Hosting, quick match and joining all
 * call TransitionFromMatchBrowserToScrambleSquadrons on success, and failures show in the shared
 * error modal. _blockerObject is raised whenever a modal opens and lowered as each flow finishes
 * or is cancelled.
 */
using System.Collections.Generic;
using Torletro.RoutingServer;
using Torletro.PlayerLogin;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyreNor
{
    public class MultiplayerMenu : MonoBehaviour
    {
        /// <summary>
        /// OnEnable reads this and then clears it, so a message stored here before the menu opens
        /// is shown once in the error modal.
        /// </summary>
        public static string ErrorMessageOnEnable = "";

        /// <summary>
        /// Sits behind the modals. Each modal flow turns it on when opening, and the success,
        /// cancel or error-dismiss paths turn it off.
        /// </summary>
        [SerializeField] private GameObject _blockerObject;

        /// <summary>
        /// Used as a template: clones are created under its parent and then activated, so the
        /// prefab object itself is not a list row.
        /// </summary>
        [SerializeField] private GameObject _roomEntryPrefab;
        [SerializeField] private Button _connectButton;

        [Header("Log In Modal")] 
            [SerializeField] private GameObject _logInModal;
                [SerializeField] private TMP_InputField _loginNameField;
                [SerializeField] private TMP_InputField _loginPasswordField;
                
        [Header("Host Modal")] 
            [SerializeField] private GameObject _hostMatchModal;
                [SerializeField] private TMP_InputField _hostModalMatchNameField;
                [SerializeField] private Toggle _hostModalPasswordProtectToggle;
                [SerializeField] private TMP_InputField _hostModalPasswordField;

        [Header("Enter Password Modal")] 
            [SerializeField] private GameObject _passwordModal;
                [SerializeField] private TMP_InputField _passwordModalPasswordField;

        [Header("Connecting Modal")] 
            [SerializeField] private GameObject _connectingModal;

        [Header("Error Modal")] 
            [SerializeField] private GameObject _errorModal;
                [SerializeField] private TextMeshProUGUI _errorModalMessage;
        
        [Header("Quick Match")] 
            [SerializeField] private GameObject _quickMatchModal;
                [SerializeField] private Button _quickMatchCancelButton;
        
        [Header("Misc")]
            [SerializeField] private List<Button> _disableWhenDisconenectedButtons;

        /// <summary>
        /// Rows use the same int keys as NetServerManager.Instance.ReceivedRooms, so a later update
        /// refreshes an existing row instead of spawning another.
        /// </summary>
        private Dictionary<int, MultiplayerMenuRoomEntry> _spawnedRoomEntries = new Dictionary<int, MultiplayerMenuRoomEntry>();
        /// <summary>
        /// Set through SelectRoom from a row's callback. Update enables the connect button only
        /// while this is non-null.
        /// </summary>
        private MultiplayerMenuRoomEntry _selectedRoom = null;

        /// <summary>
        /// Shared success path for joining and hosting: it hands over to ScrambleServerManager and
        /// hides the blocker and the connecting modal.
        /// </summary>
        public void TransitionFromMatchBrowserToScrambleSquadrons()
        {
            ScrambleServerManager.Instance.TransitionFromMatchBrowserToScrambleSquadrons();
            _blockerObject.SetActive(false);
            _connectingModal.SetActive(false);
        }

        private void JoinRoom(MultiplayerMenuRoomEntry selectedRoom, string password)
        {
            // Reached when the password modal's okay runs with no selection. The connecting modal
            // may already be showing, so it is hidden before the error appears.
            if (selectedRoom == null)
            {
                _connectingModal.SetActive(false);
                _errorModal.SetActive(true);
                _errorModalMessage.text = "Selected match no longer available.";
                return;
            }
            
            // Joins by the host ID stored on the row's room. Rooms without protection are joined
            // with an empty password.
            NetServerManager.Instance.JoinRoom(selectedRoom._room._hostID, password, (joinSuccess, details) =>
            {
                // On failure the server's details text becomes the error message. The blocker
                // stays up under the error modal until HandleErrorModalOkay runs.
                if (joinSuccess == false)
                {
                    _errorModal.SetActive(true);
                    _errorModalMessage.text = details;
                    _connectingModal.SetActive(false);
                    return;
                }
               
                TransitionFromMatchBrowserToScrambleSquadrons();
            });
        }

        private void Update()
        {
            _connectButton.interactable = _selectedRoom != null;

            // Polled every frame because the cancel availability comes from NetServerManager and
            // no event for it is used here.
            if (_quickMatchModal.activeInHierarchy)
            {
                //assumes NetServerManager exists
                _quickMatchCancelButton.interactable = NetServerManager.Instance.CanCancelQuickMatch();
            }
        }

        private void OnEnable()
        {
            // Destroys rows left from a previous enable before the update handler is subscribed,
            // so the list is rebuilt from the current room set.
            ClearServerList();
            
            //assumes NetServerManager exists
            NetServerManager.Instance.ReceivedRoomsUpdated += UpdateServerList;
           
            //player login
            if (PlayerIdentityManager.Instance.HasLoggedIn)
            {
                StartNetConnection();
            }
            else
            {
                _logInModal.SetActive(true);
                _loginNameField.text = "";
                _loginPasswordField.text = "";
                _blockerObject.SetActive(true);
            }

            // Checked after the login branch, so the error modal stacks over either the login
            // modal or the lobby view.
            if (string.IsNullOrEmpty(ErrorMessageOnEnable) == false)
            {
                _errorModalMessage.text = ErrorMessageOnEnable;
                ErrorMessageOnEnable = "";
                _errorModal.SetActive(true);
                _blockerObject.SetActive(true);
            }
        }

        /// <summary>
        /// Buttons in _disableWhenDisconenectedButtons stay non-interactable until the lobby is
        /// reached. When already connected, the list is filled at once instead of waiting for a
        /// callback.
        /// </summary>
        private void StartNetConnection()
        {
            if (NetServerManager.Instance.IsConnectedToLobby)
            {
                foreach (var button in _disableWhenDisconenectedButtons)
                {
                    button.interactable = true;
                }
                UpdateServerList();
            }
            else
            {
                foreach (var button in _disableWhenDisconenectedButtons)
                {
                    button.interactable = false;
                }
                
                NetServerManager.Instance.ConnectToLobbyHelper(() =>
                {
                    UnityEngine.Debug.Log("Connected to lobby");
                    UpdateServerList();

                    foreach(var button in _disableWhenDisconenectedButtons)
                    {
                        // The connect callback can arrive after some buttons have been destroyed,
                        // and Unity's null check skips those.
                        if(button != null)
                        {
						    button.interactable = true;	
                        }
                    }
                });
            }
        }

        private void OnDisable()
        {
            // Matches the subscription in OnEnable, so a disabled menu stops rebuilding rows.
            NetServerManager.Instance.ReceivedRoomsUpdated -= UpdateServerList;
        }

        private void ClearServerList()
        {
            foreach (var room in _spawnedRoomEntries)
            {
                Destroy(room.Value.gameObject);
            }
            _spawnedRoomEntries.Clear();
        }

        /// <summary>
        /// A room gets a row only if it is not a quick match and its _appVersion equals
        /// Application.version. Skipped rooms have no key in _spawnedRoomEntries, so they are
        /// tested again on every update.
        /// </summary>
        private void UpdateServerList()
        {
            Dictionary<int, NetRoom> receivedRooms = NetServerManager.Instance.ReceivedRooms;

            foreach (var room in receivedRooms)
            {
                if (_spawnedRoomEntries.ContainsKey(room.Key))
                {
                    _spawnedRoomEntries[room.Key].UpdateInfo(room.Value);
                }
                else
                {
                    //new room created
                    //ignore quick matches
                    //ignore rooms with different app version
                    if (room.Value._isQuickMatch == false && Application.version == room.Value._appVersion) 
                    {
                        GameObject g = Instantiate(_roomEntryPrefab, _roomEntryPrefab.transform.parent, false);
                        g.SetActive(true);
                        int roomKey = room.Key;
                        MultiplayerMenuRoomEntry roomEntry = g.GetComponent<MultiplayerMenuRoomEntry>();
                        // The callback captures this row, so pressing it passes the right entry to
                        // SelectRoom.
                        roomEntry.InitializeInfo(room.Value, () => SelectRoom(roomEntry));
                        _spawnedRoomEntries.Add(roomKey, roomEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the previous row to its normal colour before storing the new one.
        /// MultiplayerMenuRoomEntry.Select runs this callback before painting itself, so selecting
        /// the same row again still leaves it highlighted.
        /// </summary>
        public void SelectRoom(MultiplayerMenuRoomEntry roomToSelect)
        {
            if (_selectedRoom != null)
            {
                _selectedRoom.Deselect();
            }

            _selectedRoom = roomToSelect;
        }
    
        public void HandleExitMenuButton()
        {
            // Disconnects from the lobby before loading the main menu screen.
            NetServerManager.Instance.DoDisconnect();
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MainMenu);
        }

        public void HandleQuickMatchButton()
        {
            _quickMatchModal.SetActive(true);
            _blockerObject.SetActive(true);
            
            // On success only the blocker is dropped. On failure the blocker stays under the error
            // modal, and the server text is shown on a second line in parentheses.
            ScrambleServerManager.Instance.QuickMatchHelper((success, message) =>
            {
                _quickMatchModal.SetActive(false);

                if (success)
                {
                    _blockerObject.SetActive(false);
                    return;
                }

                _errorModal.SetActive(true);
                _errorModalMessage.text = "Matchmaking failed\n(" + message + ")";
            });
        }

        /// <summary>
        /// Fields are reset each time, so a previous attempt's name, password and toggle do not
        /// carry over.
        /// </summary>
        public void HandleHostMatchButton()
        {
            _hostMatchModal.SetActive(true);
            _hostModalMatchNameField.text = "";
            _hostModalPasswordField.text = "";
            _hostModalPasswordProtectToggle.isOn = false;
            _blockerObject.SetActive(true);
        }

        public void HandleConnectButton()
        {
            if (_selectedRoom == null)
            {
                return;
            }
            
            _blockerObject.SetActive(true);
            
            // For protected rooms the join waits for HandlePasswordModalOkay. Other rooms are
            // joined at once with an empty password.
            if (_selectedRoom._room._isPasswordProtected)
            {
                _passwordModal.SetActive(true);
                _passwordModalPasswordField.text = "";
            }
            else
            {
                _connectingModal.SetActive(true);
                JoinRoom(_selectedRoom, "");
            }
        }

        public void HandleLogInButton()
        {
            // The login modal is hidden right after the request is sent. The failure callback
            // reopens it with an error on top, and the success callback drops the blocker and
            // starts the lobby connection.
            PlayerIdentityManager.Instance.DoLogin(_loginNameField.text, _loginPasswordField.text, () =>
            {
                _blockerObject.SetActive(false);
                StartNetConnection();
            }, () =>
            {
                _errorModalMessage.text = "Log in error";
                _errorModal.SetActive(true);
                _logInModal.SetActive(true);
            });
            
            _logInModal.SetActive(false);
        }

        public void HandleCancelLogInButton()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MainMenu);
        }

        /// <summary>
        /// An empty entry is ignored and the modal stays open, so this handler does not join with
        /// an empty password.
        /// </summary>
        public void HandlePasswordModalOkay()
        {
            string passwordInput = _passwordModalPasswordField.text;

            if (string.IsNullOrEmpty(passwordInput) == false)
            {
                _passwordModal.SetActive(false);
                _connectingModal.SetActive(true);

                JoinRoom(_selectedRoom, passwordInput);
            }
        }

        public void HandlePasswordModalCancel()
        {
            _passwordModal.SetActive(false);
            // Also hides the error modal and drops the blocker, returning straight to the room
            // list.
            _errorModal.SetActive(false);
            _blockerObject.SetActive(false);
        }

        public void HandleQuickMatchCancelButton()
        {
            _quickMatchModal.SetActive(false);
            _blockerObject.SetActive(false);
            // Hides the modal before asking NetServerManager to cancel. While the modal is
            // showing, Update keeps the cancel button disabled whenever CanCancelQuickMatch
            // returns false.
            NetServerManager.Instance.CancelQuickMatch();
        }

        /// <summary>
        /// A password is sent only when the toggle is on and the field has text, so a ticked toggle
        /// with an empty field hosts an open room. When the name field is empty, the name falls
        /// back to the local player's display name followed by "'s room". The blocker stays raised
        /// until the host callback transitions away.
        /// </summary>
        public void HandleHostModalStartButton()
        {
            string hostRoomPassword = "";
            
            if (_hostModalPasswordProtectToggle.isOn && string.IsNullOrEmpty(_hostModalPasswordField.text) == false)
            {
                hostRoomPassword = _hostModalPasswordField.text;
            }

            string hostRoomName = NetServerManager.Instance.LocalPlayer().DisplayName + "'s room";

            if (string.IsNullOrEmpty(_hostModalMatchNameField.text) == false)
            {
                 hostRoomName = _hostModalMatchNameField.text;
            }
            
            _hostMatchModal.SetActive(false);

            NetServerManager.Instance.HostRoomHelper(() =>
            {
                TransitionFromMatchBrowserToScrambleSquadrons();
            }, hostRoomName, hostRoomPassword, false); //quick matches created in a different manager
        }

        public void HandleHostModalCancelButton()
        {
            _blockerObject.SetActive(false);
            _hostMatchModal.SetActive(false);
        }

        public void HandleErrorModalOkay()
        {
            // Keeps the blocker raised when the error came from a failed login, because the login
            // modal is still open beneath it.
            _blockerObject.SetActive(_logInModal.activeSelf);
            _errorModal.SetActive(false);
        }

        public void HandleConnectingModalCancel()
        {
            // Cancels the pending join before hiding the connecting modal and the blocker.
            NetServerManager.Instance.CancelJoinRoom();
            _blockerObject.SetActive(false);
            _connectingModal.SetActive(false);
        }
    }
}
