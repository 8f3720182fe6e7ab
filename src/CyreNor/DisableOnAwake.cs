/*
 * Deactivates its own GameObject as soon as Unity calls Awake on it.
 */
using UnityEngine;

namespace CyreNor {
    public class DisableOnAwake : MonoBehaviour {
        void Awake() { gameObject.SetActive(false); }
    }
}
