// Stand-in for the cakeslice outline image effect: holds its enabled state and outline colour; draws nothing.
using UnityEngine;

namespace cakeslice
{
    public class OutlineEffect : MonoBehaviour
    {
        public static OutlineEffect Instance { get; private set; }

        public Color lineColor1 = Color.red;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
