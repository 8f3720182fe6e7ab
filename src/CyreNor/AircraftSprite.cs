/*
 * Tints the aircraft image with an alive or a dead colour and, when the aircraft is not alive in
 * its visible state, shows an optional death overlay.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class AircraftSprite : MonoBehaviour
    {
        [SerializeField]
        [Header("Reference")]
        private Image _planeImage;

        [SerializeField]
        private GameObject _deathToggle;

        [SerializeField]
        [Header("Parameters")]
        private Color _planeAliveColor = Color.white;

        [SerializeField]
        private Color _planeDeadColor = new Color(0.4f, 0.39215687f, 0.4117647f);

        /// <summary>
        /// Hides the overlay at startup so it cannot appear before the first UpdateSprite call.
        /// </summary>
        private void Awake() 
        {
            if (_deathToggle != null)
            {
                _deathToggle.SetActive(false);
            }
        }

        /// <summary>
        /// The aircraft must not be null. The overlay reference is optional and is skipped when
        /// unassigned, so the tint alone then marks death.
        /// </summary>
        public void UpdateSprite(Aircraft aircraft)
        {
            if (aircraft.IsAlive_VisibleStates)
            {
                _planeImage.color = _planeAliveColor;
                if (_deathToggle != null)
                {
                    _deathToggle.SetActive(false);
                }
            }
            else
            {
                _planeImage.color = _planeDeadColor;

                if (_deathToggle != null)
                {
                    _deathToggle.SetActive(true);
                }
            }
        }
    }
}
