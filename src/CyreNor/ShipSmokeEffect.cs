/*
 * Builds a smoke column from a row of billboard renderers spawned under this object and shades
 * them per particle. Start builds the billboards once; Ship then calls SetState with the visible
 * simulation time whenever it changes, which only pushes shader values and does not move the
 * billboards.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    
    public class ShipSmokeEffect : MonoBehaviour
    {
        [Header("Smokestack Parameters")]
        [SerializeField, Range(1, 200)]
        private int _particleCount = 40;

        [SerializeField] private float _smokeHeight = 10f;
        [SerializeField] private float _speedFalloff = 25f;
        [SerializeField] private float _startScale = 1;
        [SerializeField] private float _endScale = 2;
        
        [Header("Scale Particle Over Distance From Smokestack")]
        [SerializeField]
        private AnimationCurve _scale;
        
        [Header("Color Particle Over Distance From Smokestack")]
        [SerializeField]
        private Gradient _color;

        [Header("Reference")]
        [SerializeField]
        private GameObject _renderPrefab;

        /// <summary>
        /// Serialized, so renderers already listed are destroyed and replaced when the billboards
        /// are built.
        /// </summary>
        [SerializeField] 
        private List<Renderer> _instantiatedRenderers = new List<Renderer>();
        
        private void Start()
        {
            CreateBillboards();
        }
        
        private void CreateBillboards()
        {
            foreach (var r in _instantiatedRenderers)
            {
                Destroy(r.gameObject);
            }
            _instantiatedRenderers.Clear();

            // Particle i rises i times gap and trails back by (i/count) squared times
            // _speedFalloff; with 40 particles, height 10 and falloff 25, particle 20 sits 5 up
            // and 6.25 back.
            var gap = _smokeHeight / _particleCount;
            for (var i = 0; i < _particleCount; i++)
            {
                var percentage = (float)i / (float)_particleCount;
                
                var newPosition = Vector3.zero;
                newPosition += i * gap * Vector3.up;
                newPosition += (percentage * percentage) * _speedFalloff * -transform.forward;
                
                var renderGO = Instantiate(_renderPrefab, transform, false);
                renderGO.transform.localPosition = newPosition;
                renderGO.transform.localRotation = Quaternion.identity;
                renderGO.SetActive(true);
                _instantiatedRenderers.Add(renderGO.GetComponent<Renderer>());
                // Indexing by i works because the list was cleared above, so the renderer just
                // added is at index i.
                _instantiatedRenderers[i].enabled = true;
            }

            
            // Weird hack that works because these spawned in items are not in the scene
            // when they attempt to parent themselves, this will be applied when the smokestack
            // goes into the scene, which forces them to reset their local transforms while in the scene,
            // which will not be good for other instances of cinematic ship smoke
            var oldParent = transform.parent;
            // Reparenting with world position kept leaves this object with identity world rotation
            // whatever its parent's rotation is.
            transform.parent = null;
            
            transform.rotation = Quaternion.identity;
            
            transform.SetParent(oldParent, true);
            
            SetState(0);
        }
        
        public void SetState(float visibleTime)
        {
            for (var i = 0; i < _instantiatedRenderers.Count; i++)
            {
                // percentage runs from 0 to just under 1 and samples the curve and gradient; the
                // curve value blends start and end scale, so with 1 and 2 a curve value of 0.5
                // gives 1.5.
                var percentage = (float)i / (float)_instantiatedRenderers.Count;
                var particleScale = _scale.Evaluate(percentage);
                var currentFloatScale = Mathf.Lerp(_startScale, _endScale, particleScale);
                var lerpedColor = _color.Evaluate(percentage);
                
                // Renderer.material gives each renderer its own material instance, so values can
                // differ per particle; a visible time of 40 becomes 1.
                _instantiatedRenderers[i].material.SetFloat("_SimTime", (visibleTime * 0.025f));
                _instantiatedRenderers[i].material.SetFloat("_Intensity", 1);
                _instantiatedRenderers[i].material.SetFloat("_ParticleScale", currentFloatScale);
                _instantiatedRenderers[i].material.SetColor("_ParticleColor", lerpedColor);
            }
        }
    }
}
