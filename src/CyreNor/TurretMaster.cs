/*
 * Singleton system that owns and steps every Turret through the generic SimulationSystem
 * machinery. Turrets register themselves through the static RegisterTurret, which forwards to the
 * instance. Each step either lets each turret run its own SimulateFrame or, when the debug flag is
 * on, drives every turret's az/el along sine waves over sim time. Recording, review loading and
 * scrubbing come unchanged from the base class.
 */
using UnityEngine;

namespace CyreNor
{
    public class TurretMaster : SimulationSystem < Turret, TurretState, TurretDefinition >
    {
        [SerializeField] private string _singletonName = "Turret Master";
        private static TurretMaster _instance;
        
        [Header("Debug Parameters")]
        public bool _debug_EnableSinOscillation;
        public float _debug_azSinPeriod = 4f;
        public float _debug_elSinPeriod = 2f;
        public float _debug_azSinAmp = 120f;
        public float _debug_elSinAmp = 90f;

        void Awake() 
        {
            // If an instance exists
            if (_instance != null)		
            {
                // A second master destroys its own GameObject and leaves the first as the
                // singleton. ResetStates still runs in both cases.
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
                gameObject.name = _singletonName;
            }

            ResetStates();		
        }
        
        public static TurretMaster Instance
        {
            get {return _instance;}
        }
        
        public static void RegisterTurret (Turret turretToRegister)
        {
            // This depends on a master having run Awake already. Otherwise Instance is null.
            Instance.RegisterSimObject (turretToRegister);
        }

        public override void SimulateFrame (float timestep)
        {
            int turretCount = _liveSimObjects.Count;

            for (int idx = 0; idx < turretCount; idx++)
            {
                Turret currentTurret = _liveSimObjects [idx];
                float time = SimulationMaster.CurrentSimTime;

                // The flag is read from the singleton, not from the object running this method.
                if (_instance._debug_EnableSinOscillation == true)
                {
                    // Example: at time 1, a period of 4 gives π/2, so sin is 1 and azimuth is
                    // 120°. A period of 2 gives π, so sin is 0 and elevation is 0°.
                    float azRad = AngleViaTimeAndPeriod (time, _debug_azSinPeriod);
                    float elRad = AngleViaTimeAndPeriod (time, _debug_elSinPeriod);

                    float azDeg = Mathf.Sin (azRad) * _debug_azSinAmp;
                    float elDeg = Mathf.Sin (elRad) * _debug_elSinAmp;

                    Vector2 azEl = new Vector2 (azDeg, elDeg);

                    // Only AzEl_Local is overwritten. Targeting, trigger and orientation keep
                    // their current values because the turret's own SimulateFrame is skipped.
                    TurretState setState = currentTurret.SimulationState;
                    setState.AzEl_Local = azEl;
                    currentTurret.SetSimulationState (setState);
                }
                else
                {
                    currentTurret.SimulateFrame (timestep);
                }
            }
        }
        float AngleViaTimeAndPeriod (float time, float period)
        {
            // The result is in radians and advances one full 2π cycle every period seconds of sim
            // time.
            float amount = Mathf.PI * 2f * time / period;
            return amount;
        }
    }
}
