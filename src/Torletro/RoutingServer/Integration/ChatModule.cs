/*
 * Shows the active room's chat as spawned text lines and sends the local player's messages. On
 * enable it destroys earlier lines, replays the room's stored messages and subscribes to
 * ChatMessageAdded; on disable it unsubscribes. Pressing Return with text in the field, or calling
 * SubmitChatMessage from the UI, sends the text to the server and also adds it to the local room.
 */
using System.Collections.Generic;
using Torletro.RoutingServer.Integration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Torletro.RoutingServer.Integration
{
    public class ChatModule : MonoBehaviour
    {
        // Private Fields: /////////////////////////////////////////////////////////

        List<TextMeshProUGUI> _spawnedChatMessages = new List<TextMeshProUGUI>();

        // Public Fields: //////////////////////////////////////////////////////////

        public TextMeshProUGUI _chatTextPrefab;
        public TMP_InputField _chatInputField;

        // MonoBehaviours: /////////////////////////////////////////////////////////

        void OnEnable()
        {
            // The replay below re-spawns every stored message on each enable, so old lines must go
            // first or they would appear twice.
            ClearChat();

            NetRoom activeRoom = NetServerManager.Instance.ActiveRoom;

            // With no active room, nothing is shown and no handler is subscribed.
            if (activeRoom != null)
            {
                foreach (NetRoom.ChatMessage message in activeRoom.ChatMessages)
                {
                    HandleChatMessage(message);
                }

                NetServerManager.Instance.ActiveRoom.ChatMessageAdded += HandleChatMessage;
            }
        }

        //--------------------------------------------------------------------------

        void OnDisable()
        {
            if (NetServerManager.Instance.ActiveRoom != null)
            {
                NetServerManager.Instance.ActiveRoom.ChatMessageAdded -= HandleChatMessage;
            }
        }

        //--------------------------------------------------------------------------

        void ClearChat()
        {
            foreach(TextMeshProUGUI chatMessage in _spawnedChatMessages)
            {
                GameObject.Destroy(chatMessage.gameObject);
            }

            _spawnedChatMessages.Clear();
        }

        //--------------------------------------------------------------------------

        void Update()
        {
            // Return sends only when the field holds text, so an empty field never submits this
            // way.
            if (!string.IsNullOrEmpty(_chatInputField.text) && Input.GetKeyDown(KeyCode.Return))
            {
                SubmitChatMessage();
            }
        }

        //##########################################################################

        public void SubmitChatMessage()
        {
            string chatMessage = _chatInputField.text;
            // Keeps focus in the field so the player can type the next message right away.
            _chatInputField.Select();
            _chatInputField.text = "";

            NetServerManager.Instance.SendRoomChatMessage(chatMessage);

            if (NetServerManager.Instance.ActiveRoom != null)
            {
                // Adds the message to the local room under the local player's id, separately from
                // sending it to the server.
                NetServerManager.Instance.ActiveRoom.AddChatMessage(NetServerManager.Instance.LocalPlayer()._id, chatMessage);
            }
        }

        //--------------------------------------------------------------------------

        void HandleChatMessage(NetRoom.ChatMessage message)
        {
            // Each line is a clone of the template placed under the template's own parent; the
            // false keeps the template's local layout values instead of its world position.
            GameObject spawnedObj = GameObject.Instantiate(_chatTextPrefab.gameObject, _chatTextPrefab.transform.parent, false);
            // Activated so the template itself can stay inactive and hidden.
            spawnedObj.SetActive(true);

            TextMeshProUGUI spawnedTextComponent = spawnedObj.GetComponent<TextMeshProUGUI>();
            // Formats a line as "[sender] text".
            spawnedTextComponent.text = "[" + message.sender.DisplayName + "] " + message.message;
            _spawnedChatMessages.Add(spawnedTextComponent);
        }
    }
}
