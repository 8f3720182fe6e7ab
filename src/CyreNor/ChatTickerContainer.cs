/*
 * Shows room chat messages on a ticker and lets the local player type and send chat while in a
 * lobby or multiplayer match. Incoming messages arrive through the NetRoom.OnChatMessageAdded
 * event and are forwarded to ScrambleServerManager's ticker, coloured by sender. Update polls
 * input every frame. The active state of _textInputContainer serves as the open/closed flag that
 * ToggleInputOn, ToggleInputOff and SubmitText share. Opening the box also unmasks the ticker and
 * lifts it above the box, and closing reverses both.
 */
using Torletro.RoutingServer;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace CyreNor
{
    public class ChatTickerContainer : MonoBehaviour
    {
        [SerializeField] private RectMask2D _mask;
        [SerializeField] private RectTransform _textInputContainer;
        [SerializeField] private RectTransform _ticker;
        [SerializeField] private TMP_InputField _inputField;

        private void Start()
        {
            // Subscribing here and unsubscribing in OnDestroy stops the static event from calling
            // into a destroyed component.
            NetRoom.OnChatMessageAdded += HandleChatMessageAdded;
        }

        private void OnDestroy()
        {
            NetRoom.OnChatMessageAdded -= HandleChatMessageAdded;
        }

        private void HandleChatMessageAdded(NetRoom.ChatMessage chatMessage){
            Color color = Color.yellow;
            // The sender is matched against the local player by _id. A match is drawn cyan and
            // anything else yellow, on a line of the form "[DisplayName] message".
            if(chatMessage.sender._id == ScrambleServerManager.Instance.LocalPlayer()._id){
                color = Color.cyan;
            }
            ScrambleServerManager.Instance.WriteMessageToTicker("[" + chatMessage.sender.DisplayName + "] " + chatMessage.message, color);
        }

        private void Update()
        {
            // Outside a lobby or match, no key is read, so the box keeps whatever open or closed
            // state it had.
            if(ScrambleServerManager.Instance.IsConnectedToLobby || ScrambleServerManager.Instance.IsInMultiplayerMatch()){
                // The pause action only opens the box when it is closed. Because of the else-if,
                // the submit and auto-close checks do not also run on the frame that opens it.
                if (BrInput.Player.GetButtonDown((int)InputConsts.Actions.AdminPauseGame) && !_textInputContainer.gameObject.activeInHierarchy)
                {
                    ToggleInputOn();
                }
                else if(_textInputContainer.gameObject.activeInHierarchy)
                {
                    if(BrInput.Player.GetButtonDown((int)InputConsts.Actions.SubmitField)){
                        SubmitText();
                    }

                    // The box closes on its own only when it has lost focus and is empty.
                    // Unfocused text that has been typed keeps it open.
                    if(!_inputField.isFocused && string.IsNullOrEmpty(_inputField.text)){
                        ToggleInputOff();
                    }
                }
            }
        }

        private void ToggleInputOn()
        {
            _textInputContainer.gameObject.SetActive(true);
            _inputField.text = "";

            // Setting the selected object, faking a pointer click and calling Select together put
            // keyboard focus in the field, so typing goes straight in.
            EventSystem.current.SetSelectedGameObject(_inputField.gameObject);
            _inputField.OnPointerClick(null);
            _inputField.Select();

            // The mask is turned off and the ticker is raised by the box height so it stays
            // visible above the input. For example, a height of 40 moves the ticker to y 40.
            // ToggleInputOff restores the mask and y 0.
            _mask.enabled = false;
            _ticker.anchoredPosition = new Vector2(0, _textInputContainer.sizeDelta.y);
        }
        
        private void ToggleInputOff(){
            EventSystem.current.SetSelectedGameObject(null);
            _inputField.DeactivateInputField(true);

            _textInputContainer.gameObject.SetActive(false);

            _mask.enabled = true;
            _ticker.anchoredPosition = new Vector2(0, 0);
        }

        public void SubmitText()
        {
            // The text is read before the field is cleared, because clearing first would send an
            // empty string.
            string text = _inputField.text;
            _inputField.Select();
            _inputField.text = "";

            // Empty text sends nothing but still closes the box. Otherwise the text goes to the
            // server and is also added to the active room under the local player's id, when a room
            // exists.
            if(!string.IsNullOrEmpty(text)){
                NetServerManager.Instance.SendRoomChatMessage(text);

                if(NetServerManager.Instance.ActiveRoom != null){
                    NetServerManager.Instance.ActiveRoom.AddChatMessage(NetServerManager.Instance.LocalPlayer()._id, text);
                }
            }

            ToggleInputOff();
        }
    }
}
