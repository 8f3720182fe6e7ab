/*
 * Debug tool that destroys a wing on demand: the roll-left selector button targets the left wing
 * and roll-right the right wing, on every aircraft or only the selected one depending on the
 * option.
 */
using System.Collections.Generic;
using UnityEngine;


namespace CyreNor
{
    public class Debug_DamageBot : MonoBehaviour
    {
        [SerializeField] private bool _opt_DamageAllAircraft = true;
        // Update is called once per frame
        void Update()
        {
            bool damageInput = false;
            DamagePartType selectedPart = DamagePartType.Engine_Center;

            if(BrInput.Player.GetButtonDown(InputConsts.Actions.SelectorRollLeft))
            {
                damageInput = true;
                selectedPart = DamagePartType.Wing_Left;
            }
            // Both checks run, so if both buttons go down in one frame the right wing is chosen.
            if (BrInput.Player.GetButtonDown(InputConsts.Actions.SelectorRollRight))
            {
                damageInput = true;
                selectedPart = DamagePartType.Wing_Right;
            }

            if (damageInput)
            {
                List<Aircraft> planesToAffect = new List<Aircraft>();
                // A selected object that is not an Aircraft becomes null here and is skipped in
                // the loop below.
                planesToAffect.Add(SelectionTargettingController.GetSelectedObject() as Aircraft);

                if (_opt_DamageAllAircraft)
                {
                    planesToAffect.Clear();
                    planesToAffect.AddRange(Airspace.AllPlanes());
                }

                foreach (Aircraft plane in planesToAffect)
                {
                    if (plane == null)
                    {
                        continue;
                    }

                    // Every component of the chosen type is destroyed, not just the first.
                    foreach (DamageComponent component in plane._damageableComponents)
                    {
                        if (component._definition.PartType == selectedPart)
                        {
                            component.DestroyMe();
                        }
                    }
                }
            }
        }
    }
}
