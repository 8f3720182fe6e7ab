/*
 * Represents one section position that holds a single PilotManagementMenuEntry, filled from its
 * UIDroppableZone or through SetEntry when an entry is released over it. SlotPilot marks the pilot
 * Available, refreshes the entry and watches its DraggableUIElement, so grabbing that entry again
 * empties the slot. A leader slot also toggles a no-leader warning and asks the
 * PilotManagementMenu to recheck its progress button whenever it fills or empties. While any item
 * is dragged, an empty slot highlights when the pointer is over its first child.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyreNor
{
    public class PilotManagementMenuSectionSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] PilotManagementMenuEntry _pilotEntry;
        public DraggableUIElement DraggableComponent { get; private set; }

        private CampaignPilotToken _pilotToken;
        public CampaignPilotToken PilotToken { get => _pilotToken; set => _pilotToken = value; }

        [SerializeField] private PilotManagementMenu _pilotManagementMenu;

        [SerializeField] private TextMeshProUGUI _pilotNameText;
        [SerializeField] private Image _pilotImage;
        [SerializeField] private Transform _pilotStaminaContainer;

        [SerializeField] private GameObject _highlight;

        [SerializeField] private GameObject _noLeaderWarning;
        [SerializeField] private TextMeshProUGUI _clickToInteractText;

        [SerializeField] UIDroppableZone _droppableZone;
        [SerializeField] bool isLeaderSlot = false;

        private void Start()
        {
            _droppableZone.OnElementAdded += CheckUpdateElement;
        }

        public void CheckUpdateElement(DraggableUIElement entry, object arg2)
        {
            // Acts only when the zone lists more than one element; the last element then replaces
            // the current entry if it differs, so with [A, B] listed and A slotted, B takes over.
            if (_droppableZone.Elements.Count > 1)
            {
                if (_droppableZone.Elements[_droppableZone.Elements.Count - 1].GetComponent<PilotManagementMenuEntry>() != _pilotEntry)
                {
                    _pilotEntry = _droppableZone.Elements[_droppableZone.Elements.Count - 1].GetComponent<PilotManagementMenuEntry>();
                    PilotToken = _pilotEntry.PilotToken;
                    SlotPilot(PilotToken);
                }
            }
        }

        /// <summary>
        /// A non-null token needs _pilotEntry already set, which SetEntry and CheckUpdateElement do
        /// before calling.
        /// </summary>
        public void SlotPilot(CampaignPilotToken pilotInfo)
        {
            if(_pilotEntry != null)
                _pilotEntry.GetComponent<SlantedListEntry>().enabled = false;

            _pilotToken = pilotInfo;
            if (_pilotToken != null)
            {
                _highlight.SetActive(false);
                if (DraggableComponent != null)
                    DraggableComponent.OnGrabbed -= OnEntryGrabbed;
                DraggableComponent = _pilotEntry.GetComponent<DraggableUIElement>();
                // Reattaches the draggable only when the entry's parent zone differs from this
                // slot's zone.
                if (_droppableZone != _pilotEntry.transform.parent.GetComponent<UIDroppableZone>())
                {
                    DraggableComponent.AttachToDroppableZone(_pilotEntry.transform.parent.GetComponent<UIDroppableZone>(), PilotToken);
                }

                // Overwrites any state the pilot had, Hospitalized included, with Available.
                _pilotToken.state = PilotCampaignState.Available;
                _pilotEntry.SetPilot(PilotToken);
                DraggableComponent.OnGrabbed += OnEntryGrabbed;
            }
            UpdatePilotInfo();

            if (isLeaderSlot == true)
            {
                if(PilotToken == null)
                    _noLeaderWarning.SetActive(true);
                else 
                    _noLeaderWarning.SetActive(false);

                _pilotManagementMenu.CheckEnableProgressButton();
            }
        }

        private void OnEntryGrabbed(DraggableUIElement draggableItem, object elementInfo)
        {
            // Unsubscribes first, so a later grab of the same entry elsewhere cannot clear this
            // slot again.
            DraggableComponent.OnGrabbed -= OnEntryGrabbed;
            PilotToken = null;
            _pilotEntry = null;

            if (isLeaderSlot == true)
            {
                _noLeaderWarning.SetActive(true);
                _pilotManagementMenu.CheckEnableProgressButton();
            }
        }

        public void SetEntry(PilotManagementMenuEntry entry)
        {
            _pilotEntry = entry;
            SlotPilot(entry.PilotToken);
            entry.ResetTransforms();
        }

        public void UpdatePilotInfo()
        {
            if (_pilotToken == null)
            {
                if (_pilotEntry != null)
                {
                    _pilotEntry.gameObject.SetActive(false);
                }
                return;
            }

            _pilotEntry.gameObject.SetActive(true);
            _pilotEntry.GetComponent<PilotManagementMenuEntry>().UpdatePilotInfo();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _pilotManagementMenu.ShowPilotDescription(PilotToken);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _pilotManagementMenu.HidePilotDescription();
        }

        public void Update()
        {
            // The highlight changes only during a drag and only for an empty slot.
            if (DraggableUIElement.IsDraggingItem == false)
                return;

            if (IsMouseInsideGameObject())
            {
                if (PilotToken == null)
                    _highlight.SetActive(true);
            }
            else
            {
                if (PilotToken == null)
                    _highlight.SetActive(false);
            }
        }
        private bool IsMouseInsideGameObject()
        {
            // Hit-tests the first child's rectangle, not this object's.
            RectTransform rTransform = transform.GetChild(0).GetComponent<RectTransform>();

            if (RectTransformToScreenSpace(rTransform, ScrambleEngineManager.UIFXCamera).Contains(Input.mousePosition))
            {
                return true;
            }

            return false;
        }
        public Rect RectTransformToScreenSpace(RectTransform transform, Camera cam)
        {
            Vector3[] positions = new Vector3[4];
            Vector3[] outcomes = new Vector3[4];

            // GetWorldCorners fills the corners bottom-left, top-left, top-right and bottom-right,
            // so corners 0 and 2 give the origin and size: screen points (100, 50) and (300, 150)
            // give Rect(100, 50, 200, 100).
            transform.GetWorldCorners(positions);

            for (int i = 0; i < 4; i++)
            {
                outcomes[i] = cam.WorldToScreenPoint(positions[i]);
            }

            return new Rect(outcomes[0].x, outcomes[0].y, outcomes[2].x - outcomes[0].x, outcomes[2].y - outcomes[0].y);
        }
    }
}
