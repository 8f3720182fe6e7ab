/*
 * Mirrors a TMP_Dropdown's expanded state onto two GameObjects. Update polls IsExpanded every
 * frame into IsDropdownOpen, and its setter swaps the objects only when the value changes, so
 * SetActive is not called on every frame.
 */
using TMPro;
using UnityEngine;

public class DropdownVisualChanger : MonoBehaviour
{
    private TMP_Dropdown dropdownComponent;

    [SerializeField] private GameObject activeOnSelected;
    [SerializeField] private GameObject activeOnDeselected;

    private bool isDropdownOpen;
    public bool IsDropdownOpen
    {
        get
        {
            return isDropdownOpen;
        }
        set
        {
            if(isDropdownOpen != value)
            {
                ChangeVisuals(value);
            }
            isDropdownOpen = value;
        }
    }

    private void Awake()
    {
        dropdownComponent = GetComponent<TMP_Dropdown>();
        // Matches the starting closed state, since isDropdownOpen starts false and the setter only
        // reacts once the value turns true.
        ShowInactive();
    }

    private void Update()
    {
        IsDropdownOpen = dropdownComponent.IsExpanded;
    }

    private void ChangeVisuals(bool isOpen)
    {
        if (isOpen)
        {
            ShowActive();
            return;
        }
        ShowInactive();
    }

    public void ShowActive()
    {
        activeOnSelected.SetActive(true);
        activeOnDeselected.SetActive(false);
    }
    public void ShowInactive()
    {
        activeOnSelected.SetActive(false);
        activeOnDeselected.SetActive(true);
    }
}
