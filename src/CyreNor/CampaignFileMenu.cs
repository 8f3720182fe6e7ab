using CyreNor;
using UnityEngine;

namespace CyreNor
{
/// <summary>
/// Holds methods for behaviour on the main menu camapign files button
/// </summary>
public class CampaignFileMenu : ScrambleMenu
{
    // Serialized fields
    [SerializeField] private GameObject _campaignCreatedContainer;
    [SerializeField] private GameObject _startCampaignButton;
    [SerializeField] private CampaignCreationPilotDisplay _creationPilotDisplay;
    [SerializeField] private GameObject _campaignInfoContainer;
    [SerializeField] private GameObject _continueOrRestartContainer;

    /// <summary>
    /// Opens with the continue-or-restart choice showing and the start button and campaign info
    /// hidden until one is picked.
    /// </summary>
    public override void Activate(System.Action OnComplete = null)
    {
        base.Activate(OnComplete);
        // Must be run since this will always be inactive to begin with
        _campaignCreatedContainer.SetActive(true);
        _startCampaignButton.SetActive(false);
        _campaignInfoContainer.SetActive(false);
        _continueOrRestartContainer.SetActive(true);
    }

    /// <summary>
    /// Tied to main menu Continue button
    /// </summary>
    public void HandleContinueButton()
    {
        _startCampaignButton.SetActive(true);
        _campaignInfoContainer.SetActive(true);
        _continueOrRestartContainer.SetActive(false);
    }

    /// <summary>
    /// Tied to main menu Restart button
    /// </summary>
    public void HandleGenerateCampaignButton()
    {
        // Saved squadron files are deleted before the in-memory squadrons and roster are cleared,
        // so nothing old can be reloaded.
        DataManager.DeleteAllSquadronFiles();
        PersistentSingleton<SquadronManager>.Instance.ClearSquadrons();
        PersistentSingleton<SquadronManager>.Instance.ClearCurrentPilotRoster();

        // New pilots are created only after the roster is cleared, and the display is rebuilt
        // afterwards so it shows them.
        PersistentSingleton<SquadronManager>.Instance.CreatePilotsForCurrentSquadron();
        SquadronLeaderManager.ClearData();

        _creationPilotDisplay.RecreateEntries();
        
        // Leaves the menu in the same state as the Continue button.
        _startCampaignButton.SetActive(true);
        _campaignInfoContainer.SetActive(true);
        _continueOrRestartContainer.SetActive(false);
    }

    /// <summary>
    /// Tied to main menu Start Campaign button
    /// </summary>
    public void HandleStartCampaignButton()
    {
        Call_SquadronManagement();
    }
}
}
