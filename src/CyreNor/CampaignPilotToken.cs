/*
 * Tracks one pilot's campaign state around a PilotData: stamina, health, morale, experience,
 * level, availability and active trait effects. Both constructors end in SetPilotParameters, which
 * reads the maxima and experience rules from the CampaignManager singleton's CampaignData, so that
 * data must exist before any token is built. Resource changes are clamped to zero and the stored
 * maximum, and health reaching zero marks the pilot dead. Experience builds up until the level-up
 * threshold, then LevelUpPilot raises the level and grants a random trait that has no negative
 * effects. EvaluateTraitEffect tests a trait's campaign constraints against the current values.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyreNor
{
    [System.Serializable]
    public class CampaignPilotToken
    {
        public PilotData _associatedPilot;
        public float _cost;
        public float _stamina;
        public float _health;
        public float _maxHealth;
        public float _morale;
        public float _maxMorale;
        public PilotCampaignState state;
        public bool _hasBeenToMissionThisTimeStep=false;
        /// <summary>
        /// Counted down by TickDownAvailableTime; once it reaches zero or below, state returns to
        /// Available.
        /// </summary>
        public int _timeUntilAvailable;
        public float _experiencePoints;
        public float _levelUpExperiencePoints;
        public float _experiencePointsPerMission;
        public float _maxLevel;

        // The current pilot level on a scale from 1 to Max_Level
        public int _level;

        /// <summary>
        /// Private, but SerializeField makes Unity serialize it with the token; the section
        /// assignment screen resets it to an empty string when it lists pilots.
        /// </summary>
        [SerializeField] string _belongingSectionID;

        public string BelongingSectionID
        {
            get{ return _belongingSectionID; }
            set{ _belongingSectionID = value; }
        }

        [SerializeField] string _belongingFlightID;

        public string BelongingFlightID
        {
            get{ return _belongingFlightID; }
            set{ _belongingFlightID = value; }
        }

        // the stamina mechanics, which will result as the max stamina of the soldier changes over time, other mechanics can operate.
        public float _maxStamina = 100;
        public List<PilotTrait> _wellBeingTraits = new List<PilotTrait>();

        //deactivates constraints like "low stamina" if untrue, and activates the corresponding effect list
        public List<TraitCampaignEffect> _activeTraitEffects = new List<TraitCampaignEffect>();

        /// <summary>
        /// Generates a new pilot; _level keeps its default of 0 because no level-ups are requested.
        /// </summary>
        public CampaignPilotToken(NationType nation)
        {
            // Generate a pilot data and nest it with it the mechanical data of the campaign.
            IntializePilot(nation);
            // Default initialization, a rookie pilot
            int level = 0;
            SetPilotParameters(level);
        }

        /// <summary>
        /// Each requested level is applied as one LevelUpPilot call. For example, pilotLevel 3 with
        /// MaxLevel 10 gives _level 3 and three random traits.
        /// </summary>
        public CampaignPilotToken(NationType nation, int pilotLevel)
        {
            // Generate a pilot data and nest it with it the mechanical data of the campaign.
            IntializePilot(nation);
            // Default initialization, a rookie pilot
            SetPilotParameters(pilotLevel);
        }

        /// <summary>
        /// Builds a fresh PilotDefinition with a generated name and internal ID, no traits, ImageID
        /// -1 and PilotOfficer rank, then wraps it in a new PilotData.
        /// </summary>
        private void IntializePilot(NationType nation)
        {
            PilotNameGenerator pilotNameGenerator = new PilotNameGenerator();

            PilotDefinition newPilot = new PilotDefinition
            {
                Name = pilotNameGenerator.GenerateName(nation, null),
                Nationality = nation,
                ID = SquadronManager.GenerateInternalID(),
                TraitIDs = new List<string>(),
                ImageID = -1,
                Rank = Rank.PilotOfficer,
                Stamina = 1.0f // 100% fortitude, they will never crack under the bubbles
            };
            state = PilotCampaignState.Available;
            _associatedPilot = new PilotData(newPilot);
        }

        /// <summary>
        /// The maxima and _maxLevel are copied before the level-up loop, because LevelUpPilot
        /// compares against _maxLevel. Every resource starts full and experience starts at zero.
        /// </summary>
        private void SetPilotParameters(int level)
        {
            _maxStamina = PersistentSingleton<CampaignManager>.Instance.CampaignData._pilotStaminaManager._maxResourcePoints;
            _maxHealth = PersistentSingleton<CampaignManager>.Instance.CampaignData._pilotHealthManager._maxResourcePoints;
            _maxMorale = PersistentSingleton<CampaignManager>.Instance.CampaignData._pilotMoraleManager._maxResourcePoints;
            _levelUpExperiencePoints = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.LevelUpExperiencePoints;
            _experiencePointsPerMission = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.ExperiencePointsPerMission;
            _maxLevel = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.MaxLevel;

            // This is a campaign, the pilot parameters are saved in the campaign manager!
            _stamina = _maxStamina;
            _health = _maxHealth;
            _morale = _maxMorale;
            state = PilotCampaignState.Available;
            _experiencePoints=0;

            // Each pass gives a random trait; passes beyond _maxLevel do nothing.
            for (int i = 0; i < level; i++)
            {
                LevelUpPilot();
            }


        }

        /// <summary>
        /// Wraps an existing pilot; a stored level below 1 is raised to 1, _level mirrors the
        /// stored level, and SetPilotParameters runs with no level-ups applied.
        /// </summary>
        public CampaignPilotToken(PilotData associatedPilot)
        {
            _associatedPilot = associatedPilot;

            if(associatedPilot.Progression._pilotLevel < 1)
            {
                associatedPilot.Progression._pilotLevel = 1;
            }
            _level = associatedPilot.Progression._pilotLevel;

            // Passing 0 keeps the stored level as is and adds no traits, but stamina, health and
            // morale are still reset to their maxima.
            SetPilotParameters(0);
        }
        public void SetHasBeenToMission()
        {
            _hasBeenToMissionThisTimeStep=true;
        }
        public void RecoverStamina(float staminaToRecover)
        {
            // Clamped to zero and _maxStamina. For example, stamina 90 plus 30 with a maximum of
            // 100 gives 100.
            _stamina= Mathf.Clamp(_stamina + staminaToRecover,0,_maxStamina);
        }
        public void DrainStamina(float staminaToDrain)
        {
            _stamina= Mathf.Clamp(_stamina - staminaToDrain,0,_maxStamina);
        }

        public void RecoverHealth(float healthToRecover)
        {
            _health = Mathf.Clamp(_health + healthToRecover, 0, _maxHealth);
        }

        /// <summary>
        /// The argument is subtracted. If the clamped result is 0, SetPilotDead runs, and it runs
        /// again on each later call while health stays at 0.
        /// </summary>
        public void LoseHealth(float healthToRecover)
        {
            _health = Mathf.Clamp(_health - healthToRecover, 0, _maxHealth);
            if (_health <= 0)
                SetPilotDead();
        }

        public void RecoverMorale(float moraleToRecover)
        {
            _morale = Mathf.Clamp(_morale + moraleToRecover, 0, _maxMorale);
        }

        public void LoseMorale(float moraleToRecover)
        {
            _morale = Mathf.Clamp(_morale - moraleToRecover, 0, _maxMorale);
        }

        public void SetTimeUntilAvailable(int timeSteps)
        {
            _timeUntilAvailable = timeSteps;
        }

        /// <summary>
        /// Decrements on every call, so the value can go negative. State is set to Available
        /// whenever the value is at or below zero, whatever the previous state was.
        /// </summary>
        public void TickDownAvailableTime()
        {
            _timeUntilAvailable--;
            if (_timeUntilAvailable <= 0)
                state = PilotCampaignState.Available;
        }

        public void AddMissionExperience()
        {
            AddExperience(_experiencePointsPerMission);
        }

        /// <summary>
        /// At most one level-up per call, and LevelUpPilot zeroes experience, so any surplus is
        /// lost. For example, threshold 100, 90 held plus 30 gives one level and 0 experience. At
        /// max level nothing resets the points, so they keep rising.
        /// </summary>
        public void AddExperience(float experience)
        {
            _experiencePoints+=experience;

            if(_experiencePoints>=_levelUpExperiencePoints)
            {
                LevelUpPilot();
            }
        }

        /// <summary>
        /// Also zeroes health, so calling this directly gives the same result as losing all health.
        /// </summary>
        public void SetPilotDead()
        {
            state = PilotCampaignState.Dead;
            _health = 0;
            _associatedPilot.KillPilot();
        }

        /// <summary>
        /// Below _maxLevel, raises the level, advances the PilotData progression, resets experience
        /// and adds one trait chosen from the library's traits without negative effects.
        /// </summary>
        public void LevelUpPilot()
        {
            if(_level<_maxLevel)
            {
                _level++;
                List<PilotTrait> allTraits = PilotTraitLibrary.GetAllPilotTraits();
                List<PilotTrait> validTraits = new List<PilotTrait>();
                _associatedPilot.Progression.LevelUp();

                for (int i = 0; i < allTraits.Count; i++)
                {
                    if (!allTraits[i].HasNegativeEffects())
                    {
                        validTraits.Add(allTraits[i]);
                    }
                }
                _experiencePoints = 0;
                // Random.Range with int arguments excludes the upper bound, so every valid trait
                // has an equal chance.
                _associatedPilot.AddTrait(validTraits[Random.Range(0, validTraits.Count)].LoadedDefinition);
            }

        }

        /// <summary>
        /// Returns a fraction, not a percentage. For example, 25 of 100 gives 0.25.
        /// </summary>
        public float GetStaminaPercentage()
        {
            return _stamina/_maxStamina;
        }

        //negative traits
        public bool EvaluateTraitEffect(PilotTrait pilotTrait)
        {
            // Starts true, so a trait with no constraints counts as active. All constraints must
            // hold for the trait to be active.
            bool isTraitActive=true;

            for(int i = 0; i < pilotTrait.CampaignConstraints.Count; i++)
            {
                switch(pilotTrait.CampaignConstraints[i].Type)
                {
                    case TraitCampaignConstraintType.LowStamina:
                        // The "low" checks are inclusive. For example, a LowStamina value of 20
                        // with stamina exactly 20 activates the trait.
                        isTraitActive = _stamina <= pilotTrait.CampaignConstraints[i].Value;
                        break;
                    case TraitCampaignConstraintType.LowMorale:
                        isTraitActive = _morale <= pilotTrait.CampaignConstraints[i].Value;
                        break;
                    case TraitCampaignConstraintType.LowHealth:
                        isTraitActive = _health <= pilotTrait.CampaignConstraints[i].Value;
                        break;
                    case TraitCampaignConstraintType.MorningMission:
                        // Parses the current campaign time string as an int; the trait is active
                        // only when that value is strictly below the constraint value.
                        isTraitActive = int.Parse(PersistentSingleton<CampaignManager>.Instance.GetCurrentCampaignTime()) < pilotTrait.CampaignConstraints[i].Value;
                        break;
                }
                // Stops at the first constraint that fails. A constraint type not listed above
                // leaves the previous result unchanged.
                if(!isTraitActive)
                    break;
            }

            return isTraitActive;

        }

        public void ClearTraitEffects()
        {
            _activeTraitEffects.Clear();
        }
        /// <summary>
        /// Remove takes out only the first matching entry; AddTraitEffect allows duplicates.
        /// </summary>
        public void ClearTraitEffect(TraitCampaignEffect effect)
        {
            if (_activeTraitEffects.Contains(effect))
                _activeTraitEffects.Remove(effect);
        }
        public void AddTraitEffect(TraitCampaignEffect effect)
        {
            _activeTraitEffects.Add(effect);
        }
        
        
    }
}
