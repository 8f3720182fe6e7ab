/*
 * Shows and hides the manual panel by switching its container and canvas group together, and
 * points menu navigation at the manual's page list entries.
 */
using CyreNor.Manual;
using UnityEngine;

namespace CyreNor
{
/// <summary>
/// Container for the in-game manual menu. 
/// </summary>
public class InGameManualMenu : ScrambleMenuBase
{
    [SerializeField] GameObject _manualContainer;
    [SerializeField] CanvasGroup _manualCanvasGroup;
    [SerializeField] CyreNor.Manual.InGameManual _inGameManual;

    /// <summary>
    /// Activate manual menu
    /// </summary>
    public override void Activate(System.Action OnComplete = null)
    {
        // The panel is made visible, interactive and able to catch clicks before the base
        // activation runs.
        _manualContainer.SetActive(true);
        _manualCanvasGroup.interactable = true;
        _manualCanvasGroup.alpha = 1f;
        _manualCanvasGroup.blocksRaycasts = true;
        
        base.Activate(OnComplete);
    }

    public override void Deactivate(System.Action OnComplete = null)
    {
        // Deactivation is the exact reverse: the container is hidden and the canvas group made
        // transparent and non-interactive before the base call.
        _manualContainer.SetActive(false);
        _manualCanvasGroup.interactable = false;
        _manualCanvasGroup.alpha = 0;
        _manualCanvasGroup.blocksRaycasts = false;

        base.Deactivate(OnComplete);
    }
    /// <returns>The first entry of the manual page list</returns>
    public override GameObject GetFirstSelectableUIGameObject()
    {
        // Needs at least one manual entry; entry 0 is the default focus.
        return _inGameManual.ManualEntries[0].SinglePlayerScreenListEntry.gameObject;
    }

    public override GameObject GetCurrentSelectedUIGameObject()
    {
        // Focus goes to the first entry marked as chosen, and falls back to the base choice when
        // none is.
        foreach (ManualPageListEntry entry in _inGameManual.ManualEntries)
        {
            if (entry.IsChosen)
            {
                return entry.SinglePlayerScreenListEntry.gameObject;
            }
        }

        return base.GetCurrentSelectedUIGameObject();
    }
}
}
