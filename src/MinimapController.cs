/*
 * Draws a top-down minimap of every aircraft in the airspace. Each aircraft gets an icon, plus an
 * edge indicator shown when it lies beyond the map's margin. Airspace mode changes decide whether
 * icons are rebuilt or reused. During Update, positions are flattened from x/z and then offset,
 * either around the camera or around the planes' centroid. The offset also scrolls the grid
 * texture. The scale controller can be resized automatically to fit the aircraft. Selection and
 * targeting events light ring children on the icon whose list index equals the aircraft's
 * AirspaceID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using CyreNor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Color = UnityEngine.Color;
using Rect = UnityEngine.Rect;

public class MinimapController : UIBaseObject
{
    [Space] 
    [SerializeField] private float mapBackgroundAlpha = 0.1f;
    [SerializeField] private Image mapImage;
    [SerializeField] private Transform iconsContainer;
    [SerializeField] private Transform scaleController;
    [SerializeField] private RawImage grid;
    [SerializeField] private RectTransform aircraftMapIconPrefab;
    [SerializeField] private RectTransform offMapIndicatorPrefab;
    /// <summary>
    /// A fraction used twice: auto-scaling multiplies the scale by one minus it, and the off-map
    /// threshold grows by one plus it. The default 0.25 gives factors of 0.75 and 1.25.
    /// </summary>
    [SerializeField] private float sideMarginValue = 0.25f;
    [SerializeField] private bool useAutoScaling;
    /// <summary>
    /// Bounds for the auto-scaling clamp, which is applied before the side margin, so the final
    /// scale can fall below minIconScale; for example 0.1 becomes 0.075.
    /// </summary>
    [SerializeField] private float minIconScale = 0.1f;
    [SerializeField] private float maxIconScale = 1.5f;
    
    private ScrambleCam gameplayCamera;
    public ScrambleCam GameplayCamera
    {
        get
        {
            // Unity's overloaded bool test also catches a destroyed camera, so the component is
            // fetched again from the engine's main camera.
            if (!gameplayCamera)
            {
                gameplayCamera = ScrambleEngineManager.MainCamera.GetComponent<ScrambleCam>();
            }

            return gameplayCamera;
        }
        set { gameplayCamera = value; }
    }

    /// <summary>
    /// Zero means "not captured yet". The first placement records the scale controller's scale
    /// here, and the non-tactical branch and the off-map threshold later use it as the baseline.
    /// </summary>
    private float regularScaleFactor;
    
    /// <summary>
    /// One inner list per air section, in Airspace.AllSections order. These are the same list
    /// objects the sections hold.
    /// </summary>
    private List<List<Aircraft>> aircrafts = new List<List<Aircraft>>();
    /// <summary>
    /// Kept sorted by AirspaceID, so an aircraft's icon is found by indexing with its AirspaceID.
    /// </summary>
    private List<RectTransform> aircraftMapIcons = new List<RectTransform>();
    /// <summary>
    /// Kept in plane creation order, section by section, and indexed in the same way as the
    /// position list.
    /// </summary>
    private List<RectTransform> offMapIndicators = new List<RectTransform>();
    /// <summary>
    /// True once icons have been built for the current match; Preview mode reuses them and Inactive
    /// or Edit clears the flag.
    /// </summary>
    private bool _iconsSetForMatch = false;

    private AirSection localPlayerSection;
    private List<AirSection> alliedSections = new List<AirSection>();
    private List<AirSection> enemySections = new List<AirSection>();
    public List<GameObject> ObjectsToHide = new List<GameObject>();
    
    private Vector2 offsetToApply;
    private Vector2 gridDimensions;

    /// <summary>
    /// Stays zero until the first gameplay placement, which fills both axes with the airspace's
    /// maximum radius.
    /// </summary>
    private Vector2 totalAirspaceBounds;
    private Aircraft selectedAircraft;
    private Aircraft targettedAircraft;
    private bool _displaying;

    [Space]
    public MapSettings settings;
    
    public enum MapCenterMode
    {
        Camera,
        AircraftCenterOfMass,
        Static
    }

    [System.Serializable]
    public struct MapSettings
    {
        public MapCenterMode centermode;
        public bool MatchesCameraRotation;
    }
    
    
    private void Awake()
    {
        
    }

    protected override void Start()
    {
        base.Start();
        // These subscriptions are removed in OnDestroy.
        SelectionTargettingController.OnSelectedObjectChanged += SetSelectedObject;
        SelectionTargettingController.OnTargettedObjectChanged += SetTargettedObject;
    }

    /// <summary>
    /// Observe always rebuilds the icons. Preview rebuilds only when no build has happened since
    /// the last Inactive or Edit. Review only resets rotations.
    /// </summary>
    public override void SetAirspaceMode(AirspaceMode mode)
    {
        base.SetAirspaceMode(mode);
        switch (mode)
        {
            case AirspaceMode.Observe:
                GenerateMapIcons();
                break;
            case AirspaceMode.Preview:
                if (_iconsSetForMatch)
                {
                    PlaceIcons();
                }
                else
                {
                    GenerateMapIcons();
                }
                break;
            case AirspaceMode.Review:
                SetIconsRotations();
                break;
            case AirspaceMode.Inactive:
            case AirspaceMode.Edit:
                _iconsSetForMatch = false;
                break;
        }
    }

    public override void UpdateRenderers()
    {
        // _state_Hiding belongs to the base class; Update calls this every frame, so visibility
        // follows it directly.
        _displaying = !_state_Hiding;
        DrawMe(_displaying);
    }

    /// <summary>
    /// When hidden, the background becomes fully transparent and every object in ObjectsToHide is
    /// deactivated; showing reverses both.
    /// </summary>
    private void DrawMe(bool allowUI)
    {
        Color color = Color.white;
        
        if (allowUI)
        {
            color.a = mapBackgroundAlpha;
            mapImage.color = color;
            for (int i=0; i<ObjectsToHide.Count; i++)
            {
                ObjectsToHide[i].SetActive(true);
            }
        }
        else
        {
            color = Color.white;
            color.a = 0;
            mapImage.color = color;
            for (int i = 0; i < ObjectsToHide.Count; i++)
            {
                ObjectsToHide[i].SetActive(false);
            }
            return;
        }
    }
    
    protected void PlaceIcons()
    {
        // Positions are flattened section by section, plane by plane, and the result is paired
        // with icons by list index during placement.
        List<Vector3> planePositions = new List<Vector3>();
        for (int s_i = 0; s_i < aircrafts.Count; s_i++)
        {
            for (int i = 0; i < aircrafts[s_i].Count; i++)
            {
                planePositions.Add(aircrafts[s_i][i]._visibleStates.PhysicsStates.Position);
            }
        }

        PopulateMapFromPositions(planePositions);
        // The current target is passed again so its ring matches the controller after icons may
        // have been rebuilt.
        SetTargettedObject(SelectionTargettingController.Instance.TargettedObject, null);
        
    }


    /// <summary>
    /// The order matters: old icons are destroyed, then the plane lists are refreshed, then new
    /// icons are built from the sections, and only then are the icons placed.
    /// </summary>
    public void GenerateMapIcons()
    {
        ClearIcons();
        GatherPlanes();
        CreateIcons();
        PlaceIcons();
        _iconsSetForMatch = true;
    }

    void GatherPlanes()
    {
        List<AirSection> all = Airspace.AllSections();
        aircrafts = new List<List<Aircraft>>();

        for (int i = 0; i < all.Count; i++)
        {
            aircrafts.Add(new List<Aircraft>());
            // The freshly added empty list is replaced at once by the section's own plane list, so
            // later changes to that section's planes are seen here without another gather.
            aircrafts[i] = all[i]._Planes;
        }
    }

    private void OnDestroy()
    {
        SelectionTargettingController.OnSelectedObjectChanged -= SetSelectedObject;
        SelectionTargettingController.OnTargettedObjectChanged -= SetTargettedObject;

    }

    private void Update()
    {
        UpdateRenderers();
        if (_displaying)
        {
            // Plane lists are gathered again when nothing has been gathered yet, or when the first
            // section has no planes.
            if (aircrafts == null || aircrafts.Count == 0 || !aircrafts[0].Any() || aircrafts[0] == null)
            {
                GatherPlanes();
                
            }
            PlaceIcons();
        }
    }

    /// <summary>
    /// Runs after Update's placement. SetIconsRotations resets the map rotation to zero, so
    /// SetMapRotation has to come second to leave the camera heading applied.
    /// </summary>
    void LateUpdate()
    {
        if (settings.MatchesCameraRotation)
        {
            SetIconsRotations();
            SetMapRotation();
        }
    }

    /// <summary>
    /// Child 0 of each icon is its selection ring. The ring of the previously selected aircraft is
    /// switched off first, and a non-aircraft selection just clears the reference. The Count checks
    /// skip IDs that have no icon yet.
    /// </summary>
    void SetSelectedObject(MonoBehaviour newSelectedObject)
    {
        if (!(newSelectedObject is Aircraft))
        {
            if (selectedAircraft != null && aircraftMapIcons.Count > selectedAircraft.info.AirspaceID)
            {
                aircraftMapIcons[selectedAircraft.info.AirspaceID].transform.GetChild(0).gameObject.SetActive(false);
            }
            selectedAircraft = null;
            return;
        }
        else
        {
            // Disable selection rings for old targeted aircraft
            if (selectedAircraft != null)
            {
                if (aircraftMapIcons.Count > selectedAircraft.info.AirspaceID)
                {
                    aircraftMapIcons[selectedAircraft.info.AirspaceID].transform.GetChild(0).gameObject.SetActive(false);
                }
            }
            
            // Set reference, enable selection ring
            selectedAircraft = (Aircraft)newSelectedObject;
            int iconIndex = selectedAircraft.info.AirspaceID;
            if (aircraftMapIcons.Count > iconIndex)
            {
                aircraftMapIcons[selectedAircraft.info.AirspaceID].transform.GetChild(0).gameObject.SetActive(true);
            }
        
        
        }
    }
    
    /// <summary>
    /// Does the same as the selection handler but uses child 1, the target ring, and keeps its own
    /// reference, so one icon can show both rings.
    /// </summary>
    void SetTargettedObject(MonoBehaviour newTarget, MonoBehaviour oldTarget)
    {
        if (!(newTarget is Aircraft))
        {
            if (targettedAircraft != null && aircraftMapIcons.Count > targettedAircraft.info.AirspaceID)
            {
                aircraftMapIcons[targettedAircraft.info.AirspaceID].transform.GetChild(1).gameObject.SetActive(false);
            }
            targettedAircraft = null;
            return;
        }
        else
        {
            // Disable selection rings for old targeted aircraft
            if (targettedAircraft != null && aircraftMapIcons.Count > targettedAircraft.info.AirspaceID)
            {
                aircraftMapIcons[targettedAircraft.info.AirspaceID].transform.GetChild(1).gameObject.SetActive(false);
            }

            
            // Set reference, enable selection ring
            targettedAircraft = (Aircraft)newTarget;
            if (aircraftMapIcons.Count > targettedAircraft.info.AirspaceID)
            {
                aircraftMapIcons[targettedAircraft.info.AirspaceID].transform.GetChild(1).gameObject.SetActive(true);
            }
        }
        
    }

    void PopulateMapFromPositions(List<Vector3> positions)
    {
        // Placement is skipped entirely outside the gameplay engine state.
        if (ScrambleEngineManager.GetMasterEngineState() != ScrambleEngineState.Gameplay)
        {
            return;
        }
        // Icons are rebuilt whenever their number no longer matches the airspace's plane count,
        // for example after planes are added.
        if (aircraftMapIcons.Count != Airspace.AllPlanes().Count)
        {
            ClearIcons();
            CreateIcons();
        }
        
        if (totalAirspaceBounds == Vector2.zero)
        {
            float maxBound = Airspace.GetAirspaceExtents().Radius_Max;
            totalAirspaceBounds = new Vector2(maxBound, maxBound);
        }

        // The target ring is resynced here in case a targeting change happened without the event
        // reaching this map.
        if (targettedAircraft != SelectionTargettingController.Instance.TargettedObject &&
            SelectionTargettingController.Instance.TargettedObject is Aircraft)
        {
            SetTargettedObject(SelectionTargettingController.Instance.TargettedObject, null);
        }

        List<Vector2> positionsAsVector2 = GetTopDownProjection(positions);
        switch (settings.centermode)
        {
            case MapCenterMode.Camera:
                // Camera mode offsets every point by the negated camera x/z. A camera at (300, y,
                // -200) moves all points by (-300, 200), so the camera's spot lands on the icon
                // origin.
                offsetToApply = (Vector2)(-(new Vector3(GameplayCamera.transform.position.x,
                    GameplayCamera.transform.position.z, 0f)));
                break;
            default:
                // Every other mode, including Static, shifts the centroid of the planes onto the
                // map rect's center.
                offsetToApply = OffsetToCenterOnMap(positionsAsVector2, mapImage.rectTransform.rect.center);
                break;
        }


        // The grid texture is scrolled by the offset, converted to UV units and scaled by the
        // controller. With a UV width of 1, a scale of 1, an x offset of 50 and a grid width of
        // 500, u becomes -0.1, so the grid moves with the icons.
        float s_i = scaleController.localScale.x;
        grid.uvRect = new Rect(
            -grid.uvRect.width * s_i *
            (offsetToApply.x / grid.rectTransform.rect.width),
            -grid.uvRect.height * s_i *
            (offsetToApply.y / grid.rectTransform.rect.height),
            grid.uvRect.width, grid.uvRect.height);
        
        for (int i = 0; i < aircraftMapIcons.Count; i++)
        {
            
            if (positionsAsVector2.Count > i)
            {
                positionsAsVector2[i] += offsetToApply;
            }
        }

        SetIconsPositions(positionsAsVector2);

        if (settings.MatchesCameraRotation)
        {
            SetMapRotation();
        }
        
        // The baseline is captured before auto-scaling first changes the controller's scale.
        if (regularScaleFactor == 0)
        {
            regularScaleFactor = scaleController.localScale.x;
        }
        
        if (useAutoScaling)
        {
            float scale;
            // Only tactical camera mode fits the scale to the content. The camera's x/z is added
            // as an extra point so the fit includes it, and it is removed again before the
            // indicators are placed.
            if (GameplayCamera.ControlMode == ControlMode.Tactical)
            {
                float smallestDimension = Mathf.Min(mapImage.rectTransform.rect.width, mapImage.rectTransform.rect.height);
                positionsAsVector2.Add(new Vector2(GameplayCamera.transform.position.x, GameplayCamera.transform.position.z));

                if (settings.centermode == MapCenterMode.Static)
                {
                    // Static mode fits the whole airspace rather than the planes. With Radius_Max
                    // 1000, the points are (2000, 2000) and (-2000, -2000), so the spread is 4000.
                    // A smallest map side of 400 then gives a scale of 0.1.
                    scale = GetResizeScaleFactor(new List<Vector2>{totalAirspaceBounds*2f, -totalAirspaceBounds*2f}, smallestDimension);
                }
                else
                {
                    scale = GetResizeScaleFactor(positionsAsVector2, smallestDimension);
                }

                if (settings.centermode == MapCenterMode.Camera)
                {
                    // Camera mode halves the fitted scale.
                    scale *= 0.5f;
                }
                
                scale = Mathf.Clamp(scale, minIconScale, maxIconScale);
                scale *= 1 - sideMarginValue;
                positionsAsVector2.RemoveAt(positionsAsVector2.Count-1);
            }
            else
            {
                scale = regularScaleFactor;
            }
            // Icons and indicators are children of the scale controller, so this one scale resizes
            // them all.
            scaleController.localScale = Vector3.one * scale;
        }

        
        SetIndicatorsForOffMapIcons(positionsAsVector2);
    }

    /// <summary>
    /// The camera's forward is flattened onto the ground, and the map image is rotated by the
    /// negated signed angle from that direction to world forward around world up.
    /// </summary>
    void SetMapRotation()
    {
        Vector3 forward = GameplayCamera.transform.forward;
        forward.y = 0;
        float angleOffset = Vector3.SignedAngle(forward, Vector3.forward, Vector3.up);
        mapImage.rectTransform.localEulerAngles = new Vector3(0f, 0f, -angleOffset);
    }

    void CreateIcons()
    {
        // Off-map indicators from an earlier build are destroyed and the list started again, so
        // their indices line up with the new build.
        for (int i = 0; i < offMapIndicators.Count; i++)
        {
            Destroy(offMapIndicators[i].gameObject);
        }
        offMapIndicators = new List<RectTransform>();
        aircraftMapIcons = new List<RectTransform>();

        localPlayerSection = GetPlayerSection();
        List<AirSection> sections = Airspace.AllSections();
        List<Tuple<int, RectTransform>> icons = new List<Tuple<int, RectTransform>>();
        
        for (int s_i = 0; s_i < sections.Count; s_i++)
        {
            // Create icons for all planes and their off-map indicators
            for (int i = 0; i < sections[s_i]._Planes.Count; i++)
            {
                // Both objects are parented under the scale controller, so auto-scaling applies to
                // them.
                RectTransform mainIndicator = Instantiate(offMapIndicatorPrefab, scaleController);
                RectTransform newIcon = Instantiate(aircraftMapIconPrefab, scaleController);
                newIcon.name = "Icon " + sections[s_i]._Planes[i].NameForDisplay();
                // Each icon is paired with its aircraft's AirspaceID, so the sort below can order
                // the icons.
                icons.Add(new Tuple<int, RectTransform>(sections[s_i]._Planes[i].info.AirspaceID, newIcon));
                // Color them by force
                if (sections[s_i]._AirForce == AirForceType.RoyalAirForce)
                {
                    newIcon.GetComponent<Image>().color = Color.blue;
                    mainIndicator.GetComponent<Image>().color = Color.blue;
                }
                else
                {
                    newIcon.GetComponent<Image>().color = Color.yellow;
                    mainIndicator.GetComponent<Image>().color = Color.yellow;
                }
                offMapIndicators.Add(mainIndicator);
                // Indicators start hidden; SetIndicatorsForOffMapIcons turns them on when needed.
                mainIndicator.gameObject.SetActive(false);
            }
            
            // If no section is controlled by the local player, every section goes to the enemy
            // list.
            if (sections[s_i] != localPlayerSection)
            {
                if (localPlayerSection != null && sections[s_i]._AirForce == localPlayerSection._AirForce)
                {
                    alliedSections.Add(sections[s_i]);
                }
                else
                {
                    enemySections.Add(sections[s_i]);
                }
            }
        }
        
        // Sorting by AirspaceID makes list index equal to AirspaceID whenever the IDs run from 0
        // without gaps, which is what the ring handlers rely on.
        icons.Sort((Tuple<int, RectTransform> x, Tuple<int, RectTransform> y) => x.Item1.CompareTo(y.Item1));
        for (int i = 0; i < icons.Count; i++)
        {
            aircraftMapIcons.Add((icons[i].Item2));
        }
    }

    /// <summary>
    /// Returns the first section whose controlling player is the LocalPlayerManager, or null.
    /// </summary>
    AirSection GetPlayerSection()
    {
        foreach (var airSection in Airspace.AllSections())
        {
            if (airSection._ControllingPlayer is LocalPlayerManager)
            {
                return airSection;
            }
        }
        return null;
    }

    /// <summary>
    /// This destroys the icon GameObjects but keeps the list, so it should be followed by
    /// CreateIcons, which replaces the list.
    /// </summary>
    void ClearIcons()
    {
        if (aircraftMapIcons == null)
        {
            return;
        }

        for (int i = 0; i < aircraftMapIcons.Count; i++)
        {
            Destroy(aircraftMapIcons[i].gameObject);
        }
        
    }

    /// <summary>
    /// Returns the shift that moves the average point onto center. For points (0, 0) and (100, 50)
    /// and a center of (0, 0), the average is (50, 25) and the result is (-50, -25).
    /// </summary>
    Vector2 OffsetToCenterOnMap(List<Vector2> positionsToCenter, Vector2 center)
    {
        
        
        Vector2 sum = Vector3.zero;
        for (int i = 0; i < positionsToCenter.Count; i++)
        {
            sum += positionsToCenter[i];
        }
        sum /= positionsToCenter.Count;

        return center - sum;
    }

    /// <summary>
    /// Gives a per-axis scale: each available dimension divided by the larger of the points' width
    /// and height, so both axes use the same extent.
    /// </summary>
    Vector2 GetResizeScaleFactor(List<Vector2> positionsToResize, Vector2 dimensions)
    {
        float maxX = positionsToResize.Max(iterator => iterator.x);
        float minX = positionsToResize.Min(iterator => iterator.x);
        float maxY = positionsToResize.Max(iterator => iterator.y);
        float minY = positionsToResize.Min(iterator => iterator.y);

        float width = Mathf.Abs(maxX - minX);
        float height = Mathf.Abs(maxY - minY);
        
        float max = Mathf.Max(width, height);
        
        Vector2 requiredDimensions = new Vector2(max, max);
        return dimensions/requiredDimensions;

    }

    /// <summary>
    /// Divides the available size by the larger bounding-box side. A smallest side of 400 and a
    /// spread of 2000 give 0.2. If every point coincides, the float division gives infinity, which
    /// the caller's clamp turns into maxIconScale.
    /// </summary>
    float GetResizeScaleFactor(List<Vector2> positionsToResize, float minDimension)
    {
        float maxX = positionsToResize.Max(iterator => iterator.x);
        float minX = positionsToResize.Min(iterator => iterator.x);
        float maxY = positionsToResize.Max(iterator => iterator.y);
        float minY = positionsToResize.Min(iterator => iterator.y);

        float width = Mathf.Abs(maxX - minX);
        float height = Mathf.Abs(maxY - minY);
        
        float max = Mathf.Max(width, height);
        
        return minDimension/max;

    }
    /// <summary>
    /// Drops altitude: world x becomes map x and world z becomes map y.
    /// </summary>
    List<Vector2> GetTopDownProjection(List<Vector3> positions3D)
    {
        var positions2D = new List<Vector2>();
        for (int i = 0; i < positions3D.Count; i++)
        {
            Vector2  newVector = new Vector2();
            newVector.x = positions3D[i].x;
            newVector.y = positions3D[i].z;
            positions2D.Add(newVector);
        }

        return positions2D;
    }

    /// <summary>
    /// Icon i takes position i; icons beyond the end of the list keep their last position.
    /// </summary>
    void SetIconsPositions(List<Vector2> positionsToSet)
    {
        for (int i = 0; i < aircraftMapIcons.Count; i++)
        {
            if (positionsToSet.Count > i)
            {
                aircraftMapIcons[i].anchoredPosition = positionsToSet[i];
            }
            
        }

    }

    /// <summary>
    /// The threshold is twice the map width, enlarged by the side margin, then multiplied by
    /// baseline scale over current scale so it stays steady on screen. A width of 200 with a margin
    /// of 0.25 gives 500; at half the baseline scale it becomes 1000.
    /// </summary>
    void SetIndicatorsForOffMapIcons(List<Vector2> iconPositions)
    {
        float width = mapImage.rectTransform.rect.width;
        float sideMargin = width * 2f;
        sideMargin *= 1 + sideMarginValue;
        sideMargin *= (regularScaleFactor / scaleController.localScale.x);
        for (int i = 0; i < iconPositions.Count; i++)
        {
            if (iconPositions[i].magnitude > sideMargin)
            {
                offMapIndicators[i].gameObject.SetActive(true);
                // Each indicator sits at 95% of the threshold along the icon's direction from the
                // origin.
                offMapIndicators[i].anchoredPosition = iconPositions[i].normalized * sideMargin * 0.95f;
                
                float angle = Mathf.Atan2(iconPositions[i].y, iconPositions[i].x);
                angle *= Mathf.Rad2Deg;
                // Atan2 measures from +x, so subtracting 90 degrees makes a zero rotation mean
                // pointing along +y.
                offMapIndicators[i].localEulerAngles = new Vector3(0f, 0f, angle - 90);
                
            }
            else
            {
                offMapIndicators[i].gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Icon index runs through planes in section order, matching the order used for positions. Each
    /// icon turns by the signed angle from the aircraft's flattened heading to world forward.
    /// </summary>
    void SetIconsRotations()
    {
        mapImage.rectTransform.localEulerAngles = Vector3.zero;

        int iconIndex = 0;
        for (int s_i = 0; s_i < aircrafts.Count; s_i++)
        {
            for (int i = 0; i < aircrafts[s_i].Count; i++)
            {
                AircraftGameplayStates currentAircraft = aircrafts[s_i][i]._visibleStates;
                
                Vector3 forward = currentAircraft.PhysicsStates.Forward();
                forward.y = 0;
                Vector3 up = Vector3.forward;
                up.y = 0;
                float angleOffset = Vector3.SignedAngle(forward, up, Vector3.up);
                if (iconIndex < aircraftMapIcons.Count)
                {
                    aircraftMapIcons[iconIndex].localRotation = Quaternion.Euler(0f, 0f, angleOffset);
                }
                iconIndex++;

            }
        }
    }

    /// <summary>
    /// Sets the grid's size directly through its sizeDelta.
    /// </summary>
    void SetGridDimensions(Vector2 dimensions)
    {
        grid.rectTransform.sizeDelta = dimensions;
    }
}
