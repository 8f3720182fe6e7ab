/*
 * While enabled, listens for menu loads and rebuilds the squadron tabs only when the loaded menu
 * is the squadrons menu. It destroys the children that carry MenuAvailableSquadronSelectionButton
 * and leaves any other children alone. It then creates one tab per squadron, in SquadronManager's
 * order.
 */
using CyreNor;
using UnityEngine;

public class MenuSquadronSelectionContainer : MonoBehaviour
{
    [SerializeField]
    private MenuAvailableSquadronSelectionButton tabSelectionPrefab;

    void OnEnable()
    {
        ScrambleMenu.OnMenuLoad += PopulateSquadronTabs;
    }

    private void OnDisable()
    {
        ScrambleMenu.OnMenuLoad -= PopulateSquadronTabs;
    }

    private void PopulateSquadronTabs(ScrambleMenuType loadedMenuType)
    {
        if (loadedMenuType == ScrambleMenuType.ScrambleSquadrons)
        {
            // Destroy is deferred to the end of the frame, so walking the children here isn't
            // disturbed, and the new tabs sit beside the old ones until then.
            foreach (Transform child in transform)
            {
                if (child.GetComponent<MenuAvailableSquadronSelectionButton>() != null)
                {
                    Destroy(child.gameObject);
                }
            }

            for (int i = 0; i < SquadronManager.Instance.Squadrons.Count; i++)
            {
                // Old tabs are removed above, so each load builds a fresh set.
                var button = Instantiate(tabSelectionPrefab, transform);
                button.Initialize(SquadronManager.Instance.Squadrons[i]);
            }
        }
    }
}
