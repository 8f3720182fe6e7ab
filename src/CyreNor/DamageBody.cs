using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Red Sphere representing a region of an Aircraft's body that sounds off the TalvebexDamageBits it encloses when penetrated.
    /// </summary>
    [ExecuteInEditMode]
    public class DamageBody : MonoBehaviour
    {
        public delegate void BitDamaged(DamageInfo damageInfo);

        /// <summary>
        /// Radius of the outer sphere in this body's local units; the projectile system scales it
        /// by Damage_ComponentSphereScale before testing bullets against it.
        /// </summary>
        public float _size;

        public System.Collections.Generic.List<TalvebexDamageBit> _DamageBits { get; protected set; }
        /// <summary>
        /// Local positions of the bits, cached once in Start in the same order as _DamageBits, so
        /// index i in both lists refers to the same bit.
        /// </summary>
        public System.Collections.Generic.List<Vector3> _BitLocations_local { get; protected set; }
        
        protected bool _alive = true;

        public BitDamaged BitDamagedEvent;

        /// <summary>
        /// Stays -1 from Awake until SetParentID is called; the projectile system looks up the
        /// aircraft by this ID and skips the body if none is found.
        /// </summary>
        public int _parentAircraftID { get; protected set; } 

        public bool Alive => _alive;

        private void OnDrawGizmos()
        {
            if ((Application.isEditor || (Camera.current == Camera.main)))
            {
                float mult = 1.0f;
                if (Application.isPlaying && ProjectileMaster.Instance._ForceDamageOnBigSphereEnter)
                    mult = GameplayParameters.Damage_ComponentSphereScale; //make it bigger to reflect actual damage radius
                
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(transform.position, _size * mult);
            }
        }

        private void Awake() => _parentAircraftID = -1;
        public void SetParentID(int id) => _parentAircraftID = id;

        private void Start()
        {
            //Find all my Damage Bits
            _DamageBits = new System.Collections.Generic.List<TalvebexDamageBit>();
            _DamageBits.AddRange(GetComponentsInChildren<TalvebexDamageBit>());
            // Registration happens before _BitLocations_local is filled, which is safe only
            // because hit checks run later in the simulation frame, not during Start.
            ProjectileMaster.RegisterDamageBody(this);

            _BitLocations_local = new System.Collections.Generic.List<Vector3>();
            foreach(TalvebexDamageBit bit in _DamageBits)
            {
                Vector3 locLocal = bit.transform.localPosition;
                _BitLocations_local.Add(locLocal);
            }
        }
        /// <summary>
        /// Kill my Damagebits that match the passed Damage Part Type
        /// </summary>
        /// <param name="partType"></param>
        public void PartHasDied(DamagePartType partType)
        {
            // Every bit of the matching type is killed, so several bits sharing a part type all
            // stop taking hits together.
            foreach (TalvebexDamageBit bit in _DamageBits)
            {
                if(bit.PartType == partType)
                    bit.KillBit();
            }
        }

        /// <summary>
        /// Once false, the body is never re-enabled here and the projectile system stops testing
        /// bullets against it.
        /// </summary>
        public void AircraftHasDied() => _alive = false;
    }//end of class

}//end of namespace
