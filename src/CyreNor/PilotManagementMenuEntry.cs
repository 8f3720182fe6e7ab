/*
 * Shows one squadron pilot as a draggable list entry, and SetPilot refreshes its name, portrait,
 * flag, injury or death icons, kill count, stamina pips and trait icons. Initialise must run
 * first: it caches the RectTransform that ResetTransforms needs and links the DraggableUIElement
 * to the parent's UIDroppableZone. A grab turns off the SlantedListEntry layout and subscribes a
 * release handler for that drag only. On release, the entry either hands itself to an enclosing
 * PilotManagementMenuSectionSlot or asks the PilotManagementMenu to re-anchor it in the list.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyreNor
{
    public class PilotManagementMenuEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private GameObject _pilotTokenGameObject;
        [SerializeField] private TextMeshProUGUI _pilotName;
        [SerializeField] private Image _pilotImage;
        [SerializeField] private Image _flagImage;

        [SerializeField] private GameObject _killIconsContainer;
        [SerializeField] private TextMeshProUGUI _pilotKillCount;
        [SerializeField] private Transform _pilotStaminaContainer;

        private CampaignPilotToken _pilotToken;
        public CampaignPilotToken PilotToken {  get { return _pilotToken; } set { _pilotToken = value; } }

        [SerializeField] private SlantedListEntry _slantedListEntryComponent;
        private PilotManagementMenu _pilotManagementMenu;

        [SerializeField] private GameObject _pilotHurtIcon;
        [SerializeField] private TextMeshProUGUI _pilotHurtDayCounter;
        [SerializeField] private GameObject _pilotDeadIcon;

        [SerializeField] private DraggableUIElement _draggableComponent;
        [SerializeField] private GameObject _highlightImage;

        [SerializeField] private GameObject _traitIconsContainer;

        private RectTransform _rectTransform;

        /// <summary>
        /// Guards the OnGrabbed subscription, so repeated Initialise calls add only one
        /// OnEntryBeginDrag handler instead of stacking more.
        /// </summary>
        private bool _initialisedDragEvent;
        public PilotManagementMenu PilotManagementMenu
        {
            get { return _pilotManagementMenu; }
            set { _pilotManagementMenu = value; }
        }

        public void Initialise(PilotManagementMenu pilotManagementMenuRef)
        {
            _rectTransform = GetComponent<RectTransform>();

            // PilotToken should already be set, because it goes both to the parent's zone and into
            // elementInformation.
            _draggableComponent.AttachToDroppableZone(transform.parent.GetComponent<UIDroppableZone>(), PilotToken);
            _draggableComponent.elementInformation = PilotToken;

            _pilotManagementMenu = pilotManagementMenuRef;
            if (!_initialisedDragEvent)
            {
                _draggableComponent.OnGrabbed += OnEntryBeginDrag;
                _initialisedDragEvent = true;
            }
        }

        public void SetPilot(CampaignPilotToken pilotToken)
        {
            _pilotToken = pilotToken;
            // A null token hides the token object and leaves the other widgets as they were.
            if (pilotToken != null)
            {
                _pilotTokenGameObject.SetActive(true);
                UpdatePilotInfo();
            }
            else
            {
                _pilotTokenGameObject.SetActive(false);
            }
        }

        public void UpdatePilotInfo()
        {
            if (PilotToken == null)
                return;

            // The lookups index library arrays directly: ImageID indexes the portrait array, and
            // the Nationality enum, cast to int, indexes the flag array, so both arrays must
            // follow those numbering orders.
            _pilotName.text = _pilotToken._associatedPilot.Name;
            _pilotImage.sprite = PrefabLibrary.Instance().LibraryData.RAFPilots_Sprites[_pilotToken._associatedPilot.ImageID];
            _flagImage.sprite = PrefabLibrary.Instance().LibraryData.NationFlags[(int)_pilotToken._associatedPilot.Nationality];

            // Shows at most one status: Dead shows the dead icon, Hospitalized shows the hurt icon
            // with the days-left counter, and any other state hides all three.
            if (_pilotToken.state == PilotCampaignState.Dead)
            {
                _pilotHurtDayCounter.gameObject.SetActive(false);
                _pilotHurtIcon.gameObject.SetActive(false);
                _pilotDeadIcon.gameObject.SetActive(true);
            }
            else if (_pilotToken.state == PilotCampaignState.Hospitalized)
            {
                _pilotHurtDayCounter.gameObject.SetActive(true);
                _pilotHurtDayCounter.text = _pilotToken._timeUntilAvailable.ToString();
                _pilotHurtIcon.gameObject.SetActive(true);
                _pilotDeadIcon.gameObject.SetActive(false);
            }
            else
            {
                _pilotHurtDayCounter.gameObject.SetActive(false);
                _pilotHurtIcon.gameObject.SetActive(false);
                _pilotDeadIcon.gameObject.SetActive(false);
            }

            if (_pilotToken._associatedPilot.Stats.Kills > 0)
            {
                _killIconsContainer.SetActive(true);
                _pilotKillCount.text = _pilotToken._associatedPilot.Stats.Kills.ToString();
            }
            else
            {
                _killIconsContainer.SetActive(false);
            }


            // Scales stamina by ten, with one pip per child. A value of 0.45 becomes 4.5, so
            // children 0 to 4 pass i < 4.5 and turn white while the rest turn black; any fraction
            // lights one more pip.
            float normalisedStaminaAmount = _pilotToken.GetStaminaPercentage();
            normalisedStaminaAmount *= 10;
            for (int i = 0; i < _pilotStaminaContainer.childCount; i++)
            {
                if (i < normalisedStaminaAmount)
                {
                    _pilotStaminaContainer.GetChild(i).gameObject.GetComponent<Image>().color = Color.white;
                }
                else
                {
                    _pilotStaminaContainer.GetChild(i).gameObject.GetComponent<Image>().color = Color.black;
                }
            }
            // Uses one icon child per trait, in list order, hides spare children and shows no icon
            // for traits beyond the child count. If a trait's definition has no icon, the child
            // keeps its previous sprite.
            if (PilotToken._associatedPilot.Traits.Count > 0)
            {
                _traitIconsContainer.SetActive(true);
                for (int i = 0; i < _traitIconsContainer.transform.childCount; i++)
                {
                    if (i < PilotToken._associatedPilot.Traits.Count)
                    {
                        _traitIconsContainer.transform.GetChild(i).gameObject.SetActive(true);
                        Sprite icon = PilotTraitLibrary.GetTraitDefinitionViaID(PilotToken._associatedPilot.Traits[i].LoadedDefinition.TraitID).Icon;
                        if (icon != null)
                        {
                            _traitIconsContainer.transform.GetChild(i).GetComponent<Image>().sprite = icon;
                        }
                    }
                    else
                    {
                        _traitIconsContainer.transform.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                _traitIconsContainer.SetActive(false);
            }
        }

        /// <summary>
        /// Expects at least two anchors: index 0 becomes the top reference and index 1 the bottom
        /// reference.
        /// </summary>
        public void SetSlantedEntryAnchors(List<RectTransform> anchors)
        {
            _slantedListEntryComponent._topReference = anchors[0];
            _slantedListEntryComponent._bottomReference = anchors[1];
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_pilotManagementMenu == null)
                return;

            _pilotManagementMenu.ShowPilotDescription(PilotToken);
            // The description shows on every hover with a menu set, but the highlight shows only
            // while the draggable allows grabbing.
            if (_draggableComponent.IsGrabbingEnabled)
            {
                _highlightImage.SetActive(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_pilotManagementMenu == null)
                return;

            _pilotManagementMenu.HidePilotDescription();
            _highlightImage.SetActive(false);
        }

        private void OnEntryBeginDrag(DraggableUIElement dragComponent, object elementInfo)
        {
            // The slanted layout stays off for the drag and is turned back on only by
            // OnReleaseCheck, when the entry lands outside a slot.
            _slantedListEntryComponent.enabled = false;
            _highlightImage.SetActive(false);
            ResetTransforms();
            // Subscribed per drag and removed again in OnReleaseCheck, so each release is handled
            // once.
            _draggableComponent.OnReleased += OnReleaseCheck;
        }

        private void OnReleaseCheck(DraggableUIElement draggableComponent, object pilotToken)
        {
            // The parent hierarchy after the drop decides the outcome. Inside a section slot, the
            // entry copies the slot's top and bottom references, keeps its layout off and is
            // passed to SetEntry; otherwise the layout comes back on and the menu sets the list
            // anchors.
            PilotManagementMenuSectionSlot slot = GetComponentInParent<PilotManagementMenuSectionSlot>();
            if (slot != null)
            {
                _slantedListEntryComponent.enabled = false;
                _slantedListEntryComponent._topReference = slot.GetComponent<SlantedListEntry>()._topReference;
                _slantedListEntryComponent._bottomReference = slot.GetComponent<SlantedListEntry>()._bottomReference;

                slot.SetEntry(this);
            }
            else
            {
                _slantedListEntryComponent.enabled = true;
                PilotManagementMenu.SetEntryAnchors(this);
            }

            // Runs after either branch, so the entry snaps to its new parent's centre.
            ResetTransforms();
            _draggableComponent.OnReleased -= OnReleaseCheck;
        }

        /// <summary>
        /// Centres the anchors and zeroes the anchored positions of the entry, its first child and
        /// the token object, using the _rectTransform cached by Initialise.
        /// </summary>
        internal void ResetTransforms()
        {
            ResetAnchors();
            _rectTransform.anchoredPosition = Vector2.zero;
            transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            _pilotTokenGameObject.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }

        private void ResetAnchors()
        {
            _rectTransform.anchorMin = Vector2.one * 0.5f;
            _rectTransform.anchorMax = Vector2.one * 0.5f;
        }
    }
}
