/*
 * Wraps a trait definition as a runtime pilot trait that aircraft logic can query. SetDefinition
 * copies the definition's text, icon, type and rule lists into fields and pre-filters the
 * defensive maneuver effects, so it must run before the lists or DefensiveEffectsList are read.
 * EvaluateAgainstBuffStates checks the constraint list against a buff-constraint snapshot, and the
 * two aircraft helpers choose whether that snapshot is the simulated or the visible state.
 * AlwaysActive and HasNegativeEffects read the stored definition rather than the copied fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public class PilotTrait
    {
        /// <summary>
        /// The four rule lists start empty, so a trait built with the default constructor reports
        /// no constraints or effects instead of null; SetDefinition replaces them.
        /// </summary>
        private List<TraitConstraint> _constraints = new List<TraitConstraint>();
        private List<TraitEffect> _effects = new List<TraitEffect>();
        private List<TraitCampaignConstraint> _campaignConstraints = new List<TraitCampaignConstraint>();
        private List<TraitCampaignEffect> _campaignEffects = new List<TraitCampaignEffect>();
        /// <summary>
        /// Only this field is marked for Unity serialization. The copied name, text, icon and lists
        /// are private unmarked fields, which Unity does not serialize, and SetDefinition is the
        /// only code that fills them.
        /// </summary>
        [SerializeField] PilotTraitDefinition _definition;
        
        public PilotTraitDefinition LoadedDefinition => _definition;
        public string Name => _name;
        string _name;
        public string Description => _description;
        string _description;
        public string Prompt => _prompt;
        string _prompt;
        public Sprite Icon => _icon;
        Sprite _icon;
        bool _isCampaignTrait;
        PilotTraitType _traitType;


        public List<TraitConstraint> Constraints => _constraints;
        public List<TraitEffect> Effects => _effects;
        public List<TraitCampaignConstraint> CampaignConstraints => _campaignConstraints;
        public List<TraitCampaignEffect> CampaignEffects => _campaignEffects;
        /// <summary>
        /// Derived from the campaign effects count, so a trait with campaign constraints but no
        /// campaign effects reports false here.
        /// </summary>
        public bool IsCampaignTrait => _campaignEffects.Count > 0;
        public PilotTraitType TraitType => _traitType;

        /// <summary>
        /// Holds the Effects entries of defensive maneuver type and is rebuilt on each
        /// SetDefinition, so callers need not rescan Effects.
        /// </summary>
        private List<TraitEffect> _defensiveEffectsList = new List<TraitEffect>();
        public List<TraitEffect> DefensiveEffectsList => _defensiveEffectsList;


        //Constructors
        public PilotTrait()
        {
            // The default trait holds an empty definition; name, description, prompt and icon stay
            // null until SetDefinition runs.
            _definition = new PilotTraitDefinition();
        }   
        public PilotTrait(PilotTraitDefinition traitDefinition)
        {
            SetDefinition( traitDefinition );
        }
        
        //---------------------------------------------
        //          Setup & Sanitation
        //---------------------------------------------
        
        public void SetDefinition( PilotTraitDefinition definition)
        {
            _name =  definition.Name;
            _description = definition.Description;
            _prompt = definition.Prompt;
            _icon = definition.Icon;
            _effects = definition.Effects;
            _constraints = definition.Constraints;
            _isCampaignTrait = definition.IsCampaignTrait;
            _traitType = definition.TraitType;
            _campaignConstraints = definition.CampaignConstraints;
            _campaignEffects = definition.CampaignEffects;
            // Clearing first keeps effects from an earlier definition out when SetDefinition is
            // called again on the same trait. The gather must also follow the _effects assignment
            // above, because it iterates Effects.
            _defensiveEffectsList.Clear();
            _defensiveEffectsList.AddRange( GatherDefensiveEffects() );

            _definition = definition;    
        }

        /// <summary>
        /// Returns the effects whose type is Evade or DescendingBreak, in their original order; any
        /// other effect type falls through the switch and is skipped. An empty Effects list yields
        /// an empty result.
        /// </summary>
        private List<TraitEffect> GatherDefensiveEffects()
        {
            List < TraitEffect > list = new();
            
            foreach(TraitEffect eff in Effects )
            {
                TraitEffectType type = eff.Type;

                switch (type)
                {
                    case TraitEffectType.DefensiveManeuver_Evade:
                    case TraitEffectType.DefensiveManeuver_DescendingBreak:                    
                    list.Add( eff );
                    break;
                }
            }
            return list;
        }




        
        //---------------------------------------------
        //          Functions
        //---------------------------------------------

        public bool AlwaysActive
        {
            get
            {
                // Scans the definition's constraints, not the _constraints field, and stops at the
                // first AlwaysActive entry; with no constraints it returns false.
                bool isAlways = false;

                foreach( TraitConstraint cons in _definition.Constraints )
                {
                    if(cons.Type == TraitConstraintType.AlwaysActive)
                    {
                        isAlways = true;
                        break;
                    }
                }

                return isAlways;                
            }
        }

        public bool EvaluateAgainstAircraft_SimStates( Aircraft myAircraft )
        {
            // Uses the aircraft's simulation-side buff state; the visible-state variant below
            // differs only in which snapshot it passes on.
            BuffConstraintsState state = myAircraft._simStates.BuffConstraints;
            return EvaluateAgainstBuffStates( state);
        }

        public bool EvaluateAgainstAircraft_VisibleStates( Aircraft myAircraft )
        {
            BuffConstraintsState state = myAircraft._visibleStates.BuffConstraints;
            return EvaluateAgainstBuffStates( state );
        }


        /// <summary>
        /// Every constraint must hold, and the loop stops at the first false result; an empty list
        /// returns true. A constraint type with no case here, such as AlwaysActive, leaves
        /// conditionMet at its previous value. That value is true whenever the loop is still
        /// running, so such a constraint never blocks the trait.
        /// </summary>
        public bool EvaluateAgainstBuffStates( BuffConstraintsState state )
        {
            bool conditionMet = true;
            
            //For every constraint, an aircraft must meet all contraints to get a traits "Good" inverted effect            
            for (int i = 0; i < _constraints.Count; i++)
            {
                TraitConstraint cons = _constraints[i];

                switch (cons.Type)
                {
                    case TraitConstraintType.HighSpeed:
                    conditionMet = state.HighSpeed;
                    break;

                    case TraitConstraintType.LowSpeed:
                    conditionMet = state.LowSpeed;
                    break;
                    


                    case TraitConstraintType.UnderFire:
                    conditionMet = state.UnderFire;
                    break;

                    case TraitConstraintType.CloseRangeTargeting:
                    conditionMet = state.CloseRangeTargeting;
                    break;

                    case TraitConstraintType.LongRangeTargeting:
                    conditionMet = state.LongRangeTargeting;
                    break;


                    case TraitConstraintType.NearWingman:
                    conditionMet = state.NearWingman;
                    break;

                    case TraitConstraintType.DeadWingman:
                    conditionMet = state.DeadWingman;
                    break;

                    // Count thresholds here are inclusive: with Value 2, two nearby wingmen pass.
                    // The friendly LessThan case below is strict, so with Value 2 it passes only
                    // at zero or one friendly.
                    case TraitConstraintType.NearWingmanCount:
                    conditionMet = state.NearWingmanCount >= cons.Value;
                    break;

                    case TraitConstraintType.MoreThanNearbyFriendlyCount:
                    conditionMet = state.NearFriendlyCount >= cons.Value;
                    break;

                    case TraitConstraintType.LessThanNearbyFriendlyCount:
                    conditionMet = state.NearFriendlyCount < cons.Value;
                    break;

                    case TraitConstraintType.NearbyEnemyCount:
                    conditionMet = state.NearEnemyCount >= cons.Value;
                    break;

                    case TraitConstraintType.Outnumbered:
                    conditionMet = state.Outnumbered;
                    break;

                    case TraitConstraintType.AllFriendliesDead:
                    conditionMet = state.AllFriendliesDead;
                    break;
                    
                    case TraitConstraintType.AllSectionDead:
                    conditionMet = state.AllSectionDead;
                    break;

                    case TraitConstraintType.WingmanSharingTarget:
                    conditionMet = state.WingmanSharingTarget;
                    break;
                    
                    // Health bounds are strict: with Value 30, a HealthValue of 25 meets
                    // HealthBelowValue, while a HealthValue of exactly 30 meets neither this nor
                    // HealthAboveValue.
                    case TraitConstraintType.HealthBelowValue:
                    conditionMet = state.HealthValue < cons.Value;
                    break;

                    case TraitConstraintType.HealthAboveValue:
                    conditionMet = state.HealthValue > cons.Value;
                    break;

                    case TraitConstraintType.NearFriendlyBombers:
                    conditionMet = state.NearFriendlyBombers;
                    break;

                    case TraitConstraintType.NearEnemyBombers:
                    conditionMet = state.NearEnemyBombers;
                    break;

                    case TraitConstraintType.SameTargetAsLastTurn:
                    conditionMet = state.SameTargetAsLastTurn;
                    break;

                    case TraitConstraintType.KilledEnemy:
                    conditionMet = state.KilledEnemy;
                    break;

                    case TraitConstraintType.HasDealtDamageToTarget:
                    conditionMet = state.HasDealtDamageToTarget;
                    break;
                    
                    case TraitConstraintType.CriticalComponentDestroyed:
                    conditionMet = state.CriticalComponentDestroyed;
                    break;

                    // Strictly greater: with Value 50, exactly 50 damage does not satisfy this
                    // constraint.
                    case TraitConstraintType.DamageDealt:
                    conditionMet = state.DamageDealt > cons.Value;
                    break;
                }

                if( conditionMet==false )
                {
                    break;
                }
            }

            return conditionMet;
        }

        /// <summary>
        /// Returns true when any definition effect is LimitControlDelta or
        /// ControlAuthorityReduction; the loop keeps scanning after a match, which does not change
        /// the result.
        /// </summary>
        public bool HasNegativeEffects()
        {
            bool hasBadEffects = false;

            for (int i = 0; i < _definition.Effects.Count; i++)
            {
                if( _definition.Effects[i].Type == TraitEffectType.LimitControlDelta ||
                    _definition.Effects[i].Type == TraitEffectType.ControlAuthorityReduction )
                    {
                        hasBadEffects = true;
                    }
            }
            
            return hasBadEffects;
        }

    
    }
}
