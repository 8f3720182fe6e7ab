/*
 * Fills the map's filter dropdown with three options and turns each pick into a map filter: 0
 * shows all, 1 only the current squadron's airforce, 2 only the other one, and other values are
 * ignored. The option order in FilterOptions must match these indexes.
 */
namespace CyreNor
{
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;

    public class MenuDropdown2DMapFilter : MonoBehaviour
    {
        [SerializeField] Menu2DScenarioMap scenarioMap;
        TMP_Dropdown dropdown;
        public List<string> FilterOptions = new List<string> { "Show all", "Only show allied forces", "Only show enemy forces" };

        void Start()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            dropdown.ClearOptions();
            dropdown.AddOptions(FilterOptions);
            dropdown.onValueChanged.AddListener(ChangeFilter);
        }

        void ChangeFilter(int newFilter)
        {
            switch (newFilter)
            {
                default:
                    return;
                case 0:
                    scenarioMap.ClearFilter();
                    break;
                case 1:
                    scenarioMap.FilterSectionsByAirforce(PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.AirForce);
                    break;
                case 2:
                    // Any airforce other than RoyalAirForce is treated as the Luftwaffe side, so
                    // its opposite filter is RoyalAirForce.
                    if (PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.AirForce == AirForceType.RoyalAirForce)
                    {
                        scenarioMap.FilterSectionsByAirforce(AirForceType.Luftwaffe);
                    }
                    else
                    {
                        scenarioMap.FilterSectionsByAirforce(AirForceType.RoyalAirForce);
                    }
                    break;
            }
        }
    }
}
