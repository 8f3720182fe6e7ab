using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//To be attached to items that a player can drop in a droppable zone
public class DraggableUIElement : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    //event signatures
    public Action<DraggableUIElement, object> OnGrabbed;
    public Action<DraggableUIElement, object> OnReleased;

    //whether the player is currently dragging this item
    public bool IsDragging
    {
        get
        {
            return isDragging;
        }
    }
    private bool isDragging = false;

    //get the parent canvas
    private Canvas parentCanvas;

    //initial parent of the item on scene start
    public UIDroppableZone InitialParentZone;

    //RectTransform component
    private RectTransform rectTransform;

    //CanvasScaler component
    private CanvasScaler canvasScaler;

    //if this item's position can be updated currently
    public bool IsGrabbingEnabled = true;

    //the data contained within this item
    public object elementInformation;

    //an id this element has, that can be put in an access list of a receiving drop zone
    public int id;

    /// <summary>
    /// Shrinks the item while the button is held, as press feedback; the scale is restored on
    /// pointer up.
    /// </summary>
    private const float SCALE_FACTOR_ON_CLICK = 0.8f;

    private bool _hasClicked = false;

    private Vector3 _mousePos;

    /// <summary>
    /// Static, so it is shared by all draggable items and tells other code whether any item is
    /// being dragged.
    /// </summary>
    public static bool IsDraggingItem;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            //allow grabbing
            if (IsGrabbingEnabled)
            {
                // Records where the press happened; dragging starts only once the mouse moves away
                // from it (see Update).
                _mousePos = Input.mousePosition;
                _hasClicked = true;
                transform.localScale = Vector3.one * SCALE_FACTOR_ON_CLICK;
            }
            //try cancelling the other item's dragging if not
            else
            {
                if (InitialParentZone != null)
                {
                    // A press on an item that cannot be grabbed is reported to its zone so the
                    // zone can react to the failed grab.
                    InitialParentZone.NotifyGrabbedElementFailed();
                }
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Also clears a press that never turned into a drag, so a plain click never grabs the
        // item.
        _hasClicked = false;
        transform.localScale = Vector3.one;
        ReleaseItem(eventData);
    }

    public void ReleaseItem(PointerEventData eventData)
    {
        //if being dragged, stop dragging on release
        if (IsDragging)
        {
            isDragging = false;

            //caster the raycast to find a droppable zone
            UIDroppableZone zone = GetDroppableZone(eventData);

            if (zone != null)
            {
                //the dropped zone the item was dropped on doesn't contain it
                if (zone != InitialParentZone && zone.IdsToReceive.Contains(id))
                {
                    AttachToDroppableZone(zone, elementInformation);
                    
                }
                else
                {
                    ReturnToInitialPosition();
                }
            }
            else
            {
                ReturnToInitialPosition();
            }
            // Cleared and OnReleased raised only when a drag actually happened, whatever the
            // outcome of the drop.
            IsDraggingItem = false;
            OnReleased?.Invoke(this, elementInformation);
        }
    }

    /// <summary>
    /// Returns the linked zone of the first hit that accepts this id and has room, or can swap
    /// because both zones interchange.
    /// </summary>
    private UIDroppableZone GetDroppableZone(PointerEventData eventData)
    {
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);

        UIDroppableZone zone = null;

        for (int i = 0; i < results.Count; i++)
        {
            UIDroppableZone zone2;

            if (results[i].gameObject.TryGetComponent<UIDroppableZone>(out zone2))
            {
                //this item can be accepted by the zone
                if (zone2.GetLinkedZone().IdsToReceive.Contains(id))
                {
                    //the zone this item is being dropped on has space or can interchange
                    if (zone2.GetLinkedZone().CanReceiveElement() || 
                        (zone2.GetLinkedZone().Interchanges && InitialParentZone.Interchanges))
                    {
                        zone = zone2.GetLinkedZone();
                        break;
                    }
                    
                }

                // Every zone hit that is skipped is told the drop failed, including ones checked
                // before the accepted one.
                zone2.NotifyDroppedElementFailed();
            }
            
        }
        return zone;
    }

    private void ReturnToInitialPosition()
    {
        transform.parent = InitialParentZone.transform;
    }

    public void AttachToDroppableZone(UIDroppableZone zone, object elementInformation)
    {
        transform.SetParent(zone.transform);
        zone.NotifyElementAdded(this, elementInformation, false);

        if (InitialParentZone != null)
        {
            InitialParentZone.NotifyElementRemoved(this, elementInformation);
        }
        // The new zone becomes home, so a later failed drop returns the item here.
        InitialParentZone = zone;
    }

    public void GrabItem()
    {
        if(InitialParentZone == null)
        {
            InitialParentZone = transform.parent.GetComponent<UIDroppableZone>();
        }

        if (!parentCanvas)
        {
            parentCanvas = GetComponentInParent<Canvas>();
            canvasScaler = parentCanvas.GetComponent<CanvasScaler>();
        }

        IsDraggingItem = true;

        isDragging = true;
        // Reparenting to the canvas lifts the item out of zone layouts; zero anchors make
        // anchoredPosition measure from the canvas's bottom-left corner.
        transform.SetParent(parentCanvas.transform);
        rectTransform.anchorMin = Vector3.zero;
        rectTransform.anchorMax = Vector3.zero;

        OnGrabbed?.Invoke(this, elementInformation);
    }

    void Update()
    {
        // Any mouse movement after the press starts a grab; _hasClicked is cleared so GrabItem
        // runs only once.
        if (_hasClicked && _mousePos != Input.mousePosition)
        {
            
            GrabItem();
            _hasClicked = false;
        }
        
        if(isDragging)
        {
            // Get scaling factor
            Vector2 scalingFactor = canvasScaler.referenceResolution / new Vector2(Screen.width, Screen.height);

            //move the item to mouse input
            Vector3 finalPos = Input.mousePosition * scalingFactor;
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.zero;
            rectTransform.anchoredPosition = finalPos;
        }
    }

    //moves this element under the given zone
    public void TakeZoneAsParent(UIDroppableZone newDroppableZone)
    {
        transform.SetParent(newDroppableZone.transform);
    }

    public void OnDrag(PointerEventData eventData)
    { 
        //fires when dragging, but not necessary in our case
    }
}
