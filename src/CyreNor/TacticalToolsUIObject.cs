/*
 * Ties the tactical tools drawer to this UI object's hiding state: the drawer is off at start,
 * then enabled whenever the object is not hiding.
 */
using TMPro;
using UnityEngine;

namespace CyreNor {
    public class TacticalToolsUIObject : UIBaseObject {

        [SerializeField] TacticalToolsDrawer _ttd;


        protected override void Start() {
            base.Start();
            _ttd.enabled = false;
        }

        public override void UpdateRenderers() {
            bool enabledState = !_state_Hiding;
            _ttd.enabled = enabledState;
        }

    }
}
