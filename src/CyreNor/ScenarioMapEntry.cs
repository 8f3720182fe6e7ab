/*
 * Shows one plane group on the map. Initialize looks up the airframe's sprite and tints it with
 * the base color times the friendly or enemy color. It matches the image aspect to the sprite
 * bounds and labels the entry with the group count and airframe.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyreNor
{
    public class ScenarioMapEntry : MonoBehaviour
    {
        [SerializeField] private Color _baseColor = Color.white;
        [SerializeField] private Color _friendlyColor;
        [SerializeField] private Color _enemyColor;

        [SerializeField] private Image _planeImage;
        /// <summary>
        /// ScenarioMap rotates this image to show the group's heading.
        /// </summary>
        public Image PlaneImage => _planeImage;
        [SerializeField] private AspectRatioFitter _aspectRatioFitter;

        [SerializeField] private TextMeshProUGUI _planeCountText;

        /// <summary>
        /// Initialize this MapEntry visuals accordingly
        /// </summary>
        public void Initialize(AirframeType airframeType, bool isFriendly, int count)
        {
            // Set the plane sprite
            Sprite planeSprite = PrefabLibrary.GetAircraftSprite(airframeType);
            // With no sprite, the image keeps whatever sprite and color it already had, but the
            // label is still written.
            if (planeSprite != null)
            {
                _planeImage.sprite = planeSprite;
                _planeImage.color = _baseColor * (isFriendly ? _friendlyColor : _enemyColor);
                _aspectRatioFitter.aspectRatio = (planeSprite.bounds.size.x / planeSprite.bounds.size.y);
            }

            // Produces text of the form "3x " followed by the airframe enum's name.
            _planeCountText.text = count + "x " + airframeType;
        }
    }
}
