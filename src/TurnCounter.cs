/*
 * Shows the current turn and the turn limit as two-digit text, refreshing them when match rules
 * are set or a planning phase starts. Its graphics objects are shown only when UIMaster allows
 * screen UI and the counter is not hidden, rechecked on each UI master update.
 */
using System.Collections.Generic;
using UnityEngine;
using CyreNor.Events;
using CyreNor.UI;
using UnityEngine.UI;
using CyreNor;

public class TurnCounter : MonoBehaviour, UI_Iface
{
    public bool _hiding { get; protected set; }

    public List<GameObject> _ref_graphicsObjects;

    [SerializeField] private Text currTurn;
    [SerializeField] private Text turnLimit;

    void Start()
    {
        SetTurnLimitText();
        UpdateCurrentTurnText();
        EventAggregator.Listen(this, EventDef.MatchRulesSet, SetTurnLimitText);
        EventAggregator.Listen(this, EventDef.PlanningPhaseStarted, UpdateCurrentTurnText);

        EventAggregator.Listen(this, EventDef.UIMasterUpdate, HandleUIMaster);

        DisableMe(); // start off enabled, but become disabled if checks indicate.
    }

    /// <summary>
    /// Stores the flag and re-evaluates visibility at once instead of waiting for the next UIMaster
    /// update.
    /// </summary>
    public void SetHideMe(bool hideMe)
    {
        this._hiding = hideMe;
        HandleUIMaster();
    }

    public void DisableMe()
    {
        foreach (var go in _ref_graphicsObjects)
        {
            go.SetActive(false);
        }
    }

    public void EnableMe()
    {
        foreach (var go in _ref_graphicsObjects)
        {
            go.SetActive(true);
        }
    }

    void HandleUIMaster()
    {
        if (UIMaster.Instance().CheckAllowScreenUI() && !this._hiding)
        {
            EnableMe();
            return;
        }

        DisableMe();
    }

    private void SetTurnLimitText()
    {
        var TurnLimit = 0;

        TurnLimit = ScrambleEngineManager.Get_TurnLimit();

        // Pads single digits, so 7 becomes "07"; a limit of 0 gives "00", which the check below
        // shows as "??".
        if (TurnLimit < 10)
        {
            turnLimit.text = $"0{TurnLimit}";
        }
        else
        {
            turnLimit.text = TurnLimit.ToString();
        }
        
        if(turnLimit.text == "00")
        {
            turnLimit.text = "??";
        }
    }

    private void UpdateCurrentTurnText()
    {
        var turnIndex = SimulationMaster.CurrentTurnInfo.TurnIndex + 1; // accounting for count starting from 0 in code;
        // The "00" format pads to two digits, so TurnIndex 0 displays as "01" and TurnIndex 11 as
        // "12".
        currTurn.text = turnIndex.ToString("00");

    }

}
