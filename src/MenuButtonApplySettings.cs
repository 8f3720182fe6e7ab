/*
 * Turns clicks on the attached Button into the static OnApplySettings action, so listeners react
 * without a reference to this button.
 */
using CyreNor;
using System;
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonApplySettings : MonoBehaviour
{
    Button buttonComponent;

    public static Action OnApplySettings;

    void Awake()
    {
        buttonComponent = GetComponent<Button>();
    }

    void Start()
    {
        buttonComponent.onClick.AddListener(ApplySettingsEvent);
    }

    public void ApplySettingsEvent()
    {
        OnApplySettings?.Invoke();
    }
}
