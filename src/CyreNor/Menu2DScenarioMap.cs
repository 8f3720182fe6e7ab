/*
 * Draws a top-down map of the current scenario in the menu. Each section's first plane slot and
 * each move target are projected onto x and z, then shifted so their mean sits at the map image's
 * center. The view is scaled by setting the pan-and-zoom level so the larger spread fits the map
 * rect less a margin. Section icons, move markers and target links are built one frame later in a
 * coroutine, with icon i kept at child index i of iconsContainer and at index i of
 * sectionIconsList. OnEnable subscribes to scenario changes and match start, and the open and
 * close animations slide two edge points of the mask polygon.
 */
namespace CyreNor
{
    using Shapes;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class Menu2DScenarioMap : MonoBehaviour
    {
        /// <summary>
        /// Percentage of the map rect's width and height left out as margin when fitting icons; the
        /// default 50 fits all points into half of each.
        /// </summary>
        [SerializeField] float sideMarginValue = 50;
        /// <summary>
        /// Icon currently highlighted; set after icons are built and by ChangeHighlightedSection,
        /// and cleared with the map icons.
        /// </summary>
        public Menu2DMapSection selectedSectionIcon;

        [Header("Object scene references")]
        [SerializeField] Polygon mapBackgroundPolygon;
        public Transform iconsContainer;
        [SerializeField] Transform rafSectionCountParent;
        [SerializeField] Transform lwSectionCountParent;
        [SerializeField] Polygon mapMask;
        [SerializeField] TMP_Dropdown filterDropdown;
        public MenuMapPanAndZoom panAndZoom;

        [Header("Prefab references")]
        [SerializeField] Menu2DMapSection sectionIconPrefab;
        [SerializeField] GameObject aircraftSilhouetteDarkPrefab;
        [SerializeField] GameObject aircraftSilhouetteLightPrefab;
        [SerializeField] GameObject targetMoveIconPrefab;
        [SerializeField] GameObject targetIconPrefab;
        [SerializeField] Line targetLinkPrefab;

        [Header("Summary references")]
        [SerializeField] TextMeshProUGUI ScenarioNameText;
        [SerializeField] TextMeshProUGUI ScenarioTypeText;
        [SerializeField] TextMeshProUGUI ScenarioDescriptionText;

        /// <summary>
        /// Filled in Start from the mask points: lowestYValue ends holding the greatest y and
        /// highestYValue the smallest; AnimateOpenMap lerps toward the first, while the close paths
        /// lerp toward the second.
        /// </summary>
        private float lowestYValue, highestYValue;
        private float offsetCenter;
        private float resizeScaleFactor;
        /// <summary>
        /// Last scenario passed to PopulateMapFromScenarioDefinition, read by the icon coroutine
        /// and by SetTargetHighlight.
        /// </summary>
        private ScenarioDefinition scenario;

        private Image mapImage;

        /// <summary>
        /// When set, PopulateMapFromScenarioDefinition overwrites the scenario's section targets
        /// with random ones before drawing.
        /// </summary>
        public bool testTargets;

        /// <summary>
        /// Built in section order, so entry i is the icon for scenario section i;
        /// SetTargetHighlight and the target notifications index it by section index.
        /// </summary>
        private List<Menu2DMapSection> sectionIconsList;

        private void Start()
        {
            // Seeds both extremes with the first point, so the mask needs at least one point.
            lowestYValue = mapMask.points[0].y;
            highestYValue = mapMask.points[0].y;
            for (int i = 0; i < mapMask.points.Count; i++)
            {
                if (lowestYValue < mapMask.points[i].y)
                {
                    lowestYValue = mapMask.points[i].y;
                }
                if (highestYValue > mapMask.points[i].y)
                {
                    highestYValue = mapMask.points[i].y;
                }
            }
        }

        private void OnEnable()
        {
            MenuScrambledSquadronsManager.OnScenarioDefinitionChanged += PopulateMapFromScenarioDefinition;
            ScrambleMenu.OnStartMatch += ClearIconsAndHideMap;
            ClearIcons();
            // Counts and description are redrawn from the manager's current scenario right after
            // clearing, and both helpers return early on a null scenario; the map icons themselves
            // wait for a scenario change or Initialize.
            SetSectionCountIcons(MenuScrambledSquadronsManager.Instance.Scenario);
            SetScenarioDescription(MenuScrambledSquadronsManager.Instance.Scenario);
            ResetMapBackgroundPoints();
        }

        public void ResetMapBackgroundPoints()
        {
            // Fixed rectangle spanning 870 by 584 units around the origin, restored whenever the
            // map is enabled or repopulated.
            List<Vector2> newPoints = new List<Vector2>() { new Vector2(435, -292), new Vector2(-435, -292), new Vector2(-435, 292), new Vector2(435, 292), };
            mapBackgroundPolygon.SetPoints(newPoints);
        }

        private void OnDisable()
        {
            MenuScrambledSquadronsManager.OnScenarioDefinitionChanged -= PopulateMapFromScenarioDefinition;
            ScrambleMenu.OnStartMatch -= ClearIconsAndHideMap;
        }

        private void Initialize()
        {
            // Only repopulates when the manager already holds a scenario; with none, nothing is
            // drawn.
            if (MenuScrambledSquadronsManager.Instance.Scenario != null)
            {
                PopulateMapFromScenarioDefinition(MenuScrambledSquadronsManager.Instance.Scenario);
            }
        }

        public void ClearIconsAndHideMap()
        {
            ClearIcons();
            this.gameObject.SetActive(false);
        }

        public void PopulateMapFromScenarioDefinition(ScenarioDefinition scenario)
        {
            // Caching the scenario first matters because the icon coroutine reads this field, not
            // its argument.
            this.scenario = scenario;
            ClearIcons();
            SetSectionCountIcons(scenario);
            SetScenarioDescription(scenario);
            // Undoes any previous pan of the container before new positions are computed.
            iconsContainer.localPosition = Vector3.zero;

            if (testTargets) // set this to be a random assignment of targets to certain sections
            {
                // The chance of a target is one in countdown, and each hit lowers countdown, so it
                // starts at one in three and becomes one in two after the first hit.
                float countdown = 3f;

                for (int i = 0; i < scenario.Sections.Count; i++)
                {
                    bool shouldHaveTarget;

                    if (UnityEngine.Random.value < 1 / countdown)
                    {
                        shouldHaveTarget = true;
                        countdown--;
                    }
                    else
                    {
                        shouldHaveTarget = false;
                    }

                    // Section 0 is left as it is; every later section is rebuilt, even without a
                    // target, and takes section 0's ControllingPlayerID.
                    if (i >= 1)
                    {
                        TargetType toAssign = TargetType.None;
                        int randomTargetSectionIndex = 0;
                        if (shouldHaveTarget) // only some sections will have missions to defend or attack
                        {
                            // if not attack then defend
                            randomTargetSectionIndex = UnityEngine.Random.Range(0, scenario.Sections.Count);
                            // Redraws until the target is another section; this can end because i
                            // is at least 1, so there are at least two sections to pick from.
                            while (randomTargetSectionIndex == i)
                            {
                                randomTargetSectionIndex = UnityEngine.Random.Range(0, scenario.Sections.Count);
                            }

                            // A different airforce at the target index gives Attack and the same
                            // gives Defend; sections with no target keep None with index 0.
                            if (scenario.Sections[randomTargetSectionIndex].Airforce != scenario.Sections[i].Airforce)
                            {
                                toAssign = TargetType.Attack;
                            }
                            else
                            {
                                toAssign = TargetType.Defend;
                            }
                        }

                        // The new definition is written back into scenario.Sections, so the random
                        // targets stay on the scenario object the caller passed.
                        scenario.Sections[i] = new ScenarioSectionDefinition()
                        {
                            Airforce = scenario.Sections[i].Airforce,
                            ControllingPlayerID = scenario.Sections[0].ControllingPlayerID,
                            PlaneSlots = scenario.Sections[i].PlaneSlots,
                            SquadronID = scenario.Sections[i].SquadronID,
                            SectionTarget = new ScenarioSectionTarget
                            {
                                TargetType = toAssign,
                                TargetSectionIndex = randomTargetSectionIndex
                            }
                        };
                    };
                }
            }

            List<Vector2> scenarioSectionProjection = Get2DProjection(scenario);
            List<Vector3> targetPositions = GetTargetsLocationsList(scenario);
            List<Vector2> targetProjections = Get2DProjection(targetPositions);
            // Sections and move targets are fitted together so move markers also land inside the
            // map.
            List<Vector2> allProjectionPositions = new List<Vector2>(scenarioSectionProjection);
            allProjectionPositions.AddRange(targetProjections);


            mapImage = panAndZoom.GetComponent<Image>();
            // The offset moves the mean of all projected points onto the image's rect center; for
            // example, points (0,0) and (10,20) with center (0,0) give offset (-5,-10).
            Vector2 offset = OffsetToCenterOnMap(allProjectionPositions, mapImage.rectTransform.rect.center);

            for (int i = 0; i < scenarioSectionProjection.Count; i++)
            {
                scenarioSectionProjection[i] += offset;
            }

            for (int i = 0; i < targetProjections.Count; i++)
            {
                targetProjections[i] += offset;
            }

            // Vector2 is a value type, so the copy in allProjectionPositions needs the offset
            // applied separately from the two source lists.
            for (int i = 0; i < allProjectionPositions.Count; i++)
            {
                allProjectionPositions[i] += offset;
            }

            //  resizing the icons position range to fit within the rect of the icons container, because there may not be one max position value that includes everything and one min that's the opposite
            //  we take the min and max of the x range of values, and the min and max of the y range of values, and we use the max and min, xcoord and ycoord differences as the side length of a new square with center at scenarioSectionProjection's center
            //  then we use that as the basis for our resizing calculation
            Vector2 squareResizing = new Vector2(mapImage.rectTransform.rect.width, mapImage.rectTransform.rect.height);

            // With sideMarginValue 50 the factor is 0.5, so a rect of 870 by 584 would leave a 435
            // by 292 box.
            squareResizing *= 1 - sideMarginValue * 0.01f;

            // Each component is a box side divided by the larger of the x and y spreads; for
            // example, a spread of 1000 with a 435 by 292 box gives (0.435, 0.292), and the zoom
            // below takes 0.292.
            var resizeScaleFactor = GetResizeScaleFactor(allProjectionPositions, squareResizing);

            // overriding pan and zoom scale factor to include both section positions and target positions
            panAndZoom.SetZoom(Mathf.Min(resizeScaleFactor.x, resizeScaleFactor.y));

            ResetMapBackgroundPoints();

            // Icons are created in a coroutine, which waits one frame before building.
            StartCoroutine(CreateSectionIconsFromProjectedPositions(scenarioSectionProjection, targetProjections));
        }

        /// <summary>
        /// Clears target highlights on the icon each section targets, then, on the icon targeted by
        /// sectionIndex, highlights the marker for that section; a section with TargetType None
        /// only gets the clearing. Indexing relies on sectionIconsList holding one icon per section
        /// in order.
        /// </summary>
        public void SetTargetHighlight(int sectionIndex)
        {
            if (sectionIconsList.Count > 0)
            {
                for (int i = 0; i < sectionIconsList.Count; i++)
                {
                    sectionIconsList[scenario.Sections[i].SectionTarget.TargetSectionIndex].UnhighlightTargetIcons();
                }
            }

            if (scenario.Sections[sectionIndex].SectionTarget.TargetType != TargetType.None)
            {
                sectionIconsList[scenario.Sections[sectionIndex].SectionTarget.TargetSectionIndex].HighlightTargetIcon(sectionIndex);
            }
        }

        /// <summary>
        /// Collects move destinations in section order; the icon coroutine consumes them front to
        /// back in the same order, so the two must stay aligned.
        /// </summary>
        private List<Vector3> GetTargetsLocationsList(ScenarioDefinition scenario)
        {
            var result = new List<Vector3>();

            for (int i = 0; i < scenario.Sections.Count; i++)
            {
                if (scenario.Sections[i].SectionTarget.TargetType == TargetType.Move)
                {
                    result.Add(scenario.Sections[i].SectionTarget.TargetLocation);
                }
            }

            return result;
        }

        private IEnumerator CreateSectionIconsFromProjectedPositions(List<Vector2> scenarioSectionProjection, List<Vector2> targetProjections)
        {
            // Waiting one frame lets the Destroy calls from ClearIcons take effect, since Unity
            // removes destroyed objects only at frame end; afterwards iconsContainer holds only
            // the new icons, so GetChild(targetSectionIndex) finds the right section.
            yield return null;

            Menu2DMapSection lastSelectedSection = null;

            if (sectionIconsList == null)
            {
                sectionIconsList = new List<Menu2DMapSection>();
            }

            for (int i = 0; i < scenarioSectionProjection.Count; i++)
            {
                // Icons are instantiated in section order, so child index and list index both
                // equal the section index.
                Menu2DMapSection instantiatedIcon = Instantiate(sectionIconPrefab, iconsContainer);
                sectionIconsList.Add(instantiatedIcon);

                instantiatedIcon.gameObject.name = ("Section icon " + i);
                instantiatedIcon.GetComponent<Image>().rectTransform.anchoredPosition = scenarioSectionProjection[i];

                instantiatedIcon.map = this;

                instantiatedIcon.Initialize(i);

                if (scenario.Sections[i].SectionTarget.TargetType == TargetType.Move)
                {
                    var moveIcon = Instantiate(targetMoveIconPrefab, iconsContainer);
                    // targetProjections[0] is always the next unused move target, because each
                    // Move section removes its entry once drawn.
                    moveIcon.GetComponent<RectTransform>().anchoredPosition = targetProjections[0];

                    var link = Instantiate(targetLinkPrefab, iconsContainer);
                    Vector3 diff = targetProjections[0] - scenarioSectionProjection[i];

                    link.GetComponent<RectTransform>().anchoredPosition = targetProjections[0];

                    // direction points from the target back to the section; once the link sits at
                    // the section icon's origin, Start lies 40 units toward the target and End 40
                    // units short of it, so the line stops clear of both icons.
                    Vector3 direction = Vector3.zero - diff;
                    direction.Normalize();

                    link.Start = Vector3.zero - direction * 40;
                    link.End = diff + direction * 40;

                    // Reparenting keeps the marker and link out of iconsContainer's direct
                    // children, which preserves the index match, and makes them show or hide with
                    // their section when filtered; the parent setter keeps world position, so the
                    // marker stays on the target.
                    moveIcon.transform.parent = instantiatedIcon.transform;
                    link.transform.parent = instantiatedIcon.transform;
                    // This overrides the anchored position set above, so the line is drawn from
                    // the section icon's origin.
                    link.transform.localPosition = Vector3.zero;
                    link.transform.localPosition += Vector3.forward * -1;

                    targetProjections.RemoveAt(0);
                }

                if (i == MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton.sectionIndex)
                {
                    lastSelectedSection = instantiatedIcon;
                }
            }

            for (int i = 0; i < scenarioSectionProjection.Count; i++)
            {
                var targetType = scenario.Sections[i].SectionTarget.TargetType;

                if (targetType == TargetType.Attack || targetType == TargetType.Defend)
                {
                    int targetSectionIndex = scenario.Sections[i].SectionTarget.TargetSectionIndex;
                    // Valid only because the container's children are exactly the section icons,
                    // in order, at this point.
                    Transform targetSectionIcon = iconsContainer.transform.GetChild(targetSectionIndex);

                    Vector3 diff = scenarioSectionProjection[i] - targetSectionIcon.GetComponent<RectTransform>().anchoredPosition;
                    var link = Instantiate(targetLinkPrefab, iconsContainer);
                    
                    link.gameObject.name = i + "";
                    link.GetComponent<RectTransform>().anchoredPosition = targetSectionIcon.GetComponent<RectTransform>().anchoredPosition;

                    // Here the link belongs to the target icon: direction points from the section
                    // toward the target, so both ends are pulled in by the target line's radius
                    // plus 15, keeping the line outside that radius.
                    Vector3 direction = Vector3.zero - diff;
                    direction.Normalize();

                    float gizmoRadius = targetSectionIcon.GetComponent<Menu2DMapSection>().targetLine.Radius;
                    link.Start = Vector3.zero - direction * (gizmoRadius + 15);
                    link.End = diff + direction * (gizmoRadius + 15);

                    link.transform.parent = targetSectionIcon;
                    link.transform.localPosition = Vector3.zero;
                    link.transform.localPosition += Vector3.forward * -1;

                    Menu2DTargetManager targetManager = targetSectionIcon.GetComponent<Menu2DTargetManager>();

                    // If several sections target the same icon, the last one in section order sets
                    // its targetType.
                    targetManager.targetType = targetType;

                    targetManager.SetTargetElements();
                }
            }

            // A separate pass tells each targeted icon which section targets it and with which
            // type.
            for (int i = 0; i < scenario.Sections.Count; i++)
            {
                var targetType = scenario.Sections[i].SectionTarget.TargetType;
                
                if (targetType == TargetType.Attack || targetType == TargetType.Defend)
                {
                    int targetSectionIndex = scenario.Sections[i].SectionTarget.TargetSectionIndex;
                    sectionIconsList[(targetSectionIndex)].NotifySectionIsTarget(i, scenario.Sections[i].SectionTarget.TargetType);
                }
            }

            // The icon whose index matched the selection button's sectionIndex becomes the
            // highlighted selection.
            selectedSectionIcon = lastSelectedSection;
            selectedSectionIcon.Highlight();

            ResetMapBackgroundPoints();
        }

        /// <summary>
        /// Fills six silhouette slots per airforce: dark for each section that airforce has and
        /// light for the rest, so 4 Luftwaffe sections give 4 dark and 2 light, and counts above
        /// six show six dark. Existing silhouettes must be cleared first, as ClearIcons does, or
        /// the rows grow.
        /// </summary>
        private void SetSectionCountIcons(ScenarioDefinition scenario)
        {
            if (scenario == null)
            {
                return;
            }

            for (int i = 0; i < 6; i++)
            {
                if (i < scenario.LuftwaffeSectionCount())
                {
                    Instantiate(aircraftSilhouetteDarkPrefab, lwSectionCountParent);
                }
                else
                {
                    Instantiate(aircraftSilhouetteLightPrefab, lwSectionCountParent);
                }
            }

            for (int i = 0; i < 6; i++)
            {
                if (i < scenario.RAFSectionCount())
                {
                    Instantiate(aircraftSilhouetteDarkPrefab, rafSectionCountParent);
                }
                else
                {
                    Instantiate(aircraftSilhouetteLightPrefab, rafSectionCountParent);
                }
            }
        }

        private Vector2 OffsetToCenterOnMap(List<Vector2> scenarioSectionProjection, Vector2 center)
        {
            Vector2 pointSum = Vector2.zero;

            for (int i = 0; i < scenarioSectionProjection.Count; i++)
            {
                pointSum += scenarioSectionProjection[i];
            }

            pointSum /= scenarioSectionProjection.Count;

            return center - pointSum;
        }

        /// <summary>
        /// Shows only section icons whose airforce matches; move markers and links are children of
        /// section icons, so they follow their section. Every direct child is expected to carry
        /// Menu2DMapSection.
        /// </summary>
        public void FilterSectionsByAirforce(AirForceType airforceToFilterBy)
        {
            for (int i = 0; i < iconsContainer.childCount; i++)
            {
                if (iconsContainer.GetChild(i).GetComponent<Menu2DMapSection>().airforce == airforceToFilterBy)
                {
                    iconsContainer.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    iconsContainer.GetChild(i).gameObject.SetActive(false);
                }
            }
        }

        public void ClearFilter()
        {
            for (int i = 0; i < iconsContainer.childCount; i++)
            {
                iconsContainer.GetChild(i).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Does nothing unless both count parents are assigned, and in that case the map icons also
        /// stay in place.
        /// </summary>
        public void ClearIcons()
        {
            if (lwSectionCountParent != null && rafSectionCountParent != null)
            {
                ClearMapIcons();

                // Looping by index over childCount works here because Destroy is deferred to frame
                // end, so the children stay in place during the loop.
                for (int i = 0; i < lwSectionCountParent.childCount; i++)
                {
                    Destroy(lwSectionCountParent.GetChild(i).gameObject);
                }

                for (int i = 0; i < rafSectionCountParent.childCount; i++)
                {
                    Destroy(rafSectionCountParent.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Called alone by AnimateCloseMap, which keeps the silhouette rows and only drops the map
        /// icons.
        /// </summary>
        private void ClearMapIcons()
        {
            selectedSectionIcon = null;

            if (sectionIconsList != null)
            {
                sectionIconsList.Clear();
            }
            else
            {
                sectionIconsList = new List<Menu2DMapSection>();
            }

            for (int i = 0; i < iconsContainer.childCount; i++)
            {
                Destroy(iconsContainer.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Only forwards the section index to the manager; it does not change the highlight itself.
        /// </summary>
        public void SelectSection(Menu2DMapSection newSelectedSection)
        {
            MenuScrambledSquadronsManager.Instance.SelectSquadron(newSelectedSection.sectionIndex);
        }

        /// <summary>
        /// Deselects the previous icon before highlighting the new one; a null argument changes
        /// nothing.
        /// </summary>
        public void ChangeHighlightedSection(Menu2DMapSection newSelectedSection)
        {
            if (newSelectedSection == null)
            {
                return;
            }
            if (selectedSectionIcon != null)
            {
                selectedSectionIcon.DeselectSection();
            }
            selectedSectionIcon = newSelectedSection;
            newSelectedSection.Highlight();
        }

        /// <summary>
        /// Uses the larger of the x and y spreads for both axes, so the fit keeps proportions; LINQ
        /// Max and Min throw on an empty list.
        /// </summary>
        private Vector2 GetResizeScaleFactor(List<Vector2> scenarioSectionProjection, Vector2 dimensions)
        {
            float Xmax, Xmin, Ymax, Ymin;
            Xmax = scenarioSectionProjection.Max(iterator => iterator.x);
            Xmin = scenarioSectionProjection.Min(iterator => iterator.x);
            Ymax = scenarioSectionProjection.Max(iterator => iterator.y);
            Ymin = scenarioSectionProjection.Min(iterator => iterator.y);
            float XDiff = Mathf.Abs(Xmax - Xmin);
            float YDiff = Mathf.Abs(Ymax - Ymin);
            float Greater = Mathf.Max(XDiff, YDiff);
            Vector2 newDimensions = new Vector2(Greater, Greater);
            return dimensions / newDimensions;
        }

        private List<Vector2> Get2DProjection(ScenarioDefinition scenario)
        {
            List<Vector2> result = new List<Vector2>();

            for (int i = 0; i < scenario.Sections.Count; i++)
            {
                // Each section is placed by its first plane slot, so every section needs at least
                // one.
                result.Add(new Vector2(scenario.Sections[i].PlaneSlots[0].Position.x, scenario.Sections[i].PlaneSlots[0].Position.z)); //x and z make a nice map projection if looking at the world from above
            }
            return result;
        }

        private List<Vector2> Get2DProjection(List<Vector3> positions3D)
        {
            List<Vector2> result = new List<Vector2>();

            for (int i = 0; i < positions3D.Count; i++)
            {
                result.Add(new Vector2(positions3D[i].x, positions3D[i].z)); //x and z make a nice map projection if looking at the world from above
            }
            return result;
        }

        public void AnimateCloseMap(float animDuration)
        {
            // Icons and dropdown go at once on close, while the mask slides toward highestYValue.
            StartCoroutine(AnimateMapBackground(animDuration, highestYValue));
            filterDropdown.gameObject.SetActive(false);
            mapMask.transform.parent.gameObject.SetActive(false);
            ClearMapIcons();
        }

        public void AnimateOpenMap(float animDuration)
        {
            filterDropdown.gameObject.SetActive(false);
            // The mask, icons and dropdown come back only after the slide toward lowestYValue
            // finishes.
            StartCoroutine(AnimateMapBackground(
                animDuration,
                lowestYValue,
                () => {
                    mapMask.transform.parent.gameObject.SetActive(true);
                    Initialize();
                    filterDropdown.gameObject.SetActive(true);
                }));
        }

        private IEnumerator AnimateMapBackground(float time, float endYValue, Action actionOnEnd = null)
        {
            float t = 0;
            // Step size is fixed from the first frame's deltaTime: a 0.5 second run at 0.02
            // seconds per frame steps t by 0.04, about 25 passes. Each pass lerps from the current
            // height, so the motion slows as it nears endYValue.
            float deltaTime = Time.deltaTime / time;
            while (t < 1)
            {
                LerpMapHeight(endYValue, t);

                t += deltaTime;
                yield return new WaitForSeconds(Time.deltaTime);
            }
            actionOnEnd?.Invoke();
        }

        public void CloseMapInstant()
        {
            // A t of 1 puts the moving points straight onto highestYValue.
            LerpMapHeight(highestYValue, 1);
        }

        private void LerpMapHeight(float endYValue, float t)
        {
            // Only points 0 and 1 move, so the mask needs at least two points and the rest stay
            // fixed.
            for (int i = 0; i <= 1; i++)
            {
                mapMask.points[i] = new Vector2(mapMask.points[i].x, Mathf.Lerp(mapMask.points[i].y, endYValue, t));
            }
        }

        private void SetScenarioDescription(ScenarioDefinition scenario)
        {
            if (scenario == null)
            {
                return;
            }

            // Writes nothing unless the name and description texts are assigned.
            if (ScenarioNameText != null && ScenarioDescriptionText != null)
            {
                // For a name like A_B_C, the name text gets C and the type text gets DOGFIGHT A; a
                // name without underscores fills both with the whole name.
                ScenarioNameText.text = ParseScenarioName(scenario.ScenarioName, firstOrLast: 0);
                ScenarioTypeText.text = $"DOGFIGHT {ParseScenarioName(scenario.ScenarioName, firstOrLast: 1)}";
                ScenarioDescriptionText.text = "";
            }
        }

        private string ParseScenarioName(string fullScenarioName, int firstOrLast) // first or last: 0 for last, 1 for first
        {
            string toParse = "";

            // Null or empty names give an empty string.
            if (!string.IsNullOrEmpty(fullScenarioName))
            {
                string[] splitScenarioDescription = fullScenarioName.Split('_');
                toParse = firstOrLast == 0 ? splitScenarioDescription.Last() : splitScenarioDescription.First();
            }

            return toParse;
        }

        public void ResetGobConfiguration()
        {
            filterDropdown.gameObject.SetActive(false);
            // Closes over 0.1 seconds; AnimateCloseMap hides the dropdown as well.
            AnimateCloseMap(.1f);
        }
    }
}
