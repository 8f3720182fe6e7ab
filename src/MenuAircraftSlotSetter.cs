/*
 * Shows one child object per plane slot in the chosen scenario section and hides the rest. It
 * listens for the squadron-selection event only while enabled.
 */
using CyreNor;
using UnityEngine;

public class MenuAircraftSlotSetter : MonoBehaviour
{
    void OnEnable()
    {
        MenuScrambledSquadronsManager.OnSelectedScrambledSquadronChanged += SetNumberOfSlots;
    }

    void OnDisable()
    {
        MenuScrambledSquadronsManager.OnSelectedScrambledSquadronChanged -= SetNumberOfSlots;
    }

    public void SetNumberOfSlots(MenuScrambledSquadronSelectionButton sectionButtonSelected )
    {
        int selectedSectionIndex = sectionButtonSelected.sectionIndex;
        // Slot count comes from the section at the button's index. With 3 slots and 5 children,
        // children 0–2 are shown and 3–4 hidden.
        int numberOfSlots = MenuScrambledSquadronsManager.Instance.Scenario.Sections[selectedSectionIndex].PlaneSlots.Count;
        for (int i = 0; i < transform.childCount; i++)
        {

            if (i < numberOfSlots)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }
}
