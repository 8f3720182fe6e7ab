/*
 * Places this bounds object once GameReadyToStart fires. Its position is boundDirection times the
 * bounds radius and its uniform scale is that radius, so direction (0, 0, 1) with radius 5000
 * gives position (0, 0, 5000) and scale 5000.
 */
using CyreNor.Events;
using UnityEngine;

namespace CyreNor
{
    public class AirspaceBounds : MonoBehaviour
    {
        [SerializeField] float startFadeInDistance = 100f;
        [SerializeField] float maxFadeDistance = 20f;
        [SerializeField] Color boundsColor;
        [SerializeField] Transform cameraTransform;
        [SerializeField] Vector3 boundDirection;

        Material boundsMaterial;

        void Start()
        {
            boundsMaterial = GetComponent<Renderer>().material;

            EventAggregator.Listen(this, EventDef.GameReadyToStart, SetUpBounds);
        }

        private void SetUpBounds()
        {
            transform.position = boundDirection * ScrambleEngineManager.GetBoundsRadius();
            transform.localScale = Vector3.one * ScrambleEngineManager.GetBoundsRadius();
        }

        void Update()
        {
        }
    }
}
