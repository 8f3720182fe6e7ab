/*
 * Each frame, moves this object to the world-space midpoint of two RectTransforms; for example, y
 * values 100 and 300 give 200.
 */
using UnityEngine;

namespace CyreNor
{
    public class MoveToAveragePositions : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _topReference;

        [SerializeField]
        private RectTransform _bottomReference;

        private void Update()
        {
            transform.position = 0.5f * (_topReference.position + _bottomReference.position);
        }
    }
}
