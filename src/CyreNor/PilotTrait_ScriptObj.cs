/*
 * Holds one pilot trait as an editable Unity asset, created through the asset menu, and converts
 * it to a PilotTraitDefinition for runtime use. ToDefinition builds a new definition from the
 * serialized fields on each call, so edits to the asset show up in definitions made afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "NewPilotTrait", menuName = "Scramble/Pilot Trait")]
    public class PilotTrait_ScriptObj : ScriptableObject 
    {
        [SerializeField] string _name;
        public string Name => _name;
        [SerializeField] string _description;
        public string Description => _description;        
        [SerializeField, TextArea] string _detailedDescription;
        public string DetailedDescription => _detailedDescription;

        [SerializeField] string _promptWhenActive;
        public string PromptWhenActive => _promptWhenActive;

        [SerializeField] Sprite _icon;
        public Sprite Icon => _icon;

        [SerializeField] PilotTrait_SimpleIconType _simpleIconType;
        public PilotTrait_SimpleIconType SimpleIconType => _simpleIconType;

        [SerializeField] PilotTraitType _traitType;
        /// <summary>
        /// Derived from the campaign constraints count rather than stored; ToDefinition passes the
        /// result on as the definition's IsCampaignTrait value.
        /// </summary>
        public bool IsCampaignTrait => CampaignConstraints.Count > 0;
        public PilotTraitType TraitType => _traitType;
        
        [SerializeField] List<TraitConstraint> _constraints;
        public List<TraitConstraint> Constraints => _constraints;
        [SerializeField] List<TraitEffect> _effects;
        public List<TraitEffect> Effects => _effects;
        [SerializeField] List<TraitCampaignConstraint> _campaignConstraints;
        public List<TraitCampaignConstraint> CampaignConstraints => _campaignConstraints;
        [SerializeField] List<TraitCampaignEffect> _campaignEffects;
        public List<TraitCampaignEffect> CampaignEffects => _campaignEffects;

        /// <summary>
        /// Hidden in the Inspector and read-only here; after conversion it is the key that
        /// PilotTraitLibrary.GetTraitDefinitionViaID compares against.
        /// </summary>
        [SerializeField, HideInInspector]
        private string _traitID;

        public string TraitID => _traitID;


        /// <summary>
        /// The detailed description, simple icon type and trait ID are copied into the definition
        /// here, but PilotTrait.SetDefinition does not read them, so on a trait they are reachable
        /// only through LoadedDefinition.
        /// </summary>
        public PilotTraitDefinition ToDefinition()
        {
            return new PilotTraitDefinition
            {
                Name = this.Name,
                Description = this.Description,
                Prompt = this.PromptWhenActive,
                Icon = this.Icon,
                SimpleIconType = this.SimpleIconType,
                Constraints = this.Constraints,
                Effects = this.Effects,
                TraitID = this.TraitID,
                CampaignConstraints = this.CampaignConstraints,
                CampaignEffects = this.CampaignEffects,
                TraitType = this.TraitType,
                IsCampaignTrait = this.IsCampaignTrait,
                DetailedDescription = this.DetailedDescription
            };
        }
    }
}
