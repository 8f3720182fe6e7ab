/*
 * Shows one player's row. The name is set once in Initialize.
 */
using Torletro.RoutingServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuPlayerDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI playerNameText;
    [SerializeField] private Toggle isReadyToggle;
    [SerializeField] private Shapes.Rectangle playerSectionColor;
    public bool isReady;
    public NetPlayer player;

    /// <summary>
    /// UpdateInfo refreshes the ready toggle from isReady and fetches the row colour from the
    /// squadrons manager by player id. Callers can change isReady and call it again.
    /// </summary>
    public void UpdateInfo()
    {
        isReadyToggle.isOn = isReady;
        playerSectionColor.Color = MenuScrambledSquadronsManager.Instance.GetColorFromPlayer(player._id);
    }

    public void Initialize(NetPlayer netPlayer, bool isReady)
    {
        player = netPlayer;
        playerNameText.text = netPlayer.DisplayName;
        this.isReady = isReady;
        UpdateInfo();
    }
}
