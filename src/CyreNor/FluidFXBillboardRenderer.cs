/*
 * Draws a fluid effect as a row of billboard renderers, one per point in the state's position
 * history, growing its renderer list on demand and disabling entries beyond the current length so
 * they can be reused. SetState works out one intensity for the whole effect from the sim time
 * elapsed since the initial state. It works out scale and colour for each billboard from its index
 * in the history. PreSpawnBillboards rebuilds the list ahead of time with a fixed number of
 * disabled instances.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CyreNor
{
    public class FluidFXBillboardRenderer : MonoBehaviour, FluidFxRendererProvider
    {
        [SerializeField]
        [Range(0f, 1f)]
        private float _startIntensity = 1f;

        [SerializeField]
        [Range(0f, 1f)]
        private float _endIntensity = 0.2f;

        [SerializeField]
        private float _intensityDecreaseTime = 1f;

        [Header("Effect intensity over effect time")]
        [SerializeField]
        private AnimationCurve _intensityCurve;

        [SerializeField]
        private float _startScale = 1f;

        [SerializeField]
        private float _endScale = 2f;

        [Header("Scale Over Particle Over")]
        [SerializeField]
        private AnimationCurve _scale;

        [Header("Color Over Particle Life")]
        [SerializeField]
        private Gradient _color;


        [Header("Reference")]
        [SerializeField]
        private GameObject _renderPrefab;

        /// <summary>
        /// Index i here always drives history point i. The list only grows during SetState, and
        /// PreSpawnBillboards is the only method that shrinks it.
        /// </summary>
        [SerializeField]
        private List<Renderer> _instantiatedRenderers = new List<Renderer>();

        public void Initialize()
        {

        }

        public void Hide()
        {
            for (int i = 0; i < _instantiatedRenderers.Count; i++)
            {
                _instantiatedRenderers[i].enabled = false;
            }
        }

        public void SetState(FluidFxState visibleState, FluidFxState initialState)
        {
            // Calculate Lifetime
            float liveTime = visibleState.SimTime - initialState.SimTime;
            // Fraction of the fade period that has passed, clamped to 1. For example, 0.5 s
            // elapsed with a 1 s decrease time gives 0.5, and any later time stays at 1.
            float weight = Mathf.Min(1f, liveTime / _intensityDecreaseTime);
            // The curve output is inverted before the lerp, so a curve value of 1 yields
            // _startIntensity and a value of 0 yields _endIntensity.
            float intensityVariantPositionFromWeighting = 1f - _intensityCurve.Evaluate(weight);
            float particleIntensity = Mathf.Lerp(_startIntensity, _endIntensity, intensityVariantPositionFromWeighting);
            for (int i = 0; i < visibleState.PositionLength; i++)
            {
                // instantiate more billboards if needed
                if (_instantiatedRenderers.Count <= i)
                {
                    // Parented under this object, so PreSpawnBillboards can find and destroy the
                    // instances through the list.
                    GameObject newRenderInstance = Object.Instantiate(_renderPrefab, transform);
                    newRenderInstance.SetActive(true);
                    _instantiatedRenderers.Add(newRenderInstance.GetComponent<Renderer>());
                }

                // Re-enable in case an earlier, shorter state or Hide switched this renderer off.
                _instantiatedRenderers[i].enabled = true;
                _instantiatedRenderers[i].transform.position = visibleState.PositionHistory[i];

                // evaluate particle curves
                // Particle Life
                float particleLife = 1f - ((float)i / (float)visibleState.PositionLength);
                // particleLife is 1 at index 0 and falls towards 1/n at the last index. With n =
                // 4, index 3 gives 0.25, and that value drives both the scale curve and the colour
                // gradient.
                float particleScaleVariationPositionFromDissipationWeight = _scale.Evaluate(particleLife);
                float particleScale = Mathf.Lerp(_startScale, _endScale, particleScaleVariationPositionFromDissipationWeight);
                Color particleColor = _color.Evaluate(particleLife);

                // assign values to shader
                _instantiatedRenderers[i].material.SetFloat("_SimTime", visibleState.SimTime);
                // Renderer.material gives each billboard its own material instance, so these
                // per-particle values do not leak between billboards.
                _instantiatedRenderers[i].material.SetFloat("_Intensity", particleIntensity);
                _instantiatedRenderers[i].material.SetFloat("_ParticleScale", particleScale);
                _instantiatedRenderers[i].material.SetColor("_ParticleColor", particleColor);
            }

            // Renderers past the current length are only disabled, not destroyed, so a later
            // longer state reuses them.
            for (int i = visibleState.PositionLength; i < _instantiatedRenderers.Count; i++)
            {
                _instantiatedRenderers[i].enabled = false;
            }
        }

        /// <summary>
        /// Destroys every existing instance, then creates count new ones, all disabled until
        /// SetState enables them.
        /// </summary>
        public void PreSpawnBillboards(int count)
        {
            // Pops from the end. Null entries, whose object was destroyed elsewhere, are still
            // removed, just not destroyed again. DestroyImmediate also works outside play mode.
            while (_instantiatedRenderers.Count > 0)
            {
                if (_instantiatedRenderers[_instantiatedRenderers.Count - 1] != null)
                {
                    DestroyImmediate(_instantiatedRenderers[_instantiatedRenderers.Count - 1].gameObject);
                }

                _instantiatedRenderers.RemoveAt(_instantiatedRenderers.Count - 1);
            }

            _instantiatedRenderers.Clear();

            // The list is empty at this point, so the Count check is always true and exactly count
            // instances are created.
            for (int i = 0; i < count; i++)
            {
                // instantiate more billboards if needed
                if (_instantiatedRenderers.Count <= i)
                {
                    GameObject newRenderInstance = Object.Instantiate(_renderPrefab, transform);
                    newRenderInstance.SetActive(true);
                    _instantiatedRenderers.Add(newRenderInstance.GetComponent<Renderer>());
                    _instantiatedRenderers[i].enabled = false;
                }
            }
        }
    }
}
