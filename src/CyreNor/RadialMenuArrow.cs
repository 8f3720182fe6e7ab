/*
 * Swaps one UI Image between two sprites set in the Inspector, showing the active sprite when
 * ToggleIsActive gets true and the inactive one otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class RadialMenuArrow : MonoBehaviour
    {
        [SerializeField]
        private Sprite _activeSprite;

        [SerializeField]
        private Sprite _inactiveSprite;

        [SerializeField]
        private Image _arrowImage;

        public void ToggleIsActive(bool isActive)
        {
            _arrowImage.sprite = isActive ? _activeSprite : _inactiveSprite;
        }
    }
}
