/*
 * Represents one pilot trait as a row with upgrade and downgrade buttons that report to the owning
 * selection window and recolor the row. The active flag drives only the ACTIVE/DISABLED label and
 * the background color. OverrideActiveStatus changes that display without telling the window.
 */
using CyreNor;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PilotTraitSelectionButton : MonoBehaviour
{
    [SerializeField] Color _disabledColor;
    [SerializeField] Color _enabledColor;
    [SerializeField] Image _backgroundImage;
    [SerializeField] TextMeshProUGUI _levelText;
    [SerializeField] TextMeshProUGUI _traitNameText;
    [SerializeField] TextMeshProUGUI _traitDescriptionText;
    [SerializeField] Button _upgradeTraitButton;
    [SerializeField] Button _downgradeTraitButton;

    PilotTraitSelectionWindow _traitSelectionWindow;
    PilotTraitDefinition _traitDef;
    bool _active = false;

    public PilotTraitDefinition MyTraitDefinition { get { return _traitDef; } }

    public void ActivateTrait()
    {
        _active = true;
        // Clicking upgrade again while already active still calls the window again, because this
        // method does not check the current state.
        _traitSelectionWindow.UpgradeSelectedPilotTrait(_traitDef);
        RefreshIconDisplay();
    }

    public void DisableTrait()
    {
        _active = false;
        _traitSelectionWindow.DowngradeSelectedPilotTrait(_traitDef);
        RefreshIconDisplay();
    }

    /// <summary>
    /// Listeners are added rather than replaced, so each further call on the same button adds
    /// another handler per click. Refreshing before the window is stored is fine because the
    /// display reads only the definition.
    /// </summary>
    public void Initialise(PilotTraitDefinition traitDef, PilotTraitSelectionWindow traitSelectionWindow)
    {
        _active = false;
        _traitDef = traitDef;
        RefreshIconDisplay();
        _traitSelectionWindow = traitSelectionWindow;
        _upgradeTraitButton.onClick.AddListener(ActivateTrait);
        _downgradeTraitButton.onClick.AddListener(DisableTrait);
    }

    public void OverrideActiveStatus(bool activeOverride)
    {
        _active = activeOverride;
        RefreshIconDisplay();
    }

    void RefreshIconDisplay()
    {
        string levelString = "DISABLED";
        Color selectedColor = _disabledColor;

        if (_active)
        {
            levelString = "ACTIVE";
            selectedColor = _enabledColor;
        }

        _levelText.text = $"{levelString}";

        _traitNameText.text = $"{_traitDef.Name}";
        _traitDescriptionText.text = $"{_traitDef.Description}";
        _backgroundImage.color = selectedColor;
    }
}
