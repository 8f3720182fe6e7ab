/*
 * On click, waits the configured delay, then fires the serialized OnClickEvents and switches the
 * panel controller to modeToSwitchTo.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MenuMatchSetupButton : MonoBehaviour
{
    [SerializeField] private UnityEvent OnClickEvents;
    [SerializeField] private GameObject parentPanelToActivate;
    [SerializeField] private float delay;
    [SerializeField] private MenuMatchSetupParentPanelController panelController;
    [SerializeField] private MenuMatchSetupParentPanelController.MenuMode modeToSwitchTo;

    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        // Invoke finds Clicked by its name string, so renaming that method stops the delayed call
        // without a compile error.
        Invoke("Clicked", delay);
    }

    private void Clicked()
    {
        OnClickEvents.Invoke();
        SwitchPanel();
    }

    private void SwitchPanel()
    {
        panelController.ChangeMenuMode(modeToSwitchTo);
    }
}
