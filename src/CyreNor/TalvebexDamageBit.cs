/*
 * Marks one damageable spot inside a DamageBody, sets how far from it a bullet may land, and links
 * it to the aircraft's DamageComponent with the same part type. ProjectileMaster reads its Alive
 * flag, radius and AllowPenetration when choosing which bit a bullet hits, and
 * DamageBody.PartHasDied calls KillBit to remove it from later hit tests.
 */
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Red Sphere representing the location an Aircastf Component that can incur Damage via Bullet Hit. Damages / Destroys Aircraft Parts
    /// </summary>
    [ExecuteInEditMode]
    public class TalvebexDamageBit : MonoBehaviour
    {
        /// <summary>
        /// Hit radius in the parent body's local space; ProjectileMaster multiplies it by the
        /// bullet's distance boost.
        /// </summary>
        public float _distanceToDamage = 1.0f;

        public DamagePartType PartType;

        protected Aircraft _referenceAircraft;
        protected DamageComponent _referenceComponent;

        public DamageComponent ReferenceComponent => _referenceComponent;

        [SerializeField]
        protected bool _allowPenetration;
        /// <summary>
        /// When false, a bullet that hits this bit has its damage exhausted and cannot hit further
        /// bodies.
        /// </summary>
        public bool AllowPenetration => _allowPenetration;

        /// <summary>
        /// Once KillBit clears this flag, ProjectileMaster skips the bit when searching for the
        /// closest hit.
        /// </summary>
        protected bool _alive = true;
        public bool Alive => _alive;

        private void OnDrawGizmos()
        {
            if ((Application.isEditor || (Camera.current == Camera.main)))
            {
                float mult = 1.0f;

                Gizmos.color = DamageSphereColor(PartType);
                Gizmos.DrawWireSphere(transform.position, _distanceToDamage * mult);
            }
        }

        /// <summary>
        /// Gizmo color by part group: engines yellow, radiators blue, fuel tanks green, control
        /// surfaces red, structure white and crew magenta. Any other part type is drawn black.
        /// </summary>
        public Color DamageSphereColor(DamagePartType partType)
        {
            Color output = Color.black;

            switch (partType)
            {
                //Yellow
                case DamagePartType.Engine_Center:
                case DamagePartType.Engine_Left:
                case DamagePartType.Engine_Right:
                    output = Color.yellow;
                    break;

                //Blue
                case DamagePartType.OilRadiator_1:
                case DamagePartType.OilRadiator_2:
                case DamagePartType.CoolantRadiator_1:
                case DamagePartType.CoolantRadiator_2:
                    output = Color.blue;
                    break;

                //Green
                case DamagePartType.FuelTank_1:
                case DamagePartType.FuelTank_2:
                case DamagePartType.FuelTank_3:
                case DamagePartType.FuelTank_4:
                    output = Color.green;
                    break;

                //Red
                case DamagePartType.Elevator_Left:
                case DamagePartType.Elevator_Right:
                case DamagePartType.Rudder_Left:
                case DamagePartType.Rudder_Right:
                case DamagePartType.Aileron_Left:
                case DamagePartType.Aileron_Right:
                case DamagePartType.Rudder_Center:
                    output = Color.red;
                    break;

                //White
                case DamagePartType.Fuselage:
                case DamagePartType.Wing_Left:
                case DamagePartType.Wing_Right:
                case DamagePartType.Tail:
                    output = Color.white;
                    break;

                //Magenta
                case DamagePartType.Pilot:
                case DamagePartType.Gunner_1:
                case DamagePartType.Gunner_2:
                case DamagePartType.Gunner_3:
                case DamagePartType.Gunner_4:
                case DamagePartType.Gunner_5:
                case DamagePartType.Gunner_6:
                    output = Color.magenta;
                    break;
            }
            return output;
        }
        private void Start()
        {
            //Find Parent Component for Referencing - IF PLAYING
            _referenceAircraft = GetComponentInParent<Aircraft>();
            // The component link is only made in play mode. The first DamageComponent with a
            // matching part type wins, and an error is logged when none matches.
            if (_referenceAircraft != null && Application.isPlaying)
            {
                foreach (DamageComponent com in _referenceAircraft._damageableComponents)
                {
                    if (com._definition.PartType == this.PartType)
                    {
                        _referenceComponent = com;
                        break;
                    }
                }

                if (_referenceComponent == null)
                {
                    Debug.LogError("Damage Component Not Found for " + this.name + "\n" + 
                        "Part Type: " + PartType.ToString());
                }
            }
        }

        public void KillBit() => _alive = false;
    }
}
