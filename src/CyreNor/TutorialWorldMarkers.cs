/*
 * Places and draws the tutorial's ring markers. Awake spawns rings in a line when too few are
 * assigned, then caches each ring's position, rotation, collider and state component. After the
 * game-ready event, DrawShapes draws into the main camera's command buffer. For each active ring
 * it draws a camera-facing number label and, when the ring is far enough from the nav grid plane,
 * a line down or up to a circle on that plane. LateUpdate derives a lesson number from which rings
 * have been activated.
 */
using Pathfinding;
using Shapes;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using CyreNor.Events;

namespace CyreNor
{
    public class TutorialWorldMarkers : ImmediateModeShapeDrawer
    {
        public NavGrid navGrid;
        public bool randomRingTransforms = true;

        public Camera cam;
        public int numberOfRings;
        public bool drawImmediateRings;

        public GameObject RingGob;
        public List<GameObject> RingGobs;
        public float min;
        public float max;

        public float navRingRadius = 50f;
        public float fontSize;
        public TMP_FontAsset font;
        public Vector3 StartPos;
        public Vector3 RingPos;
        public Vector3 RingRot;
        public float RingThickness;
        public float RingRadius;
        [ColorUsage(true, true)] public Color RingColor;
        public List<Vector3> ringPositions;
        public List<Vector3> ringRotations;
        private bool isReady = false;
        private bool _currentlySelectAircraft = false;
        public int _lessonNumber = 0;

        public CameraEvent cameraEvent;

        private List<BoxCollider> ringColliders;
        private List<TutorialRingState> ringColliderStates;

        void Start()
        {
            cam = Camera.main;
            EventAggregator.Listen(this, EventDef.GameReadyToStart, SetReady);
        }

        void Awake()
        {
            ringPositions = new List<Vector3>();
            ringRotations = new List<Vector3>();
            // Rings are spawned when fewer than numberOfRings are assigned or the first slot is
            // empty, and they replace the whole list.
            if (RingGobs.Count < numberOfRings || RingGobs[0] == null)
            {
                //spawn rings evenly along the way
                RingGobs = new List<GameObject>();
                for (int i = 0; i < numberOfRings; i++)
                {
                    // Spacing along +Z equals RingRadius; with StartPos (0, 100, 0) and RingRadius
                    // 50, ring i sits at (0, 100, 50·i).
                    var ringGob = GameObject.Instantiate(RingGob, StartPos + Vector3.forward * (i * RingRadius), Quaternion.identity, this.transform);
                    RingGobs.Add(ringGob);
                }
            }
            
            if(RingGobs.Count > 0)
            {
                // record ring transforms
                for (int i = 0; i < numberOfRings; i++)
                {
                    // Positions and rotations are cached once here, so later movement of a ring
                    // object does not change where its marker is drawn.
                    ringPositions.Add(RingGobs[i].transform.position);
                    ringRotations.Add(RingGobs[i].transform.rotation.eulerAngles);
                }

                ringColliders = new List<BoxCollider>();
                ringColliderStates = new List<TutorialRingState>();
                for (int i = 0; i < RingGobs.Count; i++)
                {
                    ringColliders.Add(RingGobs[i].GetComponent<BoxCollider>());
                    ringColliderStates.Add(RingGobs[i].GetComponent<TutorialRingState>());
                }
            }
            
            SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;
        }

        private void OnDestroy()
        {
            SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
        }

        private void HandleSelectedObjectChanged(MonoBehaviour newlySelectedObject)
        {
            if (newlySelectedObject is Aircraft)
            {
                OnAircraftSelected(newlySelectedObject as Aircraft);
            }
        }

        private void LateUpdate()
        {
            var rings = RingGobs;

            for (int g = 0; g < rings.Count; g++)
            {
                // The loop runs upward, so the highest activated ring wins; with rings 0 and 2
                // activated, the lesson number is 3.
                if (ringColliderStates[g].isActivated)
                {
                    _lessonNumber = g + 1;
                }
            }
        }

        private void OnAircraftSelected(Aircraft aircraft)
        {
            // Assigning a UnityEngine.Object to a bool stores whether the reference is alive.
            _currentlySelectAircraft = aircraft;
        }
        void SetReady()
        {
            isReady = true;
        }
        public override void DrawShapes(Camera preRenderCam)
        {
            // Drawing is limited to the camera captured in Start, so other cameras render nothing
            // from this drawer.
            if (preRenderCam != cam)
            {
                return;
            }
            // Commands are queued on the chosen camera event, but rings are added only after
            // GameReadyToStart.
            using (Draw.Command(preRenderCam, cameraEvent))
            {
                if (isReady)
                {
                    DrawRings();
                }
            }
        }
        
        private void DrawRings()
        {
            for (int i = 0; i < numberOfRings; i++)
            {
                if (RingGobs[i].activeSelf)
                {
                    // Yaw-only billboard: the look rotation toward the ring has its pitch zeroed,
                    // so labels stay upright.
                    Quaternion ringRotation = Quaternion.LookRotation(ringPositions[i] - cam.transform.position, Vector3.up);
                    var rotationEulers = ringRotation.eulerAngles;
                    rotationEulers.x = 0;
                    ringRotation = Quaternion.Euler(rotationEulers);
                    // Label size scales with the ring radius; for example RingRadius 50 and
                    // fontSize 0.2 give size 10.
                    Draw.Text(ringPositions[i], ringRotation, i.ToString(), TextAlign.Center, RingRadius * fontSize, font, Color.white);

                    Vector3 posA = ringPositions[i]; // position on ring
                    // The point on the nav grid plane directly below or above the ring.
                    Vector3 posB = new Vector3(ringPositions[i].x, navGrid.transform.position.y, ringPositions[i].z); // position on navgrid
                    var yOffset = new Vector3(0,0,0); // vertical offset 

                    // In both branches the offset is RingRadius pointing from the ring toward the
                    // grid plane's height, so the line starts at the ring's edge rather than its
                    // centre.
                    if (navGrid.isBelowNavGrid)
                    {
                        if (posA.y < navGrid.transform.position.y)
                        {
                            yOffset.y = RingRadius;
                        }
                        else
                        {
                            yOffset.y = -RingRadius;
                        }
                    }
                    else
                    {
                        if (posA.y > navGrid.transform.position.y)
                        {
                            yOffset.y = -RingRadius;
                        }
                        else
                        {
                            yOffset.y = RingRadius;
                        }
                    }

                    // draw navgrid arrow
                    if (Vector3.Distance(posA, posB) > RingRadius)
                    {
                        Draw.LineGeometry = LineGeometry.Volumetric3D;
                        Draw.ThicknessSpace = ThicknessSpace.Pixels;
                        Draw.Thickness = 4.0f;
                        Draw.Line(posA + yOffset, posB, RingColor);
                        Draw.Radius = navRingRadius;
                        Draw.Thickness = 4.0f;
                        Draw.Ring(posB, Vector3.up, RingColor);
                        // Resets the line and ring settings so they do not carry over to later
                        // draws in the same command.
                        Draw.ResetAllDrawStates();
                    }

                }
            }
        }
    }
}
