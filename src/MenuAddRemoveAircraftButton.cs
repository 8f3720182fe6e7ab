/*
 * Drives the single button that moves the selected aircraft between the available list and the
 * chosen scrambled squadron. While enabled it listens to the manager's plane-changed event and
 * switches the label, chevron direction and chevron shader flag between add and remove mode. A
 * click then calls the manager's move method for the current mode. Adding is refused without
 * feedback when the section is full or its air force does not match the current squadron's.
 */
using System;
using CyreNor;
using UnityEngine;
using UnityEngine.UI;


public class MenuAddRemoveAircraftButton : MonoBehaviour
{
    public static Action<int, int> OnPlaneRemoved;

    [SerializeField]
    private string addPlaneText = "Add aircraft";

    [SerializeField]
    private string removePlaneText = "Remove aircraft";

    private bool isEnabled = false;
    private bool isAvailableSectionSelected = true; // changes the actions of the button and the text based on which section the player has selected

    // variable accessed externally when the player moves a plane into the available tray with the remove button
    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
        // Enabling restores full alpha and disabling makes the image fully transparent, keeping
        // its RGB; both need Start to have cached the image, button and text.
        set
        {
            // if we're enabling the button
            if (value)
            {
                imageComponent.color = new Color(imageComponent.color.r, imageComponent.color.g, imageComponent.color.b, 1);
                buttonComponent.interactable = true;
                buttonText.gameObject.SetActive(true);
            }
            // if we're disabling the button
            else
            {
                imageComponent.color = new Color(imageComponent.color.r, imageComponent.color.g, imageComponent.color.b, 0);
                buttonComponent.interactable = false;
                buttonText.gameObject.SetActive(false);
            }

            isEnabled = value;
        }
    }

    public Image ChevronsImage;

    // for text and colour setting
    private Image imageComponent;
    private Button buttonComponent;
    private TMPro.TextMeshProUGUI buttonText;


    private void OnEnable()
    {
        // Subscribed only while enabled, so a disabled button does not react to plane changes.
        MenuScrambledSquadronsManager.OnPlaneChanged += TextAndChevronSetter;
    }

    private void OnDisable()
    {
        MenuScrambledSquadronsManager.OnPlaneChanged -= TextAndChevronSetter;
    }

    void Start()
    {
        imageComponent = GetComponent<Image>();
        buttonComponent = GetComponent<Button>();
        // The label must be on the first child.
        buttonText = transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>();
        buttonComponent.onClick.AddListener(ButtonBehavior);
    }

    private void ButtonBehavior()
    {
        if (isAvailableSectionSelected)
        {
            TryAddSelectedPlaneToScrambled();
        }
        else
        {
            RemoveSelectedPlaneFromScrambled();
        }
    }

    public void TextAndChevronSetter()
    {
        // The event can arrive before Start has cached the label, so the label is looked up here
        // as well.
        if (!buttonText)
        {
            buttonText = transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>();
        }

        // The mode follows the selected aircraft: one that is already scrambled puts the button in
        // remove mode.
        isAvailableSectionSelected = !MenuScrambledSquadronsManager.Instance.SelectedButton.IsScrambled;

        if (isAvailableSectionSelected)
        {
            buttonText.text = addPlaneText;
            ChevronsImage.rectTransform.localScale = Vector3.one;
            ChevronsImage.material.SetInt("_isAdding", 1);
        }
        else
        {
            buttonText.text = removePlaneText;
            // A negative x scale mirrors the chevrons so they point the other way for removal.
            ChevronsImage.rectTransform.localScale = new Vector3(-1, 1, 1);
            ChevronsImage.material.SetInt("_isAdding", 0);
        }
    }

    private void TryAddSelectedPlaneToScrambled()
    {
        // only move the button if we're not overflowing the section and the airforces are matching
        if (MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton.AssociatedSquadron.SquadronAircraft.Count < MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton.Section.PlaneSlots.Count && (SquadronManager.Instance.CurrentSquadron.IsRAF == (MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton.Section.Airforce == AirForceType.RoyalAirForce)))
        {
            MenuScrambledSquadronsManager.Instance.MoveSelectedPlaneButtonToScrambled();
        }
    }

    private void RemoveSelectedPlaneFromScrambled()
    {
        // Removal goes through without any checks.
        MenuScrambledSquadronsManager.Instance.MoveSelectedPlaneButtonToAvailable();
    }
}
