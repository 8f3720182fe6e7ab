/*
 * Draws one scrambled section as a ring marker on the 2D scenario map and keeps it in step with
 * the squadron menu. Initialize binds the marker to the selection button at the given index and
 * fills in altitude, heading, air force and colours. It also subscribes to the squadron's aircraft
 * changes and to the manager's static selection event, and OnDestroy drops both subscriptions
 * again. A click goes to the map, comes back through the selection event, and ends in Highlight or
 * DeselectSection, which also recolour the Menu2DTargetManager on the same object. Sections that
 * target this one register icons that are laid out around the ring, and pointer and scroll input
 * is passed on to the map's pan-and-zoom control.
 */
using System.Collections.Generic;
using CyreNor;
using UnityEngine;
using UnityEngine.EventSystems;

public class Menu2DMapSection : MonoBehaviour, IScrollHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private UnityEngine.UI.Button buttonComponent;
    public AirForceType airforce;
    public string sectionSquadronID;

    public int sectionIndex;
    public Menu2DScenarioMap map;
    /// <summary>
    /// Radius, in anchored-position units, of the circle on which target icons are placed around
    /// the section centre.
    /// </summary>
    public float targetIconCreationDistance = 55;
    /// <summary>
    /// Scales how strongly the zoom value drives the faction icon's alpha; Update shows the worked
    /// range.
    /// </summary>
    public float factionIconAlphaZoomMultiplier = 0.1f;
    private Color factionIconColor = Color.white;
    private Color textColor = Color.white;

    [HideInInspector]
    public Shapes.Line targetLink;

    [Header("Object references")]
    [SerializeField] private Shapes.Disc innerCircle;
    [SerializeField] private Shapes.Disc borderLine;
    [SerializeField] private Color emptySectionColor = Color.grey;
    [SerializeField] private Shapes.Disc outerLine;
    public Shapes.Disc targetLine;
    [SerializeField] private Shapes.Line divider;
    [SerializeField] private Color populatedSectionRingColor = Color.grey;
    [ColorUsage(true, true)]
    [SerializeField] private Color selectedSectionRingColor = Color.white;
    [SerializeField] private TMPro.TextMeshProUGUI altitudeText;
    [SerializeField] private TMPro.TextMeshProUGUI airforceAndSquadronIDText;
    [SerializeField] private RectTransform headingPointer;
    [SerializeField] private UnityEngine.UI.Image attackIcon;
    [SerializeField] private UnityEngine.UI.Image defendIcon;
    [SerializeField] private UnityEngine.UI.Image factionImage;
    [SerializeField] private Sprite RAFIcon;
    [SerializeField] private Sprite LWIcon;

    private MenuMapPanAndZoom mapScroller;
    public MenuScrambledSquadronSelectionButton associatedButton;

    /// <summary>
    /// Target icons keyed by the index of the section that targets this one; the same key names the
    /// icon and picks the link to recolour.
    /// </summary>
    private Dictionary<int, UnityEngine.UI.Image> sectionTargets;
    private Menu2DTargetManager targetManager;

    /// <summary>
    /// Must run before any target notification, because the dictionary is created here, and before
    /// Update can fade anything, because mapScroller is assigned last.
    /// </summary>
    public void Initialize(int sectionIndex)
    {
        sectionTargets = new Dictionary<int, UnityEngine.UI.Image>();
        associatedButton = MenuScrambledSquadronsManager.Instance.GetSquadronSelectionButtonByIndex(sectionIndex);

        if (!buttonComponent)
        {
            buttonComponent = GetComponent<UnityEngine.UI.Button>();
        }

        // Squadrons created by the AI get a dashed outer ring, and all other origins get a solid
        // one.
        if (associatedButton.origin == MenuScrambledSquadronSelectionButton.SquadronOrigin.AI)
        {
            outerLine.Dashed = true;
        }
        else
        {
            outerLine.Dashed = false;
        }

        targetManager = GetComponent<Menu2DTargetManager>();

        associatedButton.AssociatedSquadron.OnSquadronAircraftsChanged += UpdateIcon;
        this.sectionIndex = sectionIndex;

        sectionSquadronID = associatedButton.AssociatedSquadron.SquadronID;
        airforce = associatedButton.AssociatedSquadron.AirForce;

        // Altitude comes from the first plane slot's height truncated toward zero, so 1250.7 shows
        // as "1250 ft"; a section with no slots throws here.
        altitudeText.text = ((int)associatedButton.Section.PlaneSlots[0].Position.y).ToString() + " ft";

        OrientPointer();

        string airForceShortName = "";

        // Air forces other than these two leave the short name empty and keep the prefab's faction
        // sprite.
        switch (associatedButton.AssociatedSquadron.AirForce)
        {
            case AirForceType.RoyalAirForce:
                airForceShortName = "RAF";
                factionImage.sprite = RAFIcon;
                break;
            case AirForceType.Luftwaffe:
                airForceShortName = "LW";
                factionImage.sprite = LWIcon;
                break;
        }

        airforceAndSquadronIDText.text = $"{airForceShortName} {sectionSquadronID}";
        SetColor(PaletteManagerSO.GetPaletteViaAirforce(associatedButton.Section.Airforce)._menuTabColor.TabColor);

        buttonComponent.onClick.AddListener(SelectSection);
        MenuScrambledSquadronsManager.OnSelectedScrambledSquadronChanged += CheckHighlightSquadron;

        mapScroller = map.panAndZoom;
    }

    void Update()
    {
        // fade the faction icon in and the texts out depending on the map zoom
        if (mapScroller != null)
        {
            // With the default multiplier of 0.1 and a zoom value of 0, the product 0.1 is clamped
            // up to 0.2, so the icon shows at 0.2 alpha and the texts at 0.8; the clamp keeps both
            // between 0.2 and 0.8.
            factionIconColor.a = Mathf.Clamp((1f - mapScroller.zoomValue) * factionIconAlphaZoomMultiplier, 0.2f, 0.8f);
            factionImage.color = factionIconColor;

            textColor.a = 1f - factionIconColor.a;
            altitudeText.color = textColor;
            airforceAndSquadronIDText.color = textColor;
        }
    }

    void CheckHighlightSquadron(MenuScrambledSquadronSelectionButton selectedButton)
    {
        // The event reaches every section on the map, so the one whose index matches asks the map
        // to highlight it and all the others reset themselves.
        if (selectedButton.sectionIndex == sectionIndex)
            map.ChangeHighlightedSection(this);
        else
            DeselectSection();
    }

    /// <summary>
    /// Rotates the heading pointer around the section centre to match the lead plane's yaw, keeping
    /// its original distance from the centre.
    /// </summary>
    void OrientPointer()
    {
        var pos = headingPointer.localPosition;
        var mag = pos.magnitude;
        // The pointer is moved to the centre first so that the offset below is applied from there
        // along the new rotation.
        headingPointer.localPosition = Vector2.zero;

        // Vector3 equality is approximate; when the section's up axis faces world forward, its
        // rotation is zeroed for the move so that headingPointer.up, a world-space direction,
        // matches the local axes, and is then restored.
        if (transform.up == Vector3.forward)
        {
            var updatedEuler = transform.eulerAngles;
            transform.eulerAngles = Vector3.zero;
            headingPointer.localEulerAngles = new Vector3(0, 0, -associatedButton.Section.PlaneSlots[0].Orientation.eulerAngles.y);
            headingPointer.localPosition += headingPointer.up * mag;
            transform.eulerAngles = updatedEuler;
        }
        else
        {
            headingPointer.localEulerAngles = new Vector3(0, 0, -associatedButton.Section.PlaneSlots[0].Orientation.eulerAngles.y);
            headingPointer.localPosition += headingPointer.up * mag;
        }
    }

    /// <summary>
    /// Runs on aircraft changes so the marker switches between empty and populated styling.
    /// </summary>
    void UpdateIcon()
    {
        SetColor(PaletteManagerSO.GetPaletteViaAirforce(associatedButton.Section.Airforce)._menuTabColor.TabColor);
    }

    public void SelectSection()
    {
        map.SelectSection(this);
    }

    /// <summary>
    /// Colours the border ring, lights this section's own target elements and asks the map to
    /// highlight the section it targets.
    /// </summary>
    public void Highlight()
    {
        borderLine.Color = selectedSectionRingColor;
        targetManager.SectionSelected();
        map.SetTargetHighlight(this.sectionIndex);
    }

    public void DeselectSection()
    {
        // Returns early when the ring reference is null or its object has been destroyed.
        if (borderLine == null)
            return;

        borderLine.Color = Color.black;
        targetManager.SectionDeselected();
    }

    /// <summary>
    /// Populated sections get a filled inner circle in the air force colour and a neutral ring; a
    /// section with 0 aircraft swaps this, showing a grey centre with the colour on the ring.
    /// </summary>
    void SetColor(Color sectionColor)
    {
        if(!associatedButton)
        {
            associatedButton = MenuScrambledSquadronsManager.Instance.GetSquadronSelectionButtonByIndex(sectionIndex);
        }

        if (associatedButton.AssociatedSquadron.SquadronAircraft.Count > 0)
        {
            innerCircle.Color = sectionColor;
            outerLine.Color = populatedSectionRingColor;
        }
        else
        {
            innerCircle.Color = emptySectionColor;
            outerLine.Color = sectionColor;
        }
    }

    /// <summary>
    /// Forwarded so that dragging and zooming keep working while the pointer is over a section
    /// marker; mapScroller must already be set by Initialize.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        mapScroller.OnPointerDown(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        mapScroller.OnPointerUp(eventData);
    }

    public void OnScroll(PointerEventData eventData)
    {
        mapScroller.OnScroll(eventData);
    }

    /// <summary>
    /// Unsubscribing matters because the selection event is static and would otherwise keep calling
    /// this destroyed section.
    /// </summary>
    private void OnDestroy()
    {
        associatedButton.AssociatedSquadron.OnSquadronAircraftsChanged -= UpdateIcon;
        MenuScrambledSquadronsManager.OnSelectedScrambledSquadronChanged -= CheckHighlightSquadron;
    }

    /// <summary>
    /// Called once per section that targets this one; a second call with the same index throws,
    /// because Dictionary.Add rejects duplicate keys.
    /// </summary>
    public void NotifySectionIsTarget(int sectionIndex, TargetType targetType)
    {
        UnityEngine.UI.Image targetIcon = null;

        if (targetType == TargetType.Attack)
        {
            targetIcon = Instantiate(attackIcon, transform);
        }
        else if (targetType == TargetType.Defend)
        {
            targetIcon = Instantiate(defendIcon, transform);
        }

        // Index 3 with an Attack target gives an icon named "3Attacking".
        targetIcon.gameObject.name = sectionIndex.ToString() + targetType.ToString() + "ing";
        targetIcon.color = targetManager.UnselectedColor;
        sectionTargets.Add(sectionIndex, targetIcon);

        RecalculateTargetIcons();
    }

    /// <summary>
    /// The colour comes from the originating section's target type in the scenario, and the index
    /// must already be registered through NotifySectionIsTarget, or the dictionary lookup throws.
    /// </summary>
    public void HighlightTargetIcon(int originatingSectionIndex)
    {
        var targetType = MenuScrambledSquadronsManager.Instance.Scenario.Sections[originatingSectionIndex].SectionTarget.TargetType;
        var targetIcon = sectionTargets[originatingSectionIndex];
        targetIcon.color = targetManager.GetColorFromTargetType(targetType);
        targetManager.HighlightLink(originatingSectionIndex);
        targetLine.Color = targetManager.GetColorFromTargetType(targetType);
    }

    /// <summary>
    /// Resets every registered icon, its link and the target ring to the unselected colour.
    /// </summary>
    public void UnhighlightTargetIcons()
    {
        foreach(var t in sectionTargets)
        {
            t.Value.color = targetManager.UnselectedColor;
            targetManager.UnhighlightLink(t.Key);
        }
        targetLine.Color = targetManager.UnselectedColor;
    }

    /// <summary>
    /// Lays out the target ring and every icon again after each new registration; sectionTargets is
    /// never empty here because this runs straight after an Add.
    /// </summary>
    void RecalculateTargetIcons()
    {
        targetLine.gameObject.SetActive(true);
        var targetCount = sectionTargets.Count;

        // if we have more than one target, we dash the target line into one arc per target section
        if (targetCount > 1)
        {
            targetLine.Dashed = true;
            targetLine.DashSize = targetCount;
            targetLine.DashSpacing = 0.4f;

            // calculating total empty space between the dash arcs, and then dividing the space between pairs of arcs
            float emptySpaceTotal = 360f / targetLine.DashSize * (1 - targetLine.DashSpacing);
            float emptySpaceForEachArc = emptySpaceTotal / 2;

            float theta = 90 - emptySpaceForEachArc;
            float arcSizeHalf = 360 / targetLine.DashSize * 0.5f;
            float theta2 = theta + arcSizeHalf;

            float offsetRatio = theta2 / emptySpaceTotal;

            float offset = offsetRatio * targetLine.DashSpacing;
            float offset2 = offsetRatio - offset;
            targetLine.DashOffset = offset2;
        }
        else
        {
            // A single target keeps one dash with fixed spacing and offset.
            targetLine.DashSize = 1;
            targetLine.DashSpacing = 0.1f;
            targetLine.DashOffset = 0.3f;
        }

        // setting the position of the section target indicator icons
        float startingAngleDegrees = 90;
        // This is integer division, so the step is in whole degrees: 3 targets step 120 and 7 step
        // 51.
        float angle = 360 / targetCount;

        var distanceFromSectionCenterDiagonal = targetIconCreationDistance;

        // Icons start straight up at 90 degrees and go counterclockwise in dictionary order; with
        // 2 targets and the default radius of 55 they land at (0, 55) and (0, -55).
        foreach (var t in sectionTargets)
        {
            Vector2 pos = new Vector2(Mathf.Cos(startingAngleDegrees * Mathf.Deg2Rad), Mathf.Sin(startingAngleDegrees * Mathf.Deg2Rad)).normalized * distanceFromSectionCenterDiagonal;
            t.Value.rectTransform.anchoredPosition = pos;
            startingAngleDegrees += angle;
        }
    }
}
