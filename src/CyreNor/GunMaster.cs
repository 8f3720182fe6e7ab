/*
 * Keeps one GunMaster as the simulation system for every gun registered from Gun.Start. A second
 * instance destroys its own game object.
 */
using UnityEngine;

namespace CyreNor
{
    public class GunMaster : SimulationSystem<Gun, GunState, GunDefinition>
    {
        private static GunMaster _instance;

        [SerializeField] private string _singletonName = "Gun Master";

        private void Awake()
        {
            if (_instance != null)
            {
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
                gameObject.name = _singletonName;
            }
            // This also runs on a duplicate that is being destroyed.
            ResetStates();
        }

        public static GunMaster Instance => _instance;

        public static void RegisterGun(Gun gunToRegister)
        {
            Instance.RegisterSimObject(gunToRegister);
        }
    }
}
