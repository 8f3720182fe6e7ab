/*
 * Sample handlers that log the names of the selected and targeted objects, with signatures
 * matching the receiver's UnityEvents.
 */
using UnityEngine;

namespace CyreNor
{
    public class SelectionTargetEventReceiverDemo : MonoBehaviour
    {
        public void HandleSelection(MonoBehaviour selection) => Debug.Log("Selected: " + selection.gameObject.name);
        public void HandleTarget(MonoBehaviour target, MonoBehaviour selection) => Debug.Log("Targetted: " + target.gameObject.name + ", current selected: " + selection.gameObject.name);
    }
}
