using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using System;

/// <summary>
/// A drop target that holds up to Capacity dragged elements. A Capacity of 0 means no limit.
/// </summary>
public class UIDroppableZone : MonoBehaviour
{
    public bool Interactable = true;
    public int Capacity;

    [SerializeField] private bool interchanges;
    /// <summary>
    /// Swapping needs both the serialized setting and the zone being interactable.
    /// </summary>
    public bool Interchanges { get { return interchanges && Interactable; } }

    private List<DraggableUIElement> elements = new List<DraggableUIElement>();
    public List<DraggableUIElement> Elements { get { return elements; } }
    [SerializeField] private List<int> idsToReceive = new List<int>();
    public List<int> IdsToReceive { get { return idsToReceive; } set { idsToReceive = value; } }

    public System.Action<DraggableUIElement, object> OnElementAdded;
    public System.Action<DraggableUIElement, object> OnElementRemoved;
    public System.Action OnDroppedElementFailed, OnGrabbedElementFailed;

    [SerializeField] private UIDroppableZone _redirectedZone;

    /// <summary>
    /// Dead entries are removed first so destroyed elements do not take up space.
    /// </summary>
    public bool CanReceiveElement()
    {
        ClearNullEntries();
        return (elements.Count < Capacity || Capacity == 0) && Interactable;
    }

    /// <summary>
    /// The swap happens only when both zones allow it, the element comes from a different zone,
    /// this zone is full, and the caller has not passed ingoreInterchange.
    /// </summary>
    public void NotifyElementAdded(DraggableUIElement addedElement, object elementInformation, bool ingoreInterchange = false)
    {

        // If the new element is coming from a zone that accepts interchange, and it contains items already, and it is receiving an item from a new source, 
        // we will swap the items between the sources (interchange)
        // elementInformation argument represents the data type of the element being dropped.
        // true argument means ignore interchange code
        if (Interchanges && addedElement.InitialParentZone != null

            && addedElement.InitialParentZone != this
            && addedElement.InitialParentZone.Interchanges && !ingoreInterchange && !CanReceiveElement())
        {
            Interchange(addedElement);
        }

        else
        {
            // A null element is not added and raises no event.
            if (addedElement != null)
            {
                elements.Add(addedElement);

                OnElementAdded?.Invoke(addedElement, elementInformation);
            }
        }
    }


    /// <summary>
    /// Swaps the first element held here into the dragged element's starting zone, then adopts the
    /// dragged element.
    /// </summary>
    private void Interchange(DraggableUIElement otherZoneElement)
    {
        ClearNullEntries(); // just in case.

        if (elements.Count > 0 && elements[0] != null)
        {
            // Re-parenting happens before the removal event fires, so OnElementRemoved handlers
            // already see the new parent.
            elements[0].InitialParentZone = otherZoneElement.InitialParentZone;
            elements[0].TakeZoneAsParent(otherZoneElement.InitialParentZone);

            // store original data
            object coachInfoData = elements[0].elementInformation;
            DraggableUIElement elementsMoving = elements[0];
            // The held element is removed from this zone before the other zone is told to add it.
            NotifyElementRemoved(elements[0], elements[0].elementInformation); // called elementsMoving (which actually wont move anywhere until interchange is finished) but just used for clarification.

            // not accepting zone, Ignore interchange code to prevent infinite loops.
            otherZoneElement.InitialParentZone.NotifyElementAdded(elementsMoving, coachInfoData, true);

        }

        otherZoneElement.TakeZoneAsParent(this);
        // The swap has already emptied a slot, so this add skips the swap check. Without the true
        // flag the full-zone test could start another swap.
        NotifyElementAdded(otherZoneElement, otherZoneElement.elementInformation, true);
    }


    public void NotifyElementRemoved(DraggableUIElement removedElement, object elementInformation)
    {
        // If the element is not in the list, nothing is removed but OnElementRemoved still fires.
        elements.Remove(removedElement);
        OnElementRemoved?.Invoke(removedElement, elementInformation);
    }

    /// <summary>
    /// Empties the list without raising OnElementRemoved for each element.
    /// </summary>
    public void ClearContainedElements()
    {
        elements.Clear();
    }

    public void ClearNullEntries()
    {
        // Builds a new list, so a list taken from Elements earlier keeps the null entries.
        elements = elements.Where(element => element != null).ToList();

    }

    /// <summary>
    /// Returns the zone set to take this zone's drops, or this zone when none is set.
    /// </summary>
    public UIDroppableZone GetLinkedZone()
    {
        if (_redirectedZone != null) return _redirectedZone;
        else return this;
    }

    public void NotifyDroppedElementFailed()
    {
        OnDroppedElementFailed?.Invoke();
    }

    public void NotifyGrabbedElementFailed()
    {
        OnGrabbedElementFailed?.Invoke();
    }
}
