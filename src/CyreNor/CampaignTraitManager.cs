using System.Collections.Generic;
using System.Linq;

namespace CyreNor
{
    /// <summary>
    /// Recomputes which trait effects apply to each pilot at every campaign timestep.
    /// </summary>
    [System.Serializable]
    public class CampaignTraitManager
    {
        public void EvaluateTraitsOnTimeStep()
        {
            //For every pilot in the squadron, tries to evaluate if they get some trait effect.
            List<CampaignPilotToken> tokens = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignSquadron.GetPilotsAsList();
            for (int i = 0; i < tokens.Count; i++)
            {
                // Effects are cleared first so that only traits triggering this timestep stay
                // active; none carry over.
                tokens[i].ClearTraitEffects();
                // The filtered list is copied before the loop, so traits added or removed below do
                // not change this pass.
                List<PilotTrait> campaignTraits = tokens[i]._associatedPilot.Traits.Where(traitToCheck => traitToCheck.IsCampaignTrait == true).ToList();
                for (int j = 0; j < campaignTraits.Count; j++)
                {
                    //Evaluates the effect

                    //If triggered, adds its effects to the pilot.
                    if (tokens[i].EvaluateTraitEffect(campaignTraits[j]))
                    {
                        foreach (TraitCampaignEffect campaignEffect in campaignTraits[j].CampaignEffects)
                        {
                            tokens[i].AddTraitEffect(campaignEffect);
                        }
                    }
                }
                //well-being related traits are handled differently.
                //NOT TIED TO TRAIT EFFECTS!
                for (int k = 0; k < tokens[i]._wellBeingTraits.Count; k++)
                {
                    if (tokens[i].EvaluateTraitEffect(tokens[i]._wellBeingTraits[k]))
                    {
                        tokens[i]._associatedPilot.AddTrait(tokens[i]._wellBeingTraits[k].LoadedDefinition);
                    }
                    else if (tokens[i]._associatedPilot.Traits.Contains(tokens[i]._wellBeingTraits[k]))
                        {
                            tokens[i]._associatedPilot.RemoveTrait(tokens[i]._wellBeingTraits[k].LoadedDefinition);
                        }
                    }
                }
            }
        }


}
