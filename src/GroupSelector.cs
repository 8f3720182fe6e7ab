using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

//
// Dynamically sized panel and groups in Unity UI
//
// This is one part of the whole system.
// It basically toggles the whole group_panel parent object on and off
//

public class GroupSelector : MonoBehaviour
{

    [SerializeField]
    private GameObject groupPanel;

    /// <summary>
    /// The panel must have a GroupPanelAnimator, or GetComponent returns null here.
    /// </summary>
    public void ToggleGroup()
    {
        if(groupPanel != null)
        {
            groupPanel.GetComponent<GroupPanelAnimator>().AnimateToggle();
        }
        else
        {
            Debug.Log("GroupSelector: GroupPanel not set on GroupSelector");
        }
    }

    void Start()
    {
        if(groupPanel == null)
        {
            Debug.Log("GroupSelector: GroupPanel not set on GroupSelector");
        }
    }
}
