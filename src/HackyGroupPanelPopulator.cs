/*
 * Fills squadron badges on two sets of faction buttons. When an aircraft is selected, it shows one
 * layout per faction. Start writes the first section's squadron ID of each air force into the
 * first text component under each of that side's buttons, then subscribes to selection changes.
 */
using CyreNor;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class HackyGroupPanelPopulator : MonoBehaviour
{
    public List<GameObject> RAFButtons;
    public List<GameObject> LWButtons;
    public GameObject RAFFactionIconGob, LWFactionIconGob;

    List<TextMeshProUGUI> RAFBadgeTexts, LWBadgeTexts;

    private void Start()
    {
        RAFBadgeTexts = new List<TextMeshProUGUI>();
        LWBadgeTexts = new List<TextMeshProUGUI>();
        foreach (var button in RAFButtons)
        {
            TextMeshProUGUI badge = button.GetComponentInChildren<TextMeshProUGUI>();
            RAFBadgeTexts.Add(badge);
        }
        foreach (var button in LWButtons)
        {
            TextMeshProUGUI badge = button.GetComponentInChildren<TextMeshProUGUI>();
            LWBadgeTexts.Add(badge);
        }
        foreach (TextMeshProUGUI text in LWBadgeTexts)
        {
            // Needs at least one section in each air force's section list.
            text.text = Airspace.Instance()._Luftwaffe._Sections[0]._SquadronID;
        }
        foreach (TextMeshProUGUI text in RAFBadgeTexts)
        {
            text.text = Airspace.Instance()._RoyalAirForce._Sections[0]._SquadronID;
        }

        SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;
    }

    private void OnDestroy() {
        SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
    }

    private void HandleSelectedObjectChanged(MonoBehaviour newlySelectedObject) {
        if (newlySelectedObject is Aircraft) {
            SetAircraft(newlySelectedObject as Aircraft);
        }
    }

    private void SetAircraft(Aircraft aircraft)
    {
        // Both button lists need at least three entries. Air forces other than these two change
        // nothing.
        switch (aircraft.info.airForce)
        {
            case AirForceType.RoyalAirForce:
                // The selected side shows only its first button, the other side shows its second
                // and third, and the other side's faction icon is moved to the first sibling
                // position.
                RAFButtons[0].SetActive(true);
                RAFButtons[1].SetActive(false);
                RAFButtons[2].SetActive(false);
                LWButtons[0].SetActive(false);
                LWButtons[1].SetActive(true);
                LWButtons[2].SetActive(true);
                LWFactionIconGob.transform.SetAsFirstSibling();
                break;

            case AirForceType.Luftwaffe:
                RAFButtons[0].SetActive(false);
                RAFButtons[1].SetActive(true);
                RAFButtons[2].SetActive(true);
                LWButtons[0].SetActive(true);
                LWButtons[1].SetActive(false);
                LWButtons[2].SetActive(false);
                RAFFactionIconGob.transform.SetAsFirstSibling();
                break;
        }
    }
}
