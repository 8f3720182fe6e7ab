/*
 * Shows either the selected aircraft or the aircraft it is targeting, in an aircraft info panel
 * and a pilot panel. UpdateRenderers, an override of the base UI object, picks which one by
 * comparing the selected aircraft's air force with that of the local player's first section. It
 * passes the result to both panels, then shows or hides the panel objects. _selectedAircraft and
 * _state_Hiding are inherited. Start clears the target so the panels begin empty.
 */
using UnityEngine;
using CyreNor;
using System.Collections.Generic;

public class TargetInfoPanel : UIBaseObject
{
    #region Object references
    [SerializeField]
    private List<GameObject> _ref_miscGraphics;
    [SerializeField]
    private PilotPanel _pilotPanel;

    [Header("Object References")]
    public AircraftInfoPanel aircraftInfoPanel;
    public GameObject TargetPlanePanel;
    public GameObject NoTargetTextGob;
    #endregion

    #region Options
    [SerializeField]
    private bool _opt_renderEnemyAircraft = true;
    [Header("Options")]
    [SerializeField]
    private bool _opt_hidePilotPanel;
    [SerializeField]
    private bool _opt_showLWAircraft;
    [SerializeField]
    private bool _opt_showRAFAircraft;
    #endregion

    private Aircraft _currentlySelectedAircraft;
    private Aircraft _currentlyRenderedTarget;

    protected bool _changeActiveTarget;

    protected override void Start()
    {
        base.Start();
        ClearTarget();
    }

    private void SetTarget(Aircraft target)
    {
        _currentlyRenderedTarget = target;
        // Both panels are given the same aircraft, which may be null.
        aircraftInfoPanel.SetDisplayAircraft(_currentlyRenderedTarget);
        _pilotPanel.SetAircraft(_currentlyRenderedTarget);
    }

    private void ClearTarget()
    {
        SetTarget(null);
    }

    public override void UpdateRenderers()
    {
        Aircraft target = null;

        var localPlayerManager = ScrambleEngineManager.PlayerModel.MainPlayer();
        AirForceType localPlayerAF = AirForceType.Unknown;
        // With no sections the local air force stays Unknown.
        if (localPlayerManager.MySections.Count > 0)
            localPlayerAF = localPlayerManager.MySections[0]._AirForce;

        AirForceType selectedAF = AirForceType.Unknown;

        if (_selectedAircraft != null)
            selectedAF = _selectedAircraft.info.airForce;

        // With the option on, selecting an enemy shows that enemy, and selecting a friendly shows
        // the friendly's MyTarget. With it off, this is reversed. With nothing selected, both
        // choices are null.
        if (_opt_renderEnemyAircraft)
        {
            target = (selectedAF != localPlayerAF) ? _selectedAircraft : EnemyTarget;
        }
        else
        {
            target = (selectedAF == localPlayerAF) ? _selectedAircraft : EnemyTarget;
        }

        SetTarget(target);

        // ShowMe is called here only when a target exists, so its no-target branch isn't reached
        // from this path.
        if (!_state_Hiding && _currentlyRenderedTarget != null)
            ShowMe();
        else
            HideMe();
    }

    protected Aircraft EnemyTarget
    {
        get
        {
            Aircraft enemy = null;
            if (_selectedAircraft != null)
                enemy = _selectedAircraft.MyTarget;
            // Null when nothing is selected or the selected aircraft has no target.
            return enemy;
        }
    }

    private void HideMe()
    {
        TargetPlanePanel.SetActive(false);

        // NoTargetTextGob is optional and null-checked, but the other references are used without
        // checks.
        if (NoTargetTextGob != null)
            NoTargetTextGob.SetActive(false);

        _pilotPanel.gameObject.SetActive(false);

        foreach (GameObject go in _ref_miscGraphics)
            go.SetActive(false);
    }

    private void ShowMe()
    {
        if (_currentlyRenderedTarget == null)
        {
            if (NoTargetTextGob != null)
                NoTargetTextGob.SetActive(true);
            TargetPlanePanel.SetActive(false);
            _pilotPanel.gameObject.SetActive(false);
        }
        else
        {
            TargetPlanePanel.SetActive(true);
            if (NoTargetTextGob != null)
                NoTargetTextGob.SetActive(false);
            // The pilot panel can be hidden by option even while a target is shown.
            if (_opt_hidePilotPanel)
                _pilotPanel.gameObject.SetActive(false);
            else
                _pilotPanel.gameObject.SetActive(true);
        }

        foreach (GameObject go in _ref_miscGraphics)
            go.SetActive(true);
    }
}
