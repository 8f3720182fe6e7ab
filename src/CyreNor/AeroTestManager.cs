/*
 * A gameplay manager that adds no behaviour of its own: granting and revoking control only run the
 * GameplayManager versions, and its Start, Update and LateUpdate hooks are empty.
 */
using UnityEngine;

namespace CyreNor
{
    public class AeroTestManager : GameplayManager
    {
        [SerializeField]
        [Header("Options")]
        private bool _controlAllPlanesAtOnce = true;
        [Header("Parameters")]
        public System.Collections.Generic.List<AirframeType> _airframesToSpawn;

        #region Overrides      

        public override void GrantControl()
        {
            base.GrantControl();
        }

        public override void RevokeControl()
        {
            base.RevokeControl();
        }

        #endregion

        #region Monobehaviors

        void Start()
        {
        }

        void Update()
        {
        }

        private void LateUpdate()
        {
        }
        #endregion
    }
}
