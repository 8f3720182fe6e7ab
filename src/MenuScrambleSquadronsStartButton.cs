/*
 * Drives the start and ready button of the squadrons menu. A host, or a player with no active
 * room, toggles their own ready state and starts the game on click. A client in a room instead
 * flips a local ready flag, has the menu manager toggle its own and the per-player ready status,
 * and swaps the label. The label names the action the next click takes, so it reads NOT READY
 * while ready.
 */
using CyreNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuScrambleSquadronsStartButton : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI tmproText;

    private Button buttonComponent;

    private bool isReady = false;
    void OnEnable()
    {
        // The listener is added only on the first enable, so re-enabling doesn't register
        // ButtonBehaviour twice.
        if (!buttonComponent)
        {
            buttonComponent = GetComponent<Button>();
            buttonComponent.onClick.AddListener(ButtonBehaviour);
        }
        if (ScrambleServerManager.Instance.ActiveRoom != null && !ScrambleServerManager.Instance.IsHost())
        {
            // Only the local flag and label are reset here; nothing is sent to the menu manager.
            isReady = false;

            tmproText.text = "READY";
        }
    }

    private void ButtonBehaviour()
    {
        if (ScrambleServerManager.Instance.IsHost() || ScrambleServerManager.Instance.ActiveRoom == null)
        {
            MenuScrambledSquadronsManager.Instance.ToggleSelfReady();
            MenuScrambledSquadronsManager.Instance.StartGame();
        }
        else
        {
            isReady = !isReady;
            SetReadyState(isReady);
        }
    }

    public void SetReadyState(bool state)
    {
        isReady = state;
        // Both manager calls toggle rather than set, so calling this with an unchanged state still
        // flips them.
        MenuScrambledSquadronsManager.Instance.ToggleSelfReady();
        MenuScrambledSquadronsManager.Instance.TogglePlayerReadyStatus(ScrambleServerManager.Instance.LocalPlayer()._id);

        if (isReady)
        {
            tmproText.text = "NOT READY";
        } else
        {
            tmproText.text = "READY";
        }
    }
}
