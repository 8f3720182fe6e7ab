/*
 * Draws a fluid effect as one LineRenderer through the filled part of the state's position history
 * and passes the sim time to its material.
 */
using UnityEngine;

namespace CyreNor
{
    public class FluidFXLineRenderer : MonoBehaviour, FluidFxRendererProvider
    {
        [SerializeField]
        private LineRenderer _lineRenderer;

        public void Initialize()
        {
            // hide the fluid until update is called
            _lineRenderer.positionCount = 0;
        }

        public void Hide()
        {
            _lineRenderer.enabled = false;
        }

        public void SetState(FluidFxState visibleState, FluidFxState initialState)
        {
            int positionCount = visibleState.PositionLength;
            Vector3[] positions = new Vector3[positionCount];
            // History arrays are allocated at full length, so only the first PositionLength points
            // are copied.
            System.Array.Copy(visibleState.PositionHistory, positions, positionCount);
            _lineRenderer.positionCount = visibleState.PositionLength;
            _lineRenderer.SetPositions(positions);
            // Re-enables the line after an earlier Hide.
            _lineRenderer.enabled = true;

            _lineRenderer.material.SetFloat("_SimTime", visibleState.SimTime);
        }
    }
}
