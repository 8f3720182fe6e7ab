/*
 * Shows a carousel of three section buttons for the air section of whichever aircraft gets
 * selected, plus one button per live plane in that section. Selection changes from
 * SelectionTargettingController go through HandleSelectedObjectChanged, SetPlane and
 * CheckSectionButtons, which rebuild only when the section differs. SetSection destroys the old
 * buttons before creating new ones, so buttons from the previous section are not kept beside the
 * new ones. An aircraft button's SelectAircraft calls back into HandleSelectAircraftButton, which
 * goes to the controller and so returns here as a selection event. Visibility combines the
 * UIMaster screen check with a local hide flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace CyreNor.UI
{
    public class AircraftSelectionPanel : MonoBehaviour, UI_Iface
    {
        [Header("Prefabs")]
        [SerializeField] private SelectAircraftButton _aircraftButtonPrefab;
        [SerializeField] private AirSectionButton _sectionButtonPrefab;

        [Header("Object References")]
        [SerializeField] GameObject _aircraftButtonContainer;
        [SerializeField] Transform _lwFactionIcon;
        [SerializeField] Transform _rafFactionIcon;
        public Transform NextSectionParent;
        protected AirSectionButton _nextSectionButton;
        public Transform CurrentSectionParent;
        protected AirSectionButton _currentSectionButton;
        public Transform PreviousSectionParent;
        protected AirSectionButton _previousSectionButton;
        public GameObject SelectedBrackets;

        [Header("Overrides")]
        [SerializeField] bool _hideArcSystems = true;
        /// <summary>
        /// Section buttons are grouped by force. DestroyButtons hands both lists to
        /// GenericHelper.ListKiller on each rebuild.
        /// </summary>
        protected List<AirSectionButton> LWSectionButtons = new List<AirSectionButton>();
        protected List<AirSectionButton> RAFSectionButtons = new List<AirSectionButton>();

        /// <summary>
        /// Holds the aircraft buttons for the current section. CreateAircraftButton fills it, and
        /// DestroyButtons hands it to ListKiller.
        /// </summary>
        protected List<SelectAircraftButton> _sectionAircraftButtons = new List<SelectAircraftButton>();

        public List<GameObject> Arcs = new List<GameObject>();
        /// <summary>
        /// This class sets it only in SetHideMe, which reapplies visibility at once rather than
        /// waiting for the next UIMasterUpdate event.
        /// </summary>
        public bool _hiding { get; protected set; }

        public void SetHideMe(bool hideMe)
        {
            _hiding = hideMe;
            HandleUIMaster();
        }

        /// <summary>
        /// Subscribes to selection changes here and unsubscribes in OnDestroy.
        /// </summary>
        private void Awake()
        {
            SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;
            // Visibility is re-evaluated on every UIMasterUpdate event.
            Events.EventAggregator.Listen(this, Events.EventDef.UIMasterUpdate, HandleUIMaster);

            // With _hideArcSystems on (the default), the arcs, faction icons, the three section
            // anchors and the brackets start inactive. SetSection still builds buttons under those
            // anchors, and they stay hidden while their parents are inactive.
            if (_hideArcSystems)
            {
                for (int i = 0; i < Arcs.Count; i++)
                {
                    Arcs[i].SetActive(false);
                }

                _rafFactionIcon.gameObject.SetActive(false);
                _lwFactionIcon.gameObject.SetActive(false);
                NextSectionParent.gameObject.SetActive(false);
                PreviousSectionParent.gameObject.SetActive(false);
                CurrentSectionParent.gameObject.SetActive(false);
                SelectedBrackets.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
        }

        void HandleSelectedObjectChanged(MonoBehaviour newlySelectedObject)
        {
            Debug.Log("AircraftSelectionPanel :: Handle Selection of " + newlySelectedObject.name);
            // Only aircraft and scenario editor slots change the panel; any other selected type
            // leaves the current buttons in place. If a slot's SpawnedAircraft is null,
            // CheckSectionButtons does nothing.
            if (newlySelectedObject is Aircraft)
            {
                SetPlane(newlySelectedObject as Aircraft);
            }
            else if (newlySelectedObject is ScenarioEditorAircraftSlot)
            {
                SetPlane((newlySelectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft);
            }
        }

        void HandleUIMaster()
        {
            // The screen check wins. When UIMaster disallows screen UI, the panel is off
            // regardless of _hiding; otherwise it is on exactly when _hiding is false.
            if (UIMaster.Instance().CheckAllowScreenUI())
            {
                if (_hiding == false)
                {
                    gameObject.SetActive(true);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        private void SetPlane(Aircraft planeToSet)
{
    CheckSectionButtons(planeToSet);
}

private void CheckSectionButtons(Aircraft planeToSet)
{
    if (planeToSet != null)
    {
        // Rebuilds when there is no current section button yet or when the plane belongs to
        // another section. Selecting a second plane of the shown section leaves the buttons alone.
        if ((_currentSectionButton != null && _currentSectionButton._mySection != planeToSet.info.section) || _currentSectionButton == null)
        {
            SetSection(planeToSet.info.section);
        }
    }
}

public void SetSection(AirSection sectionToSet)
{
    // Neighbours come from the section's index in Airspace.AllSections(), wrapped at both ends.
    // With 4 sections and the current at index 0, prev -1 becomes 3 and next is 1. At index 3,
    // next 4 becomes 0 and prev is 2. With one section, all three buttons use index 0.
    var sectionList = Airspace.AllSections();

    var currIndex = sectionList.IndexOf(sectionToSet);
    int nextIndex = currIndex + 1;
    int prevIndex = currIndex - 1;

    // wrap around in each direction
    if (prevIndex < 0)
    {
        prevIndex = sectionList.Count - 1;
    }

    if (nextIndex >= sectionList.Count)
    {
        nextIndex = 0;
    }

    // Old buttons go first, since CreateSectionButton appends to the same force lists that
    // DestroyButtons empties.
    DestroyButtons();

    var nextSection = sectionList[nextIndex];
    _nextSectionButton = CreateSectionButton(nextSection, NextSectionParent);

    var currSection = sectionList[currIndex];
    _currentSectionButton = CreateSectionButton(currSection, CurrentSectionParent);

    var prevSection = sectionList[prevIndex];
    _previousSectionButton = CreateSectionButton(prevSection, PreviousSectionParent);

    // Creates one aircraft button for each plane that LivePlanes returns for the current section.
    foreach (var aircraft in currSection.LivePlanes())
    {
        CreateAircraftButton(aircraft);
    }

    // The current force's icon moves last among its siblings, so it draws on top in UI ordering,
    // and is shown at full size while the other shrinks to 0.8. Any other air force leaves both
    // icons as they were.
    switch (sectionToSet._AirForce)
    {
        case AirForceType.RoyalAirForce:
            _rafFactionIcon.SetAsLastSibling();
            _lwFactionIcon.transform.localScale = 0.8f * Vector3.one;
            _rafFactionIcon.transform.localScale = Vector3.one;
            break;
        case AirForceType.Luftwaffe:
            _lwFactionIcon.SetAsLastSibling();
            _rafFactionIcon.transform.localScale = 0.8f * Vector3.one;
            _lwFactionIcon.transform.localScale = Vector3.one;
            break;
        default:
            break;
    }
}


        public void HandleSelectAircraftButton(Aircraft planeToSet)
        {
            // Selection goes through the controller rather than updating buttons here. The
            // resulting OnSelectedObjectChanged event then reaches this panel and every
            // SelectAircraftButton.
            SelectionTargettingController.Instance.SetSelectedObject(planeToSet);
        }

        private void DestroyButtons()
        {
            _currentSectionButton = null;

            _nextSectionButton = null;

            _previousSectionButton = null;

            GenericHelper.ListKiller<AirSectionButton>(ref LWSectionButtons);
            GenericHelper.ListKiller<AirSectionButton>(ref RAFSectionButtons);

            // Destroy aircraft buttons.
            GenericHelper.ListKiller<SelectAircraftButton>(ref _sectionAircraftButtons);
        }

        public AirSectionButton CreateSectionButton(AirSection sectionToRender, Transform parent)
        {
            // The prefab is instantiated without a parent, then reparented, and its local position
            // and rotation are reset so it sits at the anchor.
            var sectionButton = GameObject.Instantiate<AirSectionButton>(this._sectionButtonPrefab);
            sectionButton.InitializeMe(sectionToRender);

            // Add to our list of buttons for the force. 
            switch (sectionToRender._AirForce)
            {
                case AirForceType.RoyalAirForce:
                    RAFSectionButtons.Add(sectionButton);
                    break;
                case AirForceType.Luftwaffe:
                    LWSectionButtons.Add(sectionButton);
                    break;
                default:
                    break;
            }

            var buttonTrans = sectionButton.transform;
            buttonTrans.SetParent(parent);
            buttonTrans.localPosition = Vector3.zero;
            buttonTrans.localRotation = new Quaternion();

            // The filled silhouette is scaled per airframe type from PrefabLibrary. Activation
            // comes last, after the button is initialized, parented and scaled.
            sectionButton.Silhouette_Filled.transform.localScale = PrefabLibrary.Instance().GetSilhouetteScale(sectionToRender._AirframeType);
            sectionButton.gameObject.SetActive(true);
            return sectionButton;
        }

        public SelectAircraftButton CreateAircraftButton(Aircraft planeToSelect)
        {
            // The button is parented into the container at creation. selPanel lets it call
            // HandleSelectAircraftButton, and planeID copies the plane's AirspaceID.
            var selectButton = GameObject.Instantiate<SelectAircraftButton>(this._aircraftButtonPrefab, this._aircraftButtonContainer.transform);
            _sectionAircraftButtons.Add(selectButton);

            var colorUpdater = selectButton.gameObject.GetComponentInChildren<ColorUpdater>();

            selectButton.selPanel = this;
            selectButton.SetTargetAircraft(planeToSelect);
            selectButton.planeID = planeToSelect.info.AirspaceID;

            return selectButton;
        }

    }
}
