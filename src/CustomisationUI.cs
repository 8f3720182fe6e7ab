/*
 * Runs a camouflage editor panel for the aircraft currently chosen in the menu. It builds colour
 * dropdowns from a fixed palette and copies the active SimpleCustomisationManager's settings into
 * the input fields and dropdowns. While the custom-camo toggle is on, it writes the field values
 * back into that manager every frame. OnEnable initialises the panel once, subscribes to plane
 * changes and loads the UI, and loading always ends by switching the toggle on so that Update
 * starts applying. Presets are snapped to the palette before loading, and saving goes through
 * SetUpMenu and the squadron manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomisationUI : MonoBehaviour
{
    /// <summary>
    /// When on, Update copies every UI value into the active manager each frame. When off, custom
    /// camo is switched off on the manager.
    /// </summary>
    public Toggle UseCustomCamo;

    /// <summary>
    /// The palette. Each entry becomes a one-pixel sprite option, and presets are snapped to these
    /// entries.
    /// </summary>
    public List<Color> allowedColors;

    /// <summary>
    /// Indexed 0 to 4 as CustomColor01 to CustomColor05, so the list needs at least five dropdowns
    /// in that order.
    /// </summary>
    public List<TMP_Dropdown> customColorDropdowns;

    public InputField Camo_X_ProjectectionOffset_X;
    public InputField Camo_X_ProjectectionOffset_Y;

    public InputField Camo_Y_ProjectectionOffset_X;
    public InputField Camo_Y_ProjectectionOffset_Y;

    public InputField Camo_Z_ProjectectionOffset_X;
    public InputField Camo_Z_ProjectectionOffset_Y;


    public InputField Camo_Scale_X;
    public InputField Camo_Scale_Y;
    public InputField Camo_Scale_Z;

    public InputField Camo_Angle_X;
    public InputField Camo_Angle_Y;
    public InputField Camo_Angle_Z;

    public InputField Camo_NoiseScale_X;
    public InputField Camo_NoiseScale_Y;
    public InputField Camo_NoiseScale_Z;

    public InputField Camo_NoiseBlur_X;
    public InputField Camo_NoiseBlur_Y;
    public InputField Camo_NoiseBlur_Z;

    public TMP_Dropdown Camo_X_ProjectionTypeDropdown;
    public TMP_Dropdown Camo_Y_ProjectionTypeDropdown;
    public TMP_Dropdown Camo_Z_ProjectionTypeDropdown;

    public Toggle UseSingleProjectionToggle;
    public TMP_Dropdown SingleProjectionToUseDropdown;



    /// <summary>
    /// Filled in Initialize with one option per palette colour, in palette order, so an option
    /// index equals a palette index.
    /// </summary>
    [HideInInspector] public List<TMP_Dropdown.OptionData> items;
    public GameObject AircraftModelContainerGob;

    public List<SimpleCustomisationManager> CustomManagers;
    /// <summary>
    /// The manager being edited. It is replaced on enable and whenever OnPlaneChanged fires.
    /// </summary>
    public SimpleCustomisationManager _activeCustomManager;

    /// <summary>
    /// Captured in Initialize so ResetPositions can put the panel back.
    /// </summary>
    private Vector3 _origPosition;
    /// <summary>
    /// This is captured in Initialize, so ResetPositions moves the aircraft container back to
    /// where it started.
    /// </summary>
    private Vector3 _origAircraftContainerPosition;

    public TMP_Dropdown CustomPresetsDropdown;
    /// <summary>
    /// Each entry's position matches its option in CustomPresetsDropdown, because Initialize adds
    /// the options in list order and LoadPreset indexes this list by the dropdown value.
    /// </summary>
    public List<CustomPaintjobSO> customCamoPresets;

    /// <summary>
    /// Looked up with FindObjectOfType on the first enable and cached after that.
    /// </summary>
    private SetUpMenu setUpMenu;

    /// <summary>
    /// Guards Initialize so it runs once; a second run would append the palette options to items
    /// again.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Turns each palette colour into a 1x1 texture and sprite and labels the option with its index
    /// and RGBA hex, for example "Color0, (FF0000FF)" for opaque red. It then gives every colour
    /// dropdown the same option list and fills the preset dropdown with the preset names.
    /// </summary>
    private void Initialize()
    {
        initialized = true;
        _origPosition = transform.position;
        _origAircraftContainerPosition = AircraftModelContainerGob.transform.position;

        for (var i = 0; i < allowedColors.Count; i++)
        {
            var tex2d = new Texture2D(1, 1);
            tex2d.SetPixel(0, 0, allowedColors[i]);
            tex2d.Apply();

            var pixelSprite = Sprite.Create(tex2d, new Rect(0f, 0f, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f),
                100);
            var data = new TMP_Dropdown.OptionData($"Color{i}, ({ColorUtility.ToHtmlStringRGBA(allowedColors[i])})",
                pixelSprite);
            items.Add(data);
        }

        for (var j = 0; j < customColorDropdowns.Count; j++)
        {
            customColorDropdowns[j].ClearOptions();
            customColorDropdowns[j].AddOptions(items);
            // Appends the 1-based dropdown number to the first TMP_Text found under that dropdown,
            // so the third dropdown gets "3".
            customColorDropdowns[j].GetComponentInChildren<TMP_Text>().text += $"{j + 1}";
        }

        CustomPresetsDropdown.ClearOptions();
        var presetItems = new List<TMP_Dropdown.OptionData>();
        for (var i = 0; i < customCamoPresets.Count; i++)
        {
            var data = new TMP_Dropdown.OptionData(string.Format(customCamoPresets[i].data.PresetName));
            presetItems.Add(data);
        }

        CustomPresetsDropdown.AddOptions(presetItems);
    }

    /// <summary>
    /// Initialize must run before SetUIFromActiveCustomManager, because dropdown values are set by
    /// palette index and need the options to exist. The manager and SetUpMenu are both given a
    /// reference back to this panel.
    /// </summary>
    private void OnEnable()
    {
        if (!initialized) Initialize();
        // Removed again in OnDisable, so repeated enabling leaves one subscription.
        MenuScrambledSquadronsManager.OnPlaneChanged += SetCustmisablePlaneReference;
        _activeCustomManager = MenuScrambledSquadronsManager.Instance.ActiveAircraft;
        _activeCustomManager.customisationUI = this;

        if (!setUpMenu) setUpMenu = FindObjectOfType<SetUpMenu>();
        setUpMenu.customisationUI = this;
        // Prepares the camo instance for the current squadron's side before the UI is loaded.
        setUpMenu.CreateCustomCamoInstance(SquadronManager.Instance.CurrentSquadron.IsRAF);

        SetUIFromActiveCustomManager();
    }

    /// <summary>
    /// Handler for OnPlaneChanged. It switches to the newly active aircraft's manager and reloads
    /// the UI from it.
    /// </summary>
    private void SetCustmisablePlaneReference()
    {
        _activeCustomManager = MenuScrambledSquadronsManager.Instance.ActiveAircraft;
        SetUIFromActiveCustomManager();
    }

    private void OnDisable()
    {
        MenuScrambledSquadronsManager.OnPlaneChanged -= SetCustmisablePlaneReference;
    }


    /// <summary>
    /// Shifts the panel 400 units along world x, so each call moves it further. The aircraft
    /// container, by contrast, is set to the absolute position (0, 0, -20). ResetPositions undoes
    /// both moves.
    /// </summary>
    public void OffsetLeft()
    {
        var newPos = transform.position;
        newPos.x += 400;
        transform.position = newPos;

        var newPos2 = new Vector3(0, 0, -20);
        AircraftModelContainerGob.transform.position = newPos2;
    }

    /// <summary>
    /// Mirror of OffsetLeft that moves the panel 400 units the other way; the container is placed
    /// at the same fixed point.
    /// </summary>
    public void OffsetRight()
    {
        var newPos = transform.position;
        newPos.x -= 400;
        transform.position = newPos;

        var newPos2 = new Vector3(0, 0, -20);
        AircraftModelContainerGob.transform.position = newPos2;
    }

    public void ResetPositions()
    {
        transform.position = _origPosition;
        AircraftModelContainerGob.transform.position = _origAircraftContainerPosition;
    }

    /// <summary>
    /// In the off branch, DisableCustomCamo runs only while the manager still has useCustomCamo
    /// set. After switching off it therefore runs once, not every frame.
    /// </summary>
    private void Update()
    {
        if (UseCustomCamo.isOn)
        {
            ApplySettings();
        }
        else if (_activeCustomManager && _activeCustomManager.useCustomCamo)
        {
            DisableCustomCamo();
        }
    }

    private void DisableCustomCamo()
    {
        _activeCustomManager.useCustomCamo = false;
        _activeCustomManager.useLiveUpdate = false;
        _activeCustomManager.UpdateRends();
    }

    /// <summary>
    /// Replaces the field text with delta as given, without raising the field's change events. The
    /// current value is not read.
    /// </summary>
    public void IncrementInputField(InputField inputField, float delta)
    {
        inputField.SetTextWithoutNotify(delta.ToString());
    }

    /// <summary>
    /// The toggle is turned off here and back on at the end of SetUIFromActiveCustomManager in the
    /// same call, so Update next applies the freshly loaded values.
    /// </summary>
    public void LoadPreset()
    {
        var selectedPreset = customCamoPresets[CustomPresetsDropdown.value];
        UseCustomCamo.isOn = false;
        var validatedPreset = ValidateColors(selectedPreset);
        _activeCustomManager.LoadCustomPreset(validatedPreset.data);
        SetUIFromActiveCustomManager();
    }

    /// <summary>
    /// Rewrites the preset's own data in place and returns the same object. Any of the five colours
    /// not found in the palette by Color equality is replaced by the first palette entry within
    /// tolerance; if there is none, it falls back to allowedColors[0]. For example, (0.505, 0.2,
    /// 0.2) against a palette entry of (0.5, 0.2, 0.2) differs by 0.005 on red, so it is snapped to
    /// that entry.
    /// </summary>
    private CustomPaintjobSO ValidateColors(CustomPaintjobSO presetToValidate)
    {
        var colors = new List<Color>();
        colors.Add(presetToValidate.data.CustomColor01);
        colors.Add(presetToValidate.data.CustomColor02);
        colors.Add(presetToValidate.data.CustomColor03);
        colors.Add(presetToValidate.data.CustomColor04);
        colors.Add(presetToValidate.data.CustomColor05);

        for (var i = 0; i < colors.Count; i++)
        {
            if (!allowedColors.Contains(colors[i]))
            {
                var closestAllowedColorIndex = IndexOfAllowedColor(colors[i]);
                if (closestAllowedColorIndex != -1)
                {
                    colors[i] = allowedColors[closestAllowedColorIndex];
                }
                else
                {
                    colors[i] = allowedColors[0];
                }
            }
        }

        presetToValidate.data.CustomColor01 = colors[0];
        presetToValidate.data.CustomColor02 = colors[1];
        presetToValidate.data.CustomColor03 = colors[2];
        presetToValidate.data.CustomColor04 = colors[3];
        presetToValidate.data.CustomColor05 = colors[4];

        return presetToValidate;
    }


    /// <summary>
    /// Colour dropdowns take the palette index of each manager colour, and this is -1 when no entry
    /// matches.
    /// </summary>
    private void SetUIFromActiveCustomManager()
    {
        customColorDropdowns[0].value = IndexOfAllowedColor(_activeCustomManager.CustomColor01);
        customColorDropdowns[1].value = IndexOfAllowedColor(_activeCustomManager.CustomColor02);
        customColorDropdowns[2].value = IndexOfAllowedColor(_activeCustomManager.CustomColor03);
        customColorDropdowns[3].value = IndexOfAllowedColor(_activeCustomManager.CustomColor04);
        customColorDropdowns[4].value = IndexOfAllowedColor(_activeCustomManager.CustomColor05);

        // Values are written with the current culture's ToString, which matches the float.Parse
        // calls in ApplySettings.
        Camo_X_ProjectectionOffset_X.text = _activeCustomManager.CamoOffsetX.x.ToString();
        Camo_X_ProjectectionOffset_Y.text = _activeCustomManager.CamoOffsetX.y.ToString();
        Camo_Y_ProjectectionOffset_X.text = _activeCustomManager.CamoOffsetY.x.ToString();
        Camo_Y_ProjectectionOffset_Y.text = _activeCustomManager.CamoOffsetY.y.ToString();
        Camo_Z_ProjectectionOffset_X.text = _activeCustomManager.CamoOffsetZ.x.ToString();
        Camo_Z_ProjectectionOffset_Y.text = _activeCustomManager.CamoOffsetZ.y.ToString();

        Camo_Scale_X.text = _activeCustomManager.CamoScale.x.ToString();
        Camo_Scale_Y.text = _activeCustomManager.CamoScale.y.ToString();
        Camo_Scale_Z.text = _activeCustomManager.CamoScale.z.ToString();

        Camo_Angle_X.text = _activeCustomManager.CamoAngle.x.ToString();
        Camo_Angle_Y.text = _activeCustomManager.CamoAngle.y.ToString();
        Camo_Angle_Z.text = _activeCustomManager.CamoAngle.z.ToString();

        Camo_NoiseScale_X.text = _activeCustomManager.CamoNoiseScale.x.ToString();
        Camo_NoiseScale_Y.text = _activeCustomManager.CamoNoiseScale.y.ToString();
        Camo_NoiseScale_Z.text = _activeCustomManager.CamoNoiseScale.z.ToString();

        Camo_NoiseBlur_X.text = _activeCustomManager.CamoNoiseBlur.x.ToString();
        Camo_NoiseBlur_Y.text = _activeCustomManager.CamoNoiseBlur.y.ToString();
        Camo_NoiseBlur_Z.text = _activeCustomManager.CamoNoiseBlur.z.ToString();

        // ApplySettings maps indices 0, 1 and 2 to Cells, Patches and Blobs, so the options must
        // be in that order for values to round-trip.
        Camo_X_ProjectionTypeDropdown.value = (int)_activeCustomManager.camoTypeX;
        Camo_Y_ProjectionTypeDropdown.value = (int)_activeCustomManager.camoTypeY;
        Camo_Z_ProjectionTypeDropdown.value = (int)_activeCustomManager.camoTypeZ;

        UseSingleProjectionToggle.isOn = _activeCustomManager.UseSingleDirection;
        SingleProjectionToUseDropdown.value = (int)_activeCustomManager.SingleDirectionToUse;
        
        // From here on, Update pushes the UI back into the manager every frame.
        UseCustomCamo.isOn = true;
    }

    /// <summary>
    /// Called every frame while the toggle is on. Each colour is the first pixel of the sprite on
    /// that dropdown's image.
    /// </summary>
    private void ApplySettings()
    {
        _activeCustomManager.useCustomCamo = true;
        _activeCustomManager.useLiveUpdate = true;

        _activeCustomManager.CustomColor01 =
            customColorDropdowns[0].image.sprite.texture.GetPixel(0, 0);
        _activeCustomManager.CustomColor02 =
            customColorDropdowns[1].image.sprite.texture.GetPixel(0, 0);
        _activeCustomManager.CustomColor03 =
            customColorDropdowns[2].image.sprite.texture.GetPixel(0, 0);
        _activeCustomManager.CustomColor04 =
            customColorDropdowns[3].image.sprite.texture.GetPixel(0, 0);
        _activeCustomManager.CustomColor05 =
            customColorDropdowns[4].image.sprite.texture.GetPixel(0, 0);

        // float.Parse throws on empty or non-numeric text. Assignments made before the failing
        // field stay in place, and everything after it is skipped for that frame.
        _activeCustomManager.CamoOffsetX = new Vector2(float.Parse(Camo_X_ProjectectionOffset_X.text),
            float.Parse(Camo_X_ProjectectionOffset_Y.text));
        _activeCustomManager.CamoOffsetY = new Vector2(float.Parse(Camo_Y_ProjectectionOffset_X.text),
            float.Parse(Camo_Y_ProjectectionOffset_Y.text));
        _activeCustomManager.CamoOffsetZ = new Vector2(float.Parse(Camo_Z_ProjectectionOffset_X.text),
            float.Parse(Camo_Z_ProjectectionOffset_Y.text));


        _activeCustomManager.CamoScale = new Vector3(float.Parse(Camo_Scale_X.text), float.Parse(Camo_Scale_Y.text),
            float.Parse(Camo_Scale_Z.text));

        _activeCustomManager.CamoAngle = new Vector3(float.Parse(Camo_Angle_X.text), float.Parse(Camo_Angle_Y.text),
            float.Parse(Camo_Angle_Z.text));

        _activeCustomManager.CamoNoiseScale = new Vector3(float.Parse(Camo_NoiseScale_X.text),
            float.Parse(Camo_NoiseScale_Y.text),
            float.Parse(Camo_NoiseScale_Z.text));

        _activeCustomManager.CamoNoiseBlur = new Vector3(float.Parse(Camo_NoiseBlur_X.text),
            float.Parse(Camo_NoiseBlur_Y.text),
            float.Parse(Camo_NoiseBlur_Z.text));

        // A dropdown value outside 0 to 2 leaves the manager's previous type unchanged; the same
        // holds for the following switches.
        switch (Camo_X_ProjectionTypeDropdown.value)
        {
            case 0:
                _activeCustomManager.camoTypeX = SimpleCustomisationManager.CamoType.Cells;
                break;
            case 1:
                _activeCustomManager.camoTypeX = SimpleCustomisationManager.CamoType.Patches;
                break;
            case 2:
                _activeCustomManager.camoTypeX = SimpleCustomisationManager.CamoType.Blobs;
                break;
        }

        switch (Camo_Y_ProjectionTypeDropdown.value)
        {
            case 0:
                _activeCustomManager.camoTypeY = SimpleCustomisationManager.CamoType.Cells;
                break;
            case 1:
                _activeCustomManager.camoTypeY = SimpleCustomisationManager.CamoType.Patches;
                break;
            case 2:
                _activeCustomManager.camoTypeY = SimpleCustomisationManager.CamoType.Blobs;
                break;
        }

        switch (Camo_Z_ProjectionTypeDropdown.value)
        {
            case 0:
                _activeCustomManager.camoTypeZ = SimpleCustomisationManager.CamoType.Cells;
                break;
            case 1:
                _activeCustomManager.camoTypeZ = SimpleCustomisationManager.CamoType.Patches;
                break;
            case 2:
                _activeCustomManager.camoTypeZ = SimpleCustomisationManager.CamoType.Blobs;
                break;
        }

        _activeCustomManager.UseSingleDirection = UseSingleProjectionToggle.isOn;
        // Single-direction mode sets BlendSharpness to 0.1; otherwise it is 5.
        _activeCustomManager.BlendSharpness = _activeCustomManager.UseSingleDirection ? 0.1f : 5f;
        switch (SingleProjectionToUseDropdown.value)
        {
            case 0:
                _activeCustomManager.SingleDirectionToUse = SimpleCustomisationManager.SingleDirection.UseX;
                break;
            case 1:
                _activeCustomManager.SingleDirectionToUse = SimpleCustomisationManager.SingleDirection.UseY;
                break;
            case 2:
                _activeCustomManager.SingleDirectionToUse = SimpleCustomisationManager.SingleDirection.UseZ;
                break;
        }
    }


    /// <summary>
    /// Rebuilds the camo instance, then picks the RAF or Lw copy by the squadron's side. It is
    /// stored on the selected aircraft only when the squadron selection came from the player; for
    /// any other origin nothing is saved.
    /// </summary>
    public void SaveCustomCamoInstance()
    {
        setUpMenu.CreateCustomCamoInstance(SquadronManager.Instance.CurrentSquadron.IsRAF);


        var camoToSave = SquadronManager.Instance.CurrentSquadron.IsRAF
            ? setUpMenu.RafCustomCamo
            : setUpMenu.LwCustomCamo;

        if (MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton.origin ==
            MenuScrambledSquadronSelectionButton.SquadronOrigin.Player)

        {
            SquadronManager.Instance.CurrentSquadron.SaveCamoInAircraft(
                MenuScrambledSquadronsManager.Instance.GetSelectedAircraftID(),
                camoToSave);
        }
    }

    /// <summary>
    /// Returns the first palette index whose red, green and blue each differ by less than 0.01,
    /// ignoring alpha, or -1 when none does. For example, 0.995 against 1.0 matches, while 0.98
    /// does not.
    /// </summary>
    private int IndexOfAllowedColor(Color colorToCompare)
    {
        float tolerance = 0.01f;
        for (int i = 0; i < allowedColors.Count; i++)
        {
            if (Mathf.Abs(colorToCompare.r - allowedColors[i].r) < tolerance &&
                Mathf.Abs(colorToCompare.g - allowedColors[i].g) < tolerance &&
                Mathf.Abs(colorToCompare.b - allowedColors[i].b) < tolerance)
            {
                return i;
            }
        }

        return -1;
    }
}
