/*
 * Shows one aircraft's status in a uGUI panel by passing the aircraft to child widgets and drawing
 * two rows of pip images, one for ammo and one for stamina. The child widgets are the health bar,
 * name pill, interaction and firing warnings, and sprite. SetDisplayAircraft stores the aircraft
 * and refreshes every part. OnEnable repeats that refresh except for the name and pilot portrait,
 * so a disabled panel catches up when it is shown again. The pip rows are instantiated on the
 * first refresh and only recoloured after that.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class AircraftInfoPanel_UGUI : MonoBehaviour
    {
        [SerializeField]
        [Header("Obj References")]
        private AircraftHealthBar _healthBar;

        [SerializeField]
        private PilotNamePill _namePill;

        [SerializeField]
        private AircraftHasInteractedWarning _hasInteracted;

        [SerializeField]
        private AircraftIsFiringWarning _isFiring;

        [SerializeField]
        private AircraftSprite _aircraftSprite;

        [SerializeField]
        private Image _pilotImage;

        [SerializeField]
        private Image _ammoImagePrefab;

        [SerializeField]
        private Transform _ammoImageContainer;

        [SerializeField]
        private Image _staminaImagePrefab;

        [SerializeField]
        private Transform _staminaImageContainer;

        [SerializeField]
        [Header("Colors")]
        private Color _availableAmmoColor = Color.yellow;

        [SerializeField]
        private Color _unavailableAmmoColor = Color.grey;

        [SerializeField]
        private Color _availableStaminaColor = Color.red;

        [SerializeField]
        private Color _unavailableStaminaColor = Color.black;

        /// <summary>
        /// Number of pips in each row; a row is rebuilt whenever its list holds a different number
        /// of images.
        /// </summary>
        private const int AMMO_IMAGES_COUNT = 10;
        private const int STAMINA_IMAGES_COUNT = 10;

        /// <summary>
        /// Stays null until SetDisplayAircraft receives an aircraft; the Update helpers read it
        /// without their own null check, so they are only called after this null test passes.
        /// </summary>
        private Aircraft _aircraftDisplayed;

        /// <summary>
        /// These lists start empty, so the first UpdateAmmo or UpdateStamina sees a count of 0
        /// instead of 10 and instantiates the pips.
        /// </summary>
        private List<Image> _createdAmmoImages = new List<Image>();
        private List<Image> _createdStaminaImages = new List<Image>();

        public void SetDisplayAircraft(Aircraft target)
        {
            // The field is assigned even when the value is null. Passing null makes later OnEnable
            // calls skip the refresh, while the widgets keep showing the previous aircraft.
            _aircraftDisplayed = target;

            if (_aircraftDisplayed != null)
            {
                UpdateNameBadge();
                UpdatePilotImage();
                UpdateInteractedWarning();
                UpdateHealthFill();
                UpdateFiring();
                UpdateAircraftSprite();
                UpdateAmmo();
                UpdateStamina();
            }
        }

        /// <summary>
        /// Refreshes only the state that can change during play; the name badge and portrait are
        /// set only through SetDisplayAircraft.
        /// </summary>
        private void OnEnable()
        {
            if (_aircraftDisplayed != null)
            {
                UpdateHealthFill();
                UpdateInteractedWarning();
                UpdateFiring();
                UpdateAircraftSprite();
                UpdateAmmo();
                UpdateStamina();
            }
        }

        /// <summary>
        /// Each widget helper skips its widget when the inspector reference is unassigned, so the
        /// panel works with any subset of widgets.
        /// </summary>
        private void UpdateInteractedWarning()
        {
            if (_hasInteracted != null)
            {
                _hasInteracted.UpdateWarning(_aircraftDisplayed);
            }
        }

        private void UpdateFiring()
        {
            if (_isFiring != null)
            {
                _isFiring.UpdateWarning(_aircraftDisplayed);
            }
        }

        private void UpdateNameBadge()
        {
            if (_namePill != null)
            {
                _namePill.UpdateNameBadge(_aircraftDisplayed);
            }
        }

        private void UpdateHealthFill()
        {
            if (_healthBar != null)
            {
                _healthBar.UpdateHealthFill(_aircraftDisplayed);
            }
        }

        private void UpdateAircraftSprite()
        {
            if (_aircraftSprite != null)
            {
                _aircraftSprite.UpdateSprite(_aircraftDisplayed);
            }
        }


        private void UpdatePilotImage()
        {
            // A portrait is set only for RAF aircraft that have a pilot. In every other case the
            // image keeps its current sprite. ImageID indexes the library's sprite array directly,
            // so it must be within that array.
            if (_aircraftDisplayed._pilot != null)
            {
                if (_aircraftDisplayed.info.airForce == AirForceType.RoyalAirForce)
                {
                    _pilotImage.sprite = PrefabLibrary.Instance().LibraryData.RAFPilots_Sprites[_aircraftDisplayed._pilot.ImageID];
                }
            }
        }

        private void UpdateAmmo()
        {
            // Rebuilds the row when the list is missing or has the wrong size. The old pip
            // GameObjects are destroyed first so that none are left under the container.
            if (_createdAmmoImages == null || _createdAmmoImages.Count != AMMO_IMAGES_COUNT)
            {
                if (_createdAmmoImages != null)
                {
                    for (int i = 0; i < _createdAmmoImages.Count; i++)
                    {
                        Destroy(_createdAmmoImages[i].gameObject);
                    }
                    _createdAmmoImages.Clear();
                }

                _createdAmmoImages = new List<Image>();
                for (int i = 0; i < AMMO_IMAGES_COUNT; i++)
                {
                    _createdAmmoImages.Add(Image.Instantiate(_ammoImagePrefab, _ammoImageContainer));
                }
            }

            // The ammo fraction uses the clip size of the first weapon only. With no weapons the
            // fraction stays 0 and every pip is shown as unavailable.
            float percentageRemaining = 0f;
            if (_aircraftDisplayed.Weapons != null && _aircraftDisplayed.Weapons.Count > 0)
            {
                percentageRemaining = ((float)_aircraftDisplayed.AmmoRemaining()) / ((float)_aircraftDisplayed.Weapons[0].Definition.ClipSize);
            }
            for (int i = 0; i < AMMO_IMAGES_COUNT; i++)
            {
                // A pip is lit when its index is below fraction × 10, so partial pips round up.
                // For example, 35 rounds of a 100-round clip gives 3.5, which lights pips 0 to 3
                // (four pips); 0 ammo lights none.
                if (i < percentageRemaining * AMMO_IMAGES_COUNT)
                {
                    _createdAmmoImages[i].color = _availableAmmoColor;
                }
                else
                {
                    _createdAmmoImages[i].color = _unavailableAmmoColor;
                }
            }
        }

        private void UpdateStamina()
        {
            // Builds the row on demand in the same way as the ammo row, using the stamina prefab
            // and container.
            if (_createdStaminaImages == null || _createdStaminaImages.Count != STAMINA_IMAGES_COUNT)
            {
                if (_createdStaminaImages != null)
                {
                    for (int i = 0; i < _createdStaminaImages.Count; i++)
                    {
                        Destroy(_createdStaminaImages[i].gameObject);
                    }
                    _createdStaminaImages.Clear();
                }

                _createdStaminaImages = new List<Image>();
                for (int i = 0; i < STAMINA_IMAGES_COUNT; i++)
                {
                    _createdStaminaImages.Add(Image.Instantiate(_staminaImagePrefab, _staminaImageContainer));
                }
            }

            // Stamina is used directly as the fill fraction, so 1 lights all ten pips. For
            // example, 0.42 gives 4.2 and lights pips 0 to 4.
            float percentageRemaining = _aircraftDisplayed._simStates.PilotStates.Stamina;
            for (int i = 0; i < STAMINA_IMAGES_COUNT; i++)
            {
                if (i < percentageRemaining * STAMINA_IMAGES_COUNT)
                {
                    _createdStaminaImages[i].color = _availableStaminaColor;
                }
                else
                {
                    _createdStaminaImages[i].color = _unavailableStaminaColor;
                }
            }
        }

    }
}
