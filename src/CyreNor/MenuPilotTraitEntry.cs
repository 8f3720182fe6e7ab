/*
 * Shows and edits one trait for the pilot currently selected in MenuSquadronManagement. The trait
 * is a serialized PilotTrait. The upgrade button spends one trait point to add the trait's
 * definition, and the downgrade button removes it and refunds a point. While enabled, the entry
 * listens to OnPilotChanged so that switching pilots redraws it, and each redraw also refreshes
 * the menu's trait points text.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor{
    public class MenuPilotTraitEntry : MonoBehaviour
    {
        [SerializeField] Button upgradeTraitButton;
        [SerializeField] Button downgradeTraitButton;
        [SerializeField] PilotTrait trait;

        [SerializeField] TextMeshProUGUI traitNameText;
        [SerializeField] TextMeshProUGUI traitLevelText;
        [SerializeField] TextMeshProUGUI traitDescriptionText;

        int index;

        public int Index { get => index; set => index = value; }

        // Start is called before the first frame update
        void Start()
        {
            upgradeTraitButton.onClick.AddListener(OnUpgradeTraitButtonClicked);
            downgradeTraitButton.onClick.AddListener(OnDowngradeTraitButtonClicked);
        }

        /// <summary>
        /// Unsubscribing here pairs with the subscription in OnEnable, so disabled entries stop
        /// redrawing.
        /// </summary>
        void OnDisable(){
            MenuSquadronManagement.OnPilotChanged -= UpdateInfo;
        }

        void OnEnable(){
            UpdateInfo();
            MenuSquadronManagement.OnPilotChanged += UpdateInfo;
        }

        public void UpdateInfo(){
            // The pilot is read through the menu's current PilotIndex, not through this entry's
            // Index.
            var pilot = MenuSquadronManagement.Instance.GetPilots()[MenuSquadronManagement.Instance.PilotIndex];
            // The pilot's trait is found by matching the serialized trait's name; a trait the
            // pilot lacks, such as one just downgraded, shows as the serialized trait.
            var traitToChange = pilot._associatedPilot.Traits.Where(t => t.Name == trait.Name).FirstOrDefault() ?? trait;
            traitNameText.text = traitToChange.Name;
            traitDescriptionText.text = traitToChange.Description;

            MenuSquadronManagement.Instance.UpdatePilotTraitPointsText();
        }

        void OnUpgradeTraitButtonClicked(){
            var pilotCampaignToken = MenuSquadronManagement.Instance.GetPilots()[MenuSquadronManagement.Instance.PilotIndex];
            // With no points left the click does nothing; otherwise a point is spent right after
            // the trait is added.
            if(pilotCampaignToken._associatedPilot.Progression._traitPoints <= 0)
                return;
            pilotCampaignToken._associatedPilot.AddTrait(trait.LoadedDefinition);
            pilotCampaignToken._associatedPilot.Progression._traitPoints--;
            UpdateInfo();
        }

        void OnDowngradeTraitButtonClicked(){
            var pilot = MenuSquadronManagement.Instance.GetPilots()[MenuSquadronManagement.Instance.PilotIndex];
            // Only a trait the pilot actually has can be removed and refunded.
            if(!pilot._associatedPilot.Traits.Any(t => t.LoadedDefinition.Equals(trait.LoadedDefinition)))
                return;
            pilot._associatedPilot.RemoveTrait(trait.LoadedDefinition);
            // Refunds exactly one point per removal, matching the single point the upgrade spends.
            pilot._associatedPilot.Progression._traitPoints++;
            UpdateInfo();
        }
    }
}
