/*
 * Binds three input fields to the current scenario's match rules. On enable it fills them from the
 * scenario and makes them editable only for the host or when offline. When an edit ends, the
 * host's text is parsed as an integer and stored in MatchRules. When online, the rules are then
 * sent through the server manager. Text that does not parse is replaced with the stored value.
 */
using CyreNor;
using Torletro.RoutingServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuMatchRulesSetter : MonoBehaviour
{
    [SerializeField] private TMP_InputField turnCountInput;
    [SerializeField] private TMP_InputField reviewPhaseTimerLimitInput;
    [SerializeField] private TMP_InputField planningPhaseTimerLimitInput;

    void Start()
    {
        turnCountInput.onEndEdit.AddListener(ValidateAndSetTurnCount);
        reviewPhaseTimerLimitInput.onEndEdit.AddListener(ValidateAndSetReviewPhaseTimeLimit);
        planningPhaseTimerLimitInput.onEndEdit.AddListener(ValidateAndSetPlanningPhaseTimeLimit);
    }

    private void OnEnable()
    {
        // If no scenario is selected, SetRulesValues returns early and the fields keep their
        // previous text.
        SetRulesValues();

        bool isHost = PlayerIsHost();
        turnCountInput.interactable = isHost;
        planningPhaseTimerLimitInput.interactable = isHost;
        reviewPhaseTimerLimitInput.interactable = isHost;
    }

    public void SetRulesValues()
    {
        if (MenuScrambledSquadronsManager.Instance.Scenario == null) return;
        turnCountInput.text = MenuScrambledSquadronsManager.Instance.Scenario.MatchRules.TurnCount.ToString();
        planningPhaseTimerLimitInput.text = MenuScrambledSquadronsManager.Instance.Scenario.MatchRules.PlanningSeconds.ToString();
        reviewPhaseTimerLimitInput.text = MenuScrambledSquadronsManager.Instance.Scenario.MatchRules.ReviewSeconds.ToString();
    }

    private void ValidateAndSetPlanningPhaseTimeLimit(string planningTimeLimit)
    {
        if (PlayerIsHost())
        {
            // TryParse fails on empty or non-numeric text and on values outside int range. Any
            // integer passes, including zero and negatives. Typing "abc" puts back the stored
            // value.
            if (int.TryParse(planningTimeLimit, out int result))
            {
                MenuScrambledSquadronsManager.Instance.Scenario.MatchRules.PlanningSeconds = result;
                SendMatchRules();
            }
            else
            {
                planningPhaseTimerLimitInput.text = MenuScrambledSquadronsManager.Instance.Scenario.MatchRules.PlanningSeconds.ToString();
            }
        }
    }

    private void ValidateAndSetReviewPhaseTimeLimit(string reviewTimeLimit)
    {
        if (PlayerIsHost())
        {
            if (int.TryParse(reviewTimeLimit, out int result))
            {
                MenuScrambledSquadronsManager.Instance.Scenario.MatchRules.ReviewSeconds = result;
                SendMatchRules();
            }
            else
            {
                reviewPhaseTimerLimitInput.text = MenuScrambledSquadronsManager.Instance.Scenario.MatchRules.ReviewSeconds.ToString();
            }
        }
    }

    private void ValidateAndSetTurnCount(string turnCount)
    {
        if (PlayerIsHost())
        {
            if (int.TryParse(turnCount, out int result))
            {
                MenuScrambledSquadronsManager.Instance.Scenario.MatchRules.TurnCount = result;
                SendMatchRules();
            }
            else
            {
                turnCountInput.text = MenuScrambledSquadronsManager.Instance.Scenario.MatchRules.TurnCount.ToString();
            }
        }
    }

    /// <summary>
    /// True when offline (no active room) or when online as host. An online non-host gets false, so
    /// its edits are ignored.
    /// </summary>
    private bool PlayerIsHost()
    {
        return ScrambleServerManager.Instance.ActiveRoom != null && ScrambleServerManager.Instance.IsHost() || ScrambleServerManager.Instance.ActiveRoom == null;
    }

    public void SendMatchRules()
    {
        // Offline, changes stay in the local scenario and nothing is sent.
        if (ScrambleServerManager.Instance.ActiveRoom == null) return;
        ScrambleServerManager.Instance.SendMatchRules(MenuScrambledSquadronsManager.Instance.Scenario.MatchRules);
    }
}
