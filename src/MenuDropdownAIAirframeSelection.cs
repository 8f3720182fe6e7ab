/*
 * Each time the attached TMP dropdown changes, stores the chosen option index as the plane type in
 * the global game settings' map config.
 */
using CyreNor;
using UnityEngine;
using UnityEngine.UI;
using FMOD.Studio;
using FMODUnity;
using TMPro;

public class MenuDropdownAIAirframeSelection : MonoBehaviour
{
    TMP_Dropdown dropdownCmp;

    void Start()
    {
        dropdownCmp = GetComponent<TMP_Dropdown>();

        dropdownCmp.onValueChanged.AddListener(SetAIAirframes);
    }

    void SetAIAirframes(int selectedIndex)
    {
        ScrambleEngineManager.GameSettings.mapConfig.lwPlaneType = selectedIndex;
    }
}
