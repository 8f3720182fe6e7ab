/*
 * A debug panel for the AI manager that keeps one UI entry for each aircraft in the airspace,
 * prints the manager's progress flags every frame, and draws predicted flight paths with line
 * renderers. Entries are synced with Airspace.AllPlanes on enable and are given three callbacks.
 * Toggling an icon highlights that aircraft's threats and target, untoggling clears every
 * highlight, and clicking marks the aircraft for review only if the manager has processed it.
 * DisplayProjectionForReview draws the target's enemy moves and then the best-scoring chain of
 * friendly moves. Line objects are cached per generation and are hidden, not destroyed, between
 * views.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace CyreNor.AISystem
{
    public class AIManagerUI : MonoBehaviour
    {
        [SerializeField] private RectTransform _parentRect;
        [SerializeField] private GameObject _planeEntryPrefab;
        [SerializeField] private TextMeshProUGUI _statusText;

        /// <summary>
        /// Created lazily in OnEnable and keyed by aircraft, so each aircraft has at most one
        /// entry.
        /// </summary>
        private Dictionary<Aircraft, AIManagerUIPlaneEntry> _planeEntries;

        [SerializeField] GameObject _projectionLinePrefab;
        /// <summary>
        /// Keyed by prediction generation (depth), so generation 0 always reuses the same line
        /// object.
        /// </summary>
        Dictionary<int, LineRenderer> _projections = new Dictionary<int, LineRenderer>();
        Dictionary<int, LineRenderer> _enemyProjections = new Dictionary<int, LineRenderer>();

        /// <summary>
        /// Looked up through ScrambleEngineManager on each access rather than cached.
        /// </summary>
        private AIManager _aiManager => ScrambleEngineManager.AIManager;

        private void OnEnable()
        {
            // Kept across disable and enable, so on re-enable CreateEntries only reconciles the
            // differences.
            if (_planeEntries == null)
            {
                _planeEntries = new Dictionary<Aircraft, AIManagerUIPlaneEntry>();
            }
            CreateEntries();
        }

        private void OnDisable()
        {
            // Review marks and projection lines are cleared so that nothing stale is showing when
            // the panel is enabled again.
            SwitchOffPreSimulationReview();
            HideAllPrjectionLines();
        }

        void Update()
        {
            // The whole status string is rebuilt every frame from the manager's current flags.
            _statusText.text = "Status: " + _aiManager.Status
                     + "\nTruth bot status:\nReady to enter planning? " + ScrambleEngineManager.AIManager.ReadyToEnterPlanning.ToString()
                     + "\nStill calculating truth bots? " + ScrambleEngineManager.AIManager.CalculatingPrePlanningBots.ToString()
                     + "\nTruth remotes received? " + ScrambleEngineManager.AIManager.HasReceivedPrePlanningRemoteBots.ToString()
                     + "\n\nAll bot status:\nAll bots calculated? " + ScrambleEngineManager.AIManager.AllBotsCalculated.ToString()
                     + "\nStill calculatign bots? " + ScrambleEngineManager.AIManager.CalculatingAllBots.ToString()
                     + "\nGeneric Remote Bots received? " + ScrambleEngineManager.AIManager.HasReceivedGenericRemoteBots.ToString()
                     + "\n\nAll cheaters calculated ? " + ScrambleEngineManager.AIManager.CheatersCalculated.ToString()
                     + "\n";
        }

        private void CreateEntries()
        {
            List<Aircraft> allPlanes = Airspace.AllPlanes();

            // Iterates over a copy of the keys because removing from a dictionary while
            // enumerating its own keys throws InvalidOperationException.
            foreach (Aircraft aircraft in new List<Aircraft>(_planeEntries.Keys))
            {
                if (!allPlanes.Contains(aircraft))
                {
                    // The entry's GameObject is destroyed before its dictionary slot is removed,
                    // so no orphaned UI row is left behind.
                    Destroy(_planeEntries[aircraft].gameObject);
                    _planeEntries.Remove(aircraft);
                }
            }

            foreach (Aircraft aircraft in allPlanes)
            {
                if (!_planeEntries.ContainsKey(aircraft))
                {
                    // Parented with worldPositionStays false so the copy takes the parent's
                    // layout, and activated explicitly so it shows even if the prefab asset is
                    // saved inactive.
                    GameObject planeEntryObj = Instantiate(_planeEntryPrefab, _parentRect, false);
                    planeEntryObj.SetActive(true);

                    AIManagerUIPlaneEntry planeEntry = planeEntryObj.GetComponent<AIManagerUIPlaneEntry>();
                    planeEntry.Init(aircraft, _parentRect, HandleAircraftIconToggled, HandleAircraftIconUntoggled, HandleAircraftIconClicked);

                    _planeEntries.Add(aircraft, planeEntry);
                }
            }
        }

        private void HandleAircraftIconToggled(Aircraft aircraft)
        {
            // A null threat list is skipped. Each threat and the target must already have an
            // entry, because the dictionary indexer throws KeyNotFoundException for an unknown
            // key.
            List<Aircraft> threats = ScrambleEngineManager.AIManager.GetThreatsForAircraft(aircraft);

            if (threats != null)
            {
                foreach (Aircraft threat in threats)
                {
                    _planeEntries[threat].ToggleThreatGraphic(true);
                }
            }

            Aircraft target = aircraft.MyTarget;

            if (target != null)
            {
                _planeEntries[target].ToggleTargetGraphic(true);
            }
        }

        private void HandleAircraftIconUntoggled(Aircraft aircraft)
        {
            // Clears target and threat marks on every entry, not only the ones set for this
            // aircraft.
            foreach (AIManagerUIPlaneEntry planeEntry in _planeEntries.Values)
            {
                planeEntry.ToggleTargetGraphic(false);
                planeEntry.ToggleThreatGraphic(false);
            }
        }

        private void HandleAircraftIconClicked(Aircraft aircraft)
        {
            // Clearing every review mark first means at most one aircraft is marked at a time.
            foreach (AIManagerUIPlaneEntry planeEntry in _planeEntries.Values)
            {
                planeEntry.ToggleReviewGraphic(false);
            }

            // Clicking an aircraft that has not been processed only clears the marks.
            if (_aiManager.HasAircraftProcessed(aircraft))
            {
                _planeEntries[aircraft].ToggleReviewGraphic(true);
            }
        }

        public void SwitchOffPreSimulationReview()
        {
            foreach (AIManagerUIPlaneEntry planeEntry in _planeEntries.Values)
            {
                planeEntry.ToggleReviewGraphic(false);
            }
        }

        public void DisplayProjectionForReview(Aircraft aircraft, AircraftMoveData moveData)
        {
            // Lines from an earlier review are hidden first; generations that this review does not
            // reach stay hidden.
            HideAllPrjectionLines();

            Aircraft target = aircraft.MyTarget;

            // For depths 0 to _maxPredictionDepth minus 1, the target's enemy move is drawn as a
            // non-friendly line, and null moves are skipped. With a depth of 3 this covers
            // generations 0, 1 and 2.
            for (int i = 0; i < ScrambleEngineManager.AIManager.GlobalAISettings._maxPredictionDepth; ++i)
            {
                AircraftMoveData enemyMove = ScrambleEngineManager.AIManager.GetEnemyMove(i, target);

                if (enemyMove != null)
                    SetProjectionLine(i, target, enemyMove, false);
            }

            // The friendly chain starts at generation 0 from the move under review.
            ProjectMoveAndChildren(0, aircraft, moveData);
        }

        /// <summary>
        /// Draws this move, picks the child with the highest GetDeepHeuristicScore(0, maxDepth),
        /// and recurses with generation + 1 until a move has no children. The strict &gt; keeps the
        /// first child on ties: with scores 2, 5, 5 the second child wins. A child scoring negative
        /// infinity or NaN is never picked.
        /// </summary>
        void ProjectMoveAndChildren(int generation, Aircraft aircraft, AircraftMoveData moveData)
        {
            SetProjectionLine(generation, aircraft, moveData);

            if (moveData.children != null && moveData.children.Count > 0)
            {
                float bestScore = float.NegativeInfinity;
                AircraftMoveData bestMoveData = null;

                foreach (AircraftMoveData childMove in moveData.children)
                {
                    if (childMove.GetDeepHeuristicScore(0, ScrambleEngineManager.AIManager.GlobalAISettings._maxPredictionDepth) > bestScore)
                    {
                        // The winning score is computed a second time here rather than reused from
                        // the comparison.
                        bestScore = childMove.GetDeepHeuristicScore(0, ScrambleEngineManager.AIManager.GlobalAISettings._maxPredictionDepth);
                        bestMoveData = childMove;
                    }
                }

                if (bestMoveData != null)
                {
                    ProjectMoveAndChildren(generation + 1, aircraft, bestMoveData);
                }
            }
        }

        void SetProjectionLine(int generation, Aircraft aircraft, AircraftMoveData moveData, bool friendly = true)
        {
            // create a new LineRenderer
            if (friendly)
            {
                // One line object is instantiated per generation the first time that generation is
                // drawn, and it is reused afterwards.
                if (!_projections.ContainsKey(generation))
                {
                    // The LineRenderer may sit on a child object; its parent is the object that
                    // gets shown and hidden.
                    LineRenderer lr = Instantiate(_projectionLinePrefab).GetComponentInChildren<LineRenderer>();
                    _projections.Add(generation, lr);
                }
            }
            else
            if (!_enemyProjections.ContainsKey(generation))
            {
                LineRenderer lr = Instantiate(_projectionLinePrefab).GetComponentInChildren<LineRenderer>();
                _enemyProjections.Add(generation, lr);
            }

            LineRenderer line = friendly ? _projections[generation] : _enemyProjections[generation];
            line.transform.parent.gameObject.SetActive(true);
            // The ColorUpdater on the line's object is pointed at this aircraft and refreshed, so
            // the line takes that aircraft's colours.
            var colorizer = line.gameObject.GetComponent<ColorUpdater>();
            colorizer._parentAircraft = aircraft;
            colorizer.RefreshColors();

            // Generate positions from aircraft move AI thing
            Vector3[] positions = new Vector3[moveData.predictedStates.Length];
            // One vertex is added per predicted state, taken from that state's physics position.
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = moveData.predictedStates[i].PhysicsStates.Position;
            }

            // Set the positions of the LineRenderer
            line.positionCount = positions.Length;
            // positionCount is set just before this call so that the whole array is used and no
            // vertices from an earlier, longer path remain.
            line.SetPositions(positions);
        }

        /// <summary>
        /// Only the parent objects are deactivated; the dictionaries keep the lines for reuse.
        /// </summary>
        void HideAllPrjectionLines()
        {
            foreach (var item in _projections)
            {
                item.Value.transform.parent.gameObject.SetActive(false);
            }
            foreach (var item in _enemyProjections)
            {
                item.Value.transform.parent.gameObject.SetActive(false);
            }
        }
    }

}
