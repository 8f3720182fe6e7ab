/*
 * Plans bot aircraft moves each turn on background threads and exposes the results to the main
 * thread. StartAIProcessing resets the per-turn indices and starts a worker thread. That thread
 * projects every plane's path by repeating its previous inputs, builds a best-branch model of the
 * enemies facing Hard bots, then grows and scores move trees for locally processed bot aircraft,
 * truth-showing ones first. A coroutine polls the thread each frame and clears the busy flag when
 * it ends, and the first read of CheatersCalculated starts a second thread for VeryHard aircraft.
 * The worker threads and the main-thread getters share the index fields and status flags.
 */
using System.Collections;
using System.Linq;
using System.Threading;

using UnityEngine;

namespace CyreNor
{
  using AISystem;

  using System;
  using System.Collections.Generic;

  /// <summary>
  /// UnprocessedAircraftMoveData reads _globalAISettings through ScrambleEngineManager.AIManager,
  /// so that reference must be set before any move data is built.
  /// </summary>
  public class AIManager : MonoBehaviour
  {
    [Header("Debugging")]
    [SerializeField] AIManagerUI _debugUI;
    /// <summary>
    /// When set, StartAIProcessing activates _debugUI, and while that UI stays active
    /// WaitForCheating holds back completion of the cheating pass.
    /// </summary>
    [SerializeField] bool _showDebugUIOnProcessingStart;

    [Header("Supporting Data")]
    [SerializeField] AISettings _globalAISettings;
    // Keeping track of personalities
    [SerializeField] AIPlayerPersonality _defaultAIPersonality;
    /// <summary>
    /// Searched in list order by RetrievePersonalityFromName, so when two personalities share a
    /// name the first one wins.
    /// </summary>
    [SerializeField] List<AIPlayerPersonality> _allPersonalities;

    /// <summary>
    /// Written by the worker threads and the coroutines as each stage begins or ends, and read
    /// through Status.
    /// </summary>
    string _status = "Unset";
    /// <summary>
    /// Holds the planning thread first, then is replaced by the cheating thread once StartCheating
    /// runs.
    /// </summary>
    Thread _aiProcessThread;
    /// <summary>
    /// UTC tick count taken in StartAIProcessing, used by DumpAIStats to report elapsed time.
    /// </summary>
    long _startProcessingTicks;

    public string Status => _status;

    /// <summary>
    /// Per-aircraft planning record for one turn, kept either in the bot index or in the advanced
    /// enemy index.
    /// </summary>
    class AircraftAIData
    {
      public AIStrategy _strategy;
      public List<Aircraft> _threats;
      /// <summary>
      /// Queue of input sets still to be simulated; it is drained and then refilled on each
      /// refinement pass.
      /// </summary>
      public UnprocessedAircraftMoveData _unprocessedData;
    }

    public AISettings GlobalAISettings => _globalAISettings;

    /// <summary>
    /// While _isDifficultyOverriden is set, this difficulty replaces every aircraft's own default
    /// in GetDifficulty and CanCheat.
    /// </summary>
    AIDifficulty _overridenDifficultySetting;
    bool _isDifficultyOverriden;
    /// <summary>
    /// Starts at ShowTruth, but takes effect only while _isTruthOverriden is set.
    /// </summary>
    AIShowTruth _overrideTruthSetting = AIShowTruth.ShowTruth;
    bool _isTruthOverriden;

    public AIPlayerPersonality DefaultAIPersonality => _defaultAIPersonality;
    public AIPlayerPersonality GetPersonalityFromAircraft(Aircraft aircraft)
    {
      return aircraft.AIPersonality;
    }

    public List<AIPlayerPersonality> AllPersonalities => _allPersonalities;

    /// <summary>
    /// Linear search by Unity object name that returns the first match, and DefaultAIPersonality
    /// when nothing matches.
    /// </summary>
    public AIPlayerPersonality RetrievePersonalityFromName(string personalityName)
    {
      Debug.Log("AIManager :: find personality " + personalityName);
      foreach (AIPlayerPersonality personality in _allPersonalities)
      {
        if (personality.name == personalityName)
        {
          return personality;
        }
      }
      Debug.Log("AIManager :: no match for personality " + personalityName + " , return default.");
      return DefaultAIPersonality;
    }

    /// <summary>
    /// Gives the number of simulate-sort-refine passes that ProcessAircraftBatch and the advanced
    /// enemy pass run per aircraft. Easy aircraft use the global setting and all others use their
    /// personality's count. A value of 0 or -2 becomes 1, so every aircraft gets at least one pass,
    /// and refinement never runs when the result is 1.
    /// </summary>
    int GetRefinementCount(Aircraft aircraft)
    {
      int count = 1;
      if (GetDifficulty(aircraft) == AIDifficulty.Easy)
      {
        count = _globalAISettings._refinementLevelsForEasyBots;
      }
      else
      {
        count = aircraft.AIPersonality._refinementCount;
      }
      // make sure it is at least 1. Could be set in editor to <= 0
      if (count < 1)
      {
        count = 1;
      }
      return count;
    }

    public AIDifficulty OverridenDifficultySetting
    {
      get { return _overridenDifficultySetting; }
      set { _overridenDifficultySetting = value; }
    }
    public bool DifficultyOverriden
    {
      get { return _isDifficultyOverriden; }
      set { _isDifficultyOverriden = value; }
    }
    public AIShowTruth OverridenTruthSetting
    {
      get { return _overrideTruthSetting; }
      set { _overrideTruthSetting = value; }
    }
    public bool TruthOverriden
    {
      get { return _isTruthOverriden; }
      set { _isTruthOverriden = value; }
    }

    /// <summary>
    /// A set truth override applies to every aircraft; otherwise each aircraft's own default
    /// decides. The result places a bot aircraft in the first (truth) batch or in the later hidden
    /// batch.
    /// </summary>
    public bool ShowTruth(Aircraft aircraft)
    {
      if (_isTruthOverriden)
      {
        return _overrideTruthSetting == AIShowTruth.ShowTruth;
      }
      else
      {
        return aircraft.DefaultShowTruthStatus == AIShowTruth.ShowTruth;
      }
    }

    /// <summary>
    /// Only VeryHard counts, whether it comes from the override or from the aircraft. Such aircraft
    /// are planned again on the cheating thread with a one-step horizon.
    /// </summary>
    public bool CanCheat(Aircraft aircraft)
    {
      if (_isDifficultyOverriden)
      {
        return _overridenDifficultySetting == AIDifficulty.VeryHard;
      }
      else
      {
        return aircraft.DefaultAIDifficulty == AIDifficulty.VeryHard;
      }
    }

    /// <summary>
    /// When flagged, the override wins over each aircraft's default. Easy changes the refinement
    /// count, and Hard switches enemy lookups to the advanced index.
    /// </summary>
    public AIDifficulty GetDifficulty(Aircraft aircraft)
    {
      if (_isDifficultyOverriden)
      {
        return _overridenDifficultySetting;
      }
      else
      {
        return aircraft.DefaultAIDifficulty;
      }
    }

    /// <summary>
    /// Set in StartAIProcessing and cleared by the worker thread right after the truth batch,
    /// before the hidden batch starts.
    /// </summary>
    bool _calculatingPrePlanningBots;
    public bool CalculatingPrePlanningBots => _calculatingPrePlanningBots;

    /// <summary>
    /// Needs both the local truth batch to be done and every alive, truth-showing, non-cheating bot
    /// aircraft to have its controls set, whether or not its bot runs locally.
    /// </summary>
    public bool ReadyToEnterPlanning => !_calculatingPrePlanningBots && this.HasReceivedPrePlanningRemoteBots;

    /// <summary>
    /// Scans all bot players, not only the locally processed ones. Dead and VeryHard aircraft are
    /// ignored, and an empty bot list yields true.
    /// </summary>
    public bool HasReceivedPrePlanningRemoteBots
    {
      get
      {
        foreach (BotPlayerManager botPlayer in ScrambleEngineManager.PlayerModel.BotPlayers)
        {
          foreach (Aircraft craft in botPlayer.MyPlanes())
          {
            if (ShowTruth(craft) && !CanCheat(craft) && !botPlayer.HasSetControls(craft) && craft.IsAlive_SimStates)
            {
              return false;
            }
          }
        }
        return true;
      }
    }

    /// <summary>
    /// Cleared only by WaitForThread after the whole planning thread has finished, not by the
    /// thread itself.
    /// </summary>
    bool _calculatingAllBots;
    public bool CalculatingAllBots => _calculatingAllBots;

    /// <summary>
    /// True once the planning thread has ended and every alive non-cheating bot aircraft has its
    /// controls set.
    /// </summary>
    public bool AllBotsCalculated => !_calculatingAllBots && this.HasReceivedGenericRemoteBots;

    public bool HasReceivedGenericRemoteBots
    {
      get
      {
        foreach (BotPlayerManager botPlayer in ScrambleEngineManager.PlayerModel.BotPlayers)
        {
          foreach (Aircraft craft in botPlayer.MyPlanes())
          {
            if (!botPlayer.HasSetControls(craft) && !CanCheat(craft) && craft.IsAlive_SimStates)
            {
              return false;
            }
          }
        }
        return true;
      }
    }

    /// <summary>
    /// Both flags are reset by StartAIProcessing, and _hasStartedCheating keeps the cheating thread
    /// from starting twice in one turn.
    /// </summary>
    bool _hasStartedCheating;
    bool _calculatingCheaters;
    /// <summary>
    /// Reading this property has a side effect: the first read after StartAIProcessing starts the
    /// cheating thread. Until it is read, IsCalculating stays true because _hasStartedCheating is
    /// still false.
    /// </summary>
    public bool CheatersCalculated
    {
      get
      {
        if (!_hasStartedCheating)
        {
          _hasStartedCheating = true;
          StartCheating();
        }
        return !_calculatingCheaters && this.HasReceivedCheatingRemoteBots;
      }
    }
    /// <summary>
    /// Counterpart of the other receipt checks for VeryHard aircraft; it is false while any alive
    /// cheating aircraft lacks controls.
    /// </summary>
    bool HasReceivedCheatingRemoteBots
    {
      get
      {
        foreach (BotPlayerManager botPlayer in ScrambleEngineManager.PlayerModel.BotPlayers)
        {
          foreach (Aircraft craft in botPlayer.MyPlanes())
          {
            if (CanCheat(craft) && !botPlayer.HasSetControls(craft) && craft.IsAlive_SimStates)
            {
              return false;
            }
          }
        }
        return true;
      }
    }

    /// <summary>
    /// True until planning, all bots and the cheating pass are done. This property does not start
    /// the cheating pass itself, so something must read CheatersCalculated before it can turn
    /// false.
    /// </summary>
    public bool IsCalculating => !ReadyToEnterPlanning || !AllBotsCalculated || !_hasStartedCheating || _calculatingCheaters;

    /// <summary>
    /// Returns the existing record, or creates an empty one and adds it to the index. Even
    /// read-only lookups such as GetStrategyForAircraft therefore register the aircraft. A new
    /// record has the default strategy value and null threats and move data.
    /// </summary>
    private AircraftAIData GetDataForAircraft(Aircraft aircraft, Dictionary<Aircraft, AircraftAIData> index)
    {
      if (index != null && index.ContainsKey(aircraft))
      {
        return index[aircraft];
      }
      else
      {
        if (index == null)
        {
          index = new Dictionary<Aircraft, AircraftAIData>();
        }

        AircraftAIData aIData = new AircraftAIData();
        index.Add(aircraft, aIData);
        return aIData;
      }
    }

    /// <summary>
    /// Reads the bot-side index; calling it for an aircraft with no record adds an empty one.
    /// </summary>
    public AIStrategy GetStrategyForAircraft(Aircraft aircraft)
    {
      return GetStrategyForAircraft(aircraft, _aircraftAIDataIndex);
    }
    private AIStrategy GetStrategyForAircraft(Aircraft aircraft, Dictionary<Aircraft, AircraftAIData> index)
    {
      return GetDataForAircraft(aircraft, index)._strategy;
    }

    public List<Aircraft> GetThreatsForAircraft(Aircraft aircraft)
    {
      return GetThreatsForAircraft(aircraft, _aircraftAIDataIndex);
    }
    private List<Aircraft> GetThreatsForAircraft(Aircraft aircraft, Dictionary<Aircraft, AircraftAIData> index)
    {
      return GetDataForAircraft(aircraft, index)._threats;
    }

    /// <summary>
    /// Returns the generation-0 nodes of this turn's tree, sorted from highest to lowest deep
    /// heuristic score once processing is done. Returns null before processing, and for aircraft
    /// absent from the master index, including enemies moved out by the advanced pass.
    /// </summary>
    public List<AircraftMoveData> GetTopLevelMoves(Aircraft aircraft)
    {
      if (_masterMoveIndex != null && _masterMoveIndex.ContainsKey(0))
      {
        Dictionary<Aircraft, List<AircraftMoveData>> gen0 = _masterMoveIndex[0];
        if (gen0.ContainsKey(aircraft))
        {
          return gen0[aircraft];

        }
      }
      return null;
    }

    /// <summary>
    /// Same lookup on the previous turn's master index, which StartAIProcessing keeps aside; it is
    /// null on the first turn.
    /// </summary>
    public List<AircraftMoveData> GetLastTurnsTopLevelMoves(Aircraft aircraft)
    {
      if (_lastTurnsMasterMoveIndex != null && _lastTurnsMasterMoveIndex.ContainsKey(0))
      {
        Dictionary<Aircraft, List<AircraftMoveData>> gen0 = _lastTurnsMasterMoveIndex[0];
        if (gen0.ContainsKey(aircraft))
        {
          return gen0[aircraft];

        }
      }
      return null;
    }

    /// <summary>
    /// Returns the best generation-0 node picked in ProcessAircraftBatch, or null when none has
    /// been picked this turn.
    /// </summary>
    public AircraftMoveData GetMoveForAircraft(Aircraft aircraft)
    {
      if (_bestMoveIndex != null)
      {
        if (_bestMoveIndex.ContainsKey(aircraft))
        {
          return _bestMoveIndex[aircraft];
        }
      }
      return null;
    }

    /// <summary>
    /// Sums the node lists of one generation for the stats log.
    /// </summary>
    private int GetNodeCount(Dictionary<Aircraft, List<AircraftMoveData>> generation)
    {
      int count = 0;
      foreach (KeyValuePair<Aircraft, List<AircraftMoveData>> kvp in generation)
      {
        count += kvp.Value.Count;
      }
      return count;
    }

    /// <summary>
    /// False before the first turn starts, while the list is still null.
    /// </summary>
    public bool HasAircraftProcessed(Aircraft aircraft)
    {
      return _processedAircraft != null && _processedAircraft.Contains(aircraft);
    }

    /// <summary>
    /// Queue of input sets waiting to be simulated for one aircraft. Each set pairs a first-step
    /// input with secondary inputs for the next step and tertiary inputs for every step after that.
    /// </summary>
    private class UnprocessedAircraftMoveData
    {
      public Aircraft _aircraft;
      public List<MoveInputsSet> _movesToProcess;
      /// <summary>
      /// This initializer runs before the constructor body overwrites the value, so
      /// ScrambleEngineManager.AIManager and its settings must exist whenever one of these objects
      /// is built.
      /// </summary>
      public int _projectionDepth = ScrambleEngineManager.AIManager._globalAISettings._maxPredictionDepth;

      /// <summary>
      /// Copies the move set's input lists into new lists, so the queue can change without touching
      /// the personality's data.
      /// </summary>
      public UnprocessedAircraftMoveData(Aircraft aircraft, AIMoveSet moveSet)
      {
        _aircraft = aircraft;
        _projectionDepth = moveSet.ProjectionDepth;
        _movesToProcess = new List<MoveInputsSet>();
        foreach (AIMove move in moveSet.Moves)
        {
          _movesToProcess.Add(new MoveInputsSet()
          {
            _initialMove = move.PrimaryMove,
            _secondaryMoves = new List<Vector2>(move.SecondaryMoves),
            _tertiaryMoves = new List<Vector2>(move.TertiaryMoves),
          });
        }
      }

      public bool HasPrimaryMoveData { get { return (_movesToProcess.Count > 0); } }
      /// <summary>
      /// Removes and returns the front of the queue. When the queue is empty it returns a zero
      /// first move with one zero secondary and one zero tertiary input.
      /// </summary>
      public MoveInputsSet GetNextPrimaryMove()
      {
        if (_movesToProcess.Count > 0)
        {
          MoveInputsSet inputSet = _movesToProcess[0];
          _movesToProcess.RemoveAt(0);
          return inputSet;
        }
        return new MoveInputsSet()
        {
          _initialMove = Vector2.zero,
          _secondaryMoves = new List<Vector2>() { Vector2.zero },
          _tertiaryMoves = new List<Vector2>() { Vector2.zero }
        };
      }

      /// <summary>
      /// Refills the queue from the best three nodes of the previous pass, so sortedMoves must be
      /// best-first and hold at least three entries. It queues a zero move, the mean of the top
      /// three inputs, and three points per pair from ProjectVectors, 11 sets in all. Each set
      /// carries the best child inputs of the nodes it came from.
      /// </summary>
      public void GenerateRefinedInputs(List<AircraftMoveData> sortedMoves)
      {
        // _inputs is the same list as _movesToProcess, not a copy, so the zero move is queued
        // ahead of the refined entries.
        List<MoveInputsSet> _inputs = _movesToProcess;

        // Check the null move and the 0 2nd tier
        _inputs.Add(new MoveInputsSet()
        {
          _initialMove = new Vector2(0, 0),
          _secondaryMoves = new List<Vector2>() { Vector2.zero },
          _tertiaryMoves = new List<Vector2>() { Vector2.zero }
        });

        // Assign best 0, 1, 2nd tier moves
        foreach (AircraftMoveData bestMove in new AircraftMoveData[3] { sortedMoves[0], sortedMoves[1], sortedMoves[2] })
        {
          // Children are sorted best-first by an ascending OrderBy followed by Reverse, so
          // children[0] below is the highest-scoring second step. Ties come out in reverse
          // insertion order.
          List<AircraftMoveData> sortedMoves2 = bestMove.children.OrderBy(o => o.GetDeepHeuristicScore(0, ScrambleEngineManager.AIManager.GlobalAISettings._maxPredictionDepth)).ToList();
          sortedMoves2.Reverse();
          bestMove.children = sortedMoves2;

          // 3rd tier
          if (bestMove.children.Count > 0)
          {
            // Only the best child's own children are sorted, because only children[0].children[0]
            // is read for the tertiary inputs.
            sortedMoves2 = bestMove.children[0].children.OrderBy(o => o.GetDeepHeuristicScore(0, ScrambleEngineManager.AIManager.GlobalAISettings._maxPredictionDepth)).ToList();
            sortedMoves2.Reverse();
            bestMove.children[0].children = sortedMoves2;
          }
        }

        // With top inputs (0,0), (3,0) and (0,3), the mean queued below is (1,1).
        Vector2 _v1 = sortedMoves[0].input;
        Vector2 _v2 = sortedMoves[1].input;
        Vector2 _v3 = sortedMoves[2].input;

        // add mean
        Vector2 _mean = 1.0f / 3.0f * (_v1 + _v2 + _v3);

        // add projections
        List<Vector2> _bAtoB = ProjectVectors(_v1, _v2);
        // Each pair of top inputs is projected once: best to second, second to third, and third
        // back to best.
        List<Vector2> _bBtoC = ProjectVectors(_v2, _v3);
        List<Vector2> _bCtoA = ProjectVectors(_v3, _v1);

        // add refinement entry
        _movesToProcess.Add(new MoveInputsSet()
        {
          _initialMove = _mean,
          _secondaryMoves = new List<Vector2>()
          {
            sortedMoves[0].children.Count > 0 ? sortedMoves[0].children[0].input : Vector2.zero,
            sortedMoves[1].children.Count > 0 ? sortedMoves[1].children[0].input : Vector2.zero,
            sortedMoves[2].children.Count > 0 ? sortedMoves[2].children[0].input : Vector2.zero
          },
          _tertiaryMoves = new List<Vector2>()
          {
            (sortedMoves[0].children.Count > 0 && sortedMoves[0].children[0].children.Count > 0) ? sortedMoves[0].children[0].children[0].input : Vector2.zero,
            (sortedMoves[1].children.Count > 0 && sortedMoves[1].children[0].children.Count > 0) ? sortedMoves[1].children[0].children[0].input : Vector2.zero,
            (sortedMoves[2].children.Count > 0 && sortedMoves[2].children[0].children.Count > 0) ? sortedMoves[2].children[0].children[0].input : Vector2.zero
          }
        });

        // lp 1
        for (int i = 0; i < _bAtoB.Count; i++)
        {
          // Sets built from a pair carry only those two nodes' best child inputs, so each one
          // spawns two second-step branches instead of three.
          _movesToProcess.Add(new MoveInputsSet()
          {
            _initialMove = _bAtoB[i],
            _secondaryMoves = new List<Vector2>()
            {
              sortedMoves[0].children.Count > 0 ? sortedMoves[0].children[0].input : Vector2.zero,
              sortedMoves[1].children.Count > 0 ? sortedMoves[1].children[0].input : Vector2.zero,
            },
            _tertiaryMoves = new List<Vector2>()
            {
              (sortedMoves[0].children.Count > 0 && sortedMoves[0].children[0].children.Count > 0) ? sortedMoves[0].children[0].children[0].input : Vector2.zero,
              (sortedMoves[1].children.Count > 0 && sortedMoves[1].children[0].children.Count > 0) ? sortedMoves[1].children[0].children[0].input : Vector2.zero,
            }
          });
        }

        // lp 2
        for (int i = 0; i < _bBtoC.Count; i++)
        {
          _movesToProcess.Add(new MoveInputsSet()
          {
            _initialMove = _bBtoC[i],
            _secondaryMoves = new List<Vector2>()
            {
              sortedMoves[1].children.Count > 0 ? sortedMoves[1].children[0].input : Vector2.zero,
              sortedMoves[2].children.Count > 0 ? sortedMoves[2].children[0].input : Vector2.zero
            },
            _tertiaryMoves = new List<Vector2>()
            {
              (sortedMoves[1].children.Count > 0 && sortedMoves[1].children[0].children.Count > 0) ? sortedMoves[1].children[0].children[0].input : Vector2.zero,
              (sortedMoves[2].children.Count > 0 && sortedMoves[2].children[0].children.Count > 0) ? sortedMoves[2].children[0].children[0].input : Vector2.zero,
            }
          });
        }

        // lp 3
        for (int i = 0; i < _bCtoA.Count; i++)
        {
          _movesToProcess.Add(new MoveInputsSet()
          {
            _initialMove = _bCtoA[i],
            _secondaryMoves = new List<Vector2>()
            {
              sortedMoves[2].children.Count > 0 ? sortedMoves[2].children[0].input : Vector2.zero,
              sortedMoves[0].children.Count > 0 ? sortedMoves[0].children[0].input : Vector2.zero,
            },
            _tertiaryMoves = new List<Vector2>()
            {
              (sortedMoves[2].children.Count > 0 && sortedMoves[2].children[0].children.Count > 0) ? sortedMoves[2].children[0].children[0].input : Vector2.zero,
              (sortedMoves[0].children.Count > 0 && sortedMoves[0].children[0].children.Count > 0) ? sortedMoves[0].children[0].children[0].input : Vector2.zero,
            }
          });
        }
      }

      /// <summary>
      /// Returns three probes along the line through v1 and v2: the midpoint, and a point half the
      /// gap beyond each end. For v1 (0,0) and v2 (2,0), bound1 is (2,0), which gives (1,0), (3,0)
      /// and (-1,0).
      /// </summary>
      private List<Vector2> ProjectVectors(Vector2 v1, Vector2 v2)
      {
        List<Vector2> projections = new List<Vector2>();
        Vector2 bound1 = (v2 - v1);
        projections.Add(0.5f * (v1 + v2));
        projections.Add(v1 + 1.5f * bound1);
        projections.Add(v2 + -1.5f * bound1);
        return projections;
      }

      /// <summary>
      /// Copying this struct still shares the two lists by reference, which is why
      /// ProcessOneAircraftMove passes fresh copies of them.
      /// </summary>
      public struct MoveInputsSet
      {
        public Vector2 _initialMove;
        public List<Vector2> _secondaryMoves;
        public List<Vector2> _tertiaryMoves;
      }
    }

    #region Planning Phase
    /// <summary>
    /// Maps generation to aircraft to one repeated-input prediction node. PredictEnemyMoves fills
    /// it for every plane, and the cheating thread overwrites generation 0.
    /// </summary>
    Dictionary<int, Dictionary<Aircraft, AircraftMoveData>> _enemyMoveIndex;
    /// <summary>
    /// Maps generation to aircraft to every node simulated at that depth this turn. It holds bot
    /// trees and, only for the length of the advanced pass, enemy trees.
    /// </summary>
    Dictionary<int, Dictionary<Aircraft, List<AircraftMoveData>>> _masterMoveIndex;
    /// <summary>
    /// Holds the top generation-0 node per planned aircraft, read by GetMoveForAircraft and for
    /// allies in GetMoveDataForOtherAircraft.
    /// </summary>
    Dictionary<Aircraft, AircraftMoveData> _bestMoveIndex;
    Dictionary<Aircraft, AircraftAIData> _aircraftAIDataIndex;

    Dictionary<int, Dictionary<Aircraft, List<AircraftMoveData>>> _lastTurnsMasterMoveIndex;

    /// <summary>
    /// Aircraft with a chosen move this turn, used to tell when all of a bot player's planes are
    /// done.
    /// </summary>
    List<Aircraft> _processedAircraft;

    /// <summary>
    /// Must be called on the main thread because it starts coroutines. Every per-turn index is
    /// reset before the worker starts, so readers see empty results rather than last turn's while
    /// the thread runs.
    /// </summary>
    public void StartAIProcessing()
    {
      // initialize bot processing
      foreach (BotPlayerManager bot in ScrambleEngineManager.PlayerModel.BotPlayers)
      {
        // Bots are prepared here, on the calling thread, before the worker starts reading them.
        bot.PrepForNewTurn();
      }

      _calculatingPrePlanningBots = true;
      _calculatingAllBots = true;

      // Cheating is not started here; it starts on the first read of CheatersCalculated.
      _hasStartedCheating = false;
      _calculatingCheaters = true;

      _startProcessingTicks = System.DateTime.UtcNow.Ticks;

      _bestMoveIndex = new Dictionary<Aircraft, AircraftMoveData>();
      _aircraftAIDataIndex = new Dictionary<Aircraft, AircraftAIData>();
      _lastTurnsMasterMoveIndex = _masterMoveIndex;
      _masterMoveIndex = new Dictionary<int, Dictionary<Aircraft, List<AircraftMoveData>>>();
      _enemyMoveIndex = new Dictionary<int, Dictionary<Aircraft, AircraftMoveData>>();
      _advancedEnemyMoveIndex = new();
      _advancedEnemyAIDataIndex = new();
      _processedAircraft = new List<Aircraft>();

      _aiProcessThread = new Thread(AIMasterStepperThread);
      _aiProcessThread.Start();
      this.StartCoroutine(WaitForThread(_aiProcessThread));

      if (_showDebugUIOnProcessingStart)
      {
        _debugUI.gameObject.SetActive(true);
      }
    }

    /// <summary>
    /// The order of stages matters. Enemy predictions come first because scoring reads them, and
    /// the advanced enemy model is built before the bot batches so Hard bots can score against it.
    /// Truth aircraft are planned before hidden ones so ReadyToEnterPlanning can turn true early.
    /// </summary>
    void AIMasterStepperThread()
    {
      // for each enemy aircraft
      List<Aircraft> _allAircraft = Airspace.AllPlanes();
      _status = "Predict Enemy Moves";
      foreach (Aircraft craft in _allAircraft)
      {
        // predict their moves
        PredictEnemyMoves(craft);
      }

      // Collects each locally processed bot that owns at least one Hard aircraft; the break keeps
      // a bot from being added twice.
      List<BotPlayerManager> highPriorityPlayers = new List<BotPlayerManager>();
      foreach (BotPlayerManager bot in ScrambleEngineManager.PlayerModel.BotPlayers)
      {
        _status = "Checking for Hard enemies";
        if (bot.ShouldProcessLocally)
        {
          foreach (Aircraft craft in bot.MyPlanes())
          {
            if (GetDifficulty(craft) == AIDifficulty.Hard)
            {
              highPriorityPlayers.Add(bot);
              break;
            }
          }
        }
      }

      if (highPriorityPlayers.Count > 0)
      {
        _status = "Advanced Enemy Move Prediction";
        List<Aircraft> opposingPlayerAircraft = new List<Aircraft>();
        foreach (BotPlayerManager botPlayer in highPriorityPlayers)
        {
          // Every bot here owns at least one plane, so MyPlanes()[0] exists and supplies the air
          // force. The Contains check drops aircraft that appear in several bots' enemy lists.
          List<Aircraft> opposingTeam = Airspace.GetEnemyPlanesByAirforce(botPlayer.MyPlanes()[0].info.airForce);
          foreach (Aircraft craft in opposingTeam)
          {
            if (!opposingPlayerAircraft.Contains(craft))
              opposingPlayerAircraft.Add(craft);
          }
        }

        if (opposingPlayerAircraft.Count > 0)
        {
          ProcessAircraftBatchForAdvanceMoveIndex(opposingPlayerAircraft);
        }
      }
      // process all remote bot players
      _status = "Process Truth Aircraft";
      // Only locally processed bots are planned here; the aircraft of other bots are left out
      // entirely.
      foreach (BotPlayerManager botPlayer in ScrambleEngineManager.PlayerModel.BotPlayers)
      {
        if (botPlayer.ShouldProcessLocally)
        {
          List<Aircraft> truthCraft = new List<Aircraft>();
          foreach (Aircraft craft in botPlayer.MyPlanes())
          {
            if (ShowTruth(craft))
            {
              truthCraft.Add(craft);
            }
          }
          if (truthCraft.Count > 0)
          {
            ProcessAircraftBatch(truthCraft, botPlayer, false);
          }
        }
      }
      // Cleared between the two batches so ReadyToEnterPlanning can turn true while hidden
      // aircraft are still being planned.
      _calculatingPrePlanningBots = false;
      _status = "Process Hidden Move Aircraft";
      foreach (BotPlayerManager botPlayer in ScrambleEngineManager.PlayerModel.BotPlayers)
      {
        if (botPlayer.ShouldProcessLocally)
        {
          List<Aircraft> hiddenCraft = new List<Aircraft>();
          foreach (Aircraft craft in botPlayer.MyPlanes())
          {
            if (!ShowTruth(craft))
            {
              hiddenCraft.Add(craft);
            }
          }
          if (hiddenCraft.Count > 0)
          {
            ProcessAircraftBatch(hiddenCraft, botPlayer, false);
          }
        }
      }
    }

    /// <summary>
    /// Replaces _aiProcessThread with the cheating thread while the planning thread may still be
    /// running; WaitForThread keeps its own reference to that thread.
    /// </summary>
    void StartCheating()
    {
      _aiProcessThread = new Thread(AICheaterThread);
      _aiProcessThread.Start();
      this.StartCoroutine(WaitForCheating(_aiProcessThread));
    }

    /// <summary>
    /// Plans VeryHard aircraft after the other passes. It reuses the strategies already in the bot
    /// index, rebuilds each cheater's input queue from its personality's default move set, and
    /// plans with a one-step horizon.
    /// </summary>
    void AICheaterThread()
    {
      this._status = "Cheating thread starting";
      // if we need to identify any bots that can cheat, do it first, and make sure we predict all enemy next moves to keep track of enemy moves.
      bool needToCheat = false;
      foreach (BotPlayerManager botPlayer in ScrambleEngineManager.PlayerModel.BotPlayers)
      {
        foreach (Aircraft craft in botPlayer.MyPlanes())
        {
          if (CanCheat(craft))
          {
            needToCheat = true;
            break;
          }
        }
      }
      if (needToCheat)
      {
        _status = "Need to cheat, startign calculations";
        // we might not predict enemy moves yet
        // if any aircraft can cheat, we need to predict the enemy moves
        List<Aircraft> _allAircraft = Airspace.AllPlanes();
        foreach (Aircraft craft in _allAircraft)
        {
          // predict their moves
          AircraftMoveData node = PredictAircraftMoves(craft, craft.ControlInputCommands);
          this.AddToEnemyMoveIndex(0, craft, node);
        }

        // for each cheating bot aircraft
        foreach (BotPlayerManager botPlayer in ScrambleEngineManager.PlayerModel.BotPlayers)
        {
          List<Aircraft> cheatCraft = new List<Aircraft>(0);
          foreach (Aircraft craft in botPlayer.MyPlanes())
          {
            if (CanCheat(craft))
            {
              cheatCraft.Add(craft);
              // The queue is rebuilt from scratch, replacing any queue left by the planning
              // thread; the strategy lookup creates a record if the aircraft had none.
              GetDataForAircraft(craft, _aircraftAIDataIndex)._unprocessedData = GetBaseDataForAIGoal(GetStrategyForAircraft(craft, _aircraftAIDataIndex), craft);
            }
          }
          if (cheatCraft.Count > 0)
          {
            // Only cheatCraft is passed. With isCheating set, strategies are not re-decided and
            // each craft's existing move queue is used.
            ProcessAircraftBatch(cheatCraft, botPlayer, true);
          }
        }
      }
      _status = "Cheating complete";
    }
    /// <summary>
    /// For a batch of aircraft controlled by a bot player, create an index of all potential moves they could take. 
    /// </summary>
    void ProcessAircraftBatch(List<Aircraft> botCraft, BotPlayerManager botPlayer, bool isCheating)
    {
      // create an index of the generations of predicted moves

      List<Aircraft> aircraftesToProcess = botCraft.Where(craft => !craft._botOverride_FlyAsDrone && !craft.IsBomber).Select(craft => craft).ToList();
      // For each aircraft from the bot team
      if (!isCheating)
      {
        // Deciding strategy also rebuilds each aircraft's threats, target and input queue in the
        // bot index.
        foreach (Aircraft craft in aircraftesToProcess)
        {
          DecideAircraftStrategy(craft, _aircraftAIDataIndex);
        }
      }
      // With a refinement count of 3, passes 1 and 2 each end by queuing 11 refined sets, and pass
      // 3 only sorts. The generation-0 list keeps growing across passes, so each sort ranks old
      // and new nodes together.
      foreach (Aircraft craft in aircraftesToProcess)
      {
        // Perform this process once per refinement level. On later passes, refine inputs
        for (int refinement = 0; refinement < GetRefinementCount(craft); refinement++)
        {
          // A Dead aircraft gets a single node from its first queued input and is marked processed
          // at once; the break skips any further passes.
          if (GetDataForAircraft(craft, _aircraftAIDataIndex)._strategy == AIStrategy.Dead)
          {
            UnprocessedAircraftMoveData.MoveInputsSet goal = GetDataForAircraft(craft, _aircraftAIDataIndex)._unprocessedData.GetNextPrimaryMove();
            AircraftMoveData node = PredictAircraftMoves(craft, goal._initialMove);
            this.AddToMasterMoveIndex(0, craft, node);
            this.MarkAircraftProcessed(craft);
            break;
          }
          else
          {
            UnprocessedAircraftMoveData moveData = GetDataForAircraft(craft, _aircraftAIDataIndex)._unprocessedData;
            // Drains the queue; each call simulates one input set as a whole tree rooted in
            // generation 0.
            while (moveData.HasPrimaryMoveData)
            {
              ProcessOneAircraftMove(craft, craft.MyTarget, GetThreatsForAircraft(craft, _aircraftAIDataIndex), isCheating, _aircraftAIDataIndex);
            }
            // The sorted list is written back so that index 0 is the best move picked below. The
            // aircraft must have had at least one queued set, or this lookup throws.
            List<AircraftMoveData> sortedMoves = _masterMoveIndex[0][craft].OrderBy(o => o.GetDeepHeuristicScore(0, _globalAISettings._maxPredictionDepth)).ToList();
            // flip for asc score
            sortedMoves.Reverse();
            _masterMoveIndex[0][craft] = sortedMoves;
            // Refinement is skipped on the last pass and for destroyed aircraft;
            // GenerateRefinedInputs needs at least three generation-0 nodes.
            if (refinement < GetRefinementCount(craft) - 1)
            {
              if (!craft.info.isDestroyed)
              {
                moveData.GenerateRefinedInputs(sortedMoves);
              }
            }
          }
        }
      }
      // Walks every aircraft in generation 0, including ones from earlier batches, so earlier
      // ones are re-marked.
      if (_masterMoveIndex.ContainsKey(0))
      {
        // kvp.Value is never empty here, because a list is created only when a node is about to be
        // added to it.
        foreach (KeyValuePair<Aircraft, List<AircraftMoveData>> kvp in _masterMoveIndex[0])
        {
          if (!_bestMoveIndex.ContainsKey(kvp.Key))
          {
            _bestMoveIndex.Add(kvp.Key, kvp.Value[0]);
          }
          else
          {
            _bestMoveIndex[kvp.Key] = kvp.Value[0];
          }
          this.MarkAircraftProcessed(kvp.Key);
        }
      }
    }

    /// <summary>
    /// Adds the aircraft once. When its owner is a bot, that bot is marked turn-processed as soon
    /// as all its planes are listed, and marked again on any later call.
    /// </summary>
    private void MarkAircraftProcessed(Aircraft aircraft)
    {
      if (!_processedAircraft.Contains(aircraft))
      {
        _processedAircraft.Add(aircraft);
      }
      if (aircraft.MyPlayer is BotPlayerManager)
      {
        CheckBotPlayerAndMarkTurnProcessed(aircraft.MyPlayer as BotPlayerManager);
      }
    }

    /// <summary>
    /// Returns false at the first plane not yet processed; a bot with no planes counts as fully
    /// processed.
    /// </summary>
    bool CheckBotPlayerAndMarkTurnProcessed(BotPlayerManager botPlayer)
    {
      foreach (Aircraft craft in botPlayer.MyPlanes())
      {
        if (!_processedAircraft.Contains(craft))
        {
          return false;
        }
      }
      botPlayer.MarkTurnProcessed();
      return true;
    }

    #region Advanced AI processing
    /// <summary>
    /// Best-branch predictions for enemies of Hard bots, one node per generation, filled by
    /// MoveToAdvancedEnemyMoveIndex.
    /// </summary>
    Dictionary<int, Dictionary<Aircraft, AircraftMoveData>> _advancedEnemyMoveIndex;
    /// <summary>
    /// Separate records for those enemies, so planning them does not overwrite bot records in
    /// _aircraftAIDataIndex.
    /// </summary>
    Dictionary<Aircraft, AircraftAIData> _advancedEnemyAIDataIndex;

    /// <summary>
    /// Plans each enemy as if it were a bot, using its own personality, so Hard bots can score
    /// against its likely moves. This planning uses _masterMoveIndex as scratch space, and each
    /// aircraft is moved out after its passes, leaving bot results and stats free of enemy nodes.
    /// </summary>
    void ProcessAircraftBatchForAdvanceMoveIndex(List<Aircraft> aircraftsOpposingBots)
    {
      // create an index of the generations of predicted moves

      List<Aircraft> aircraftesToProcess = aircraftsOpposingBots.Where(craft => !craft._botOverride_FlyAsDrone && !craft.IsBomber).Select(craft => craft).ToList();
      // For each aircraft from the opposing team to the bot team
      _status = "Advanced Enemy Move Prediction for " + aircraftesToProcess.Count.ToString() + " enemy aircraft";
      foreach (Aircraft craft in aircraftesToProcess)
      {
        DecideAircraftStrategy(craft, _advancedEnemyAIDataIndex);
        if (GetDataForAircraft(craft, _advancedEnemyAIDataIndex)._strategy == AIStrategy.Dead)
        {
          // Dead enemies get a single node written straight to the advanced index and never touch
          // the master index.
          UnprocessedAircraftMoveData.MoveInputsSet goal = GetDataForAircraft(craft, _advancedEnemyAIDataIndex)._unprocessedData.GetNextPrimaryMove();
          AircraftMoveData node = PredictAircraftMoves(craft, goal._initialMove);
          // Enemy predictions are written to the advanced enemy index, kept apart from the
          // bot-side master index.
          this.AddToAdvancedEnemyMoveIndex(0, craft, node);
        }
        else
        {
          // Perform this process once per refinement level. On later passes, refine inputs
          for (int refinement = 0; refinement < GetRefinementCount(craft); refinement++)
          {
            UnprocessedAircraftMoveData moveData = GetDataForAircraft(craft, _advancedEnemyAIDataIndex)._unprocessedData;
            while (moveData.HasPrimaryMoveData)
            {
              // isCheating is false here, so the horizon is the smaller of the global depth and
              // the move-set depth.
              ProcessOneAircraftMove(craft, craft.MyTarget, GetThreatsForAircraft(craft, _advancedEnemyAIDataIndex), /*isCheating*/false, _advancedEnemyAIDataIndex);
            }
            List<AircraftMoveData> sortedMoves = _masterMoveIndex[0][craft].OrderBy(o => o.GetDeepHeuristicScore(0, _globalAISettings._maxPredictionDepth)).ToList();
            // flip for asc score
            sortedMoves.Reverse();
            _masterMoveIndex[0][craft] = sortedMoves;
            if (refinement < GetRefinementCount(craft) - 1)
            {
              if (!craft.info.isDestroyed)
              {
                moveData.GenerateRefinedInputs(sortedMoves);
              }
            }
          }
          // Must follow the refinement passes, because until this call the enemy's nodes sit in
          // the master index.
          MoveToAdvancedEnemyMoveIndex(craft);
        }
      }
    }

    /// <summary>
    /// Takes an aircraft's predicted nodes out of the master index and stores its best branch in
    /// the advanced enemy index, one node per generation.
    /// </summary>
    private void MoveToAdvancedEnemyMoveIndex(Aircraft aircraft)
    {
      AircraftMoveData move = null;
      if (_masterMoveIndex.ContainsKey(0) && _masterMoveIndex[0].ContainsKey(aircraft) && _masterMoveIndex[0][aircraft].Count > 0)
      {
        // The root is the best generation-0 node, taken before the removal below.
        move = _masterMoveIndex[0][aircraft][0];
      }
      // Removing the aircraft from every generation drops its whole tree from the master index,
      // while the root stays reachable through move.
      foreach (Dictionary<Aircraft, List<AircraftMoveData>> gen in _masterMoveIndex.Values)
      {
        gen.Remove(aircraft);
      }
      // Walks down one child per level, choosing the highest deep score, and OrderBy followed by
      // Last picks the last of any tied nodes. The walk stops at a node with no children, so the
      // stored depth equals the branch length.
      for (int generation = 0; move != null; generation++)
      {
        AddToAdvancedEnemyMoveIndex(generation, aircraft, move);
        move = (move.children != null && move.children.Count > 0) ? move.children.OrderBy(o => o.GetDeepHeuristicScore(0, _globalAISettings._maxPredictionDepth)).Last() : null;
      }
    }
    #endregion Advanced AI processing

    /// <summary>
    /// Repeats the aircraft's previous inputs for _maxPredictionDepth turns, with each generation
    /// starting from the last state of the one before. A depth of 3 stores chained nodes at
    /// generations 0, 1 and 2; a depth of 0 stores none.
    /// </summary>
    private void PredictEnemyMoves(Aircraft aircraft)
    {
      AircraftMoveData moveData = null;
      for (int generation = 0; generation < _globalAISettings._maxPredictionDepth; generation++)
      {
        AircraftMoveData node;
        if (moveData == null)
        {
          node = PredictAircraftMoves(aircraft, aircraft.PrevControlInputs);
        }
        else
        {
          node = PredictAircraftMoves(moveData.predictedStates[moveData.predictedStates.Length - 1], aircraft, aircraft.PrevControlInputs);
        }
        this.AddToEnemyMoveIndex(generation, aircraft, node);
        moveData = node;
      }
    }

    /// <summary>
    /// Inserts or replaces the node; a missing generation is created first, and the call then
    /// repeats once to insert.
    /// </summary>
    private void AddToEnemyMoveIndex(int generation, Aircraft aircraft, AircraftMoveData move)
    {
      if (_enemyMoveIndex.ContainsKey(generation))
      {
        Dictionary<Aircraft, AircraftMoveData> gen = _enemyMoveIndex[generation];
        if (gen.ContainsKey(aircraft))
        {
          gen[aircraft] = move;
        }
        else
        {
          gen.Add(aircraft, move);
        }
      }
      else
      {
        _enemyMoveIndex.Add(generation, new Dictionary<Aircraft, AircraftMoveData>());
        AddToEnemyMoveIndex(generation, aircraft, move);
      }
    }

    /// <summary>
    /// For an ally with a best move, follows first children down generation levels and stops at a
    /// node with no children, so a request deeper than the tree returns its deepest node. Hard
    /// requesters see other aircraft through the advanced index and everyone else through the
    /// repeated-input index. Allies without a best move fall through to those enemy lookups, and
    /// the result may be null.
    /// </summary>
    public AircraftMoveData GetMoveDataForOtherAircraft(int generation, Aircraft requester, Aircraft other)
    {
      if (requester.info.airForce == other.info.airForce && _bestMoveIndex.ContainsKey(other))
      {
        AircraftMoveData alliedMove = _bestMoveIndex[other];
        for (int g = 0; g < generation; g++)
        {
          if (alliedMove.children != null && alliedMove.children.Count > 0)
          {
            alliedMove = alliedMove.children[0];
          }
        }
        return alliedMove;
      }
      else if (GetDifficulty(requester) == AIDifficulty.Hard)
      {
        return this.GetAdvancedEnemyMove(generation, other);
      }
      else
      {
        return this.GetEnemyMove(generation, other);
      }
    }

    /// <summary>
    /// Returns null for a null aircraft, an unknown generation, or an aircraft with no prediction
    /// at that generation.
    /// </summary>
    public AircraftMoveData GetEnemyMove(int generation, Aircraft aircraft)
    {
      if (aircraft != null && _enemyMoveIndex.ContainsKey(generation))
      {
        Dictionary<Aircraft, AircraftMoveData> gen = _enemyMoveIndex[generation];
        if (gen.ContainsKey(aircraft))
        {
          return gen[aircraft];
        }
      }
      return null;
    }

    /// <summary>
    /// Falls back to the repeated-input prediction for aircraft or generations the advanced pass
    /// did not cover, such as enemies of non-Hard bots or levels past the end of a branch.
    /// </summary>
    public AircraftMoveData GetAdvancedEnemyMove(int generation, Aircraft aircraft)
    {
      if (aircraft != null && _advancedEnemyMoveIndex.ContainsKey(generation))
      {
        Dictionary<Aircraft, AircraftMoveData> gen = _advancedEnemyMoveIndex[generation];
        if (gen.ContainsKey(aircraft))
        {
          return gen[aircraft];
        }
      }
      return this.GetEnemyMove(generation, aircraft);
    }

    private void AddToAdvancedEnemyMoveIndex(int generation, Aircraft aircraft, AircraftMoveData move)
    {
      if (_advancedEnemyMoveIndex.ContainsKey(generation))
      {
        Dictionary<Aircraft, AircraftMoveData> gen = _advancedEnemyMoveIndex[generation];
        if (gen.ContainsKey(aircraft))
        {
          gen[aircraft] = move;
        }
        else
        {
          gen.Add(aircraft, move);
        }
      }
      else
      {
        _advancedEnemyMoveIndex.Add(generation, new Dictionary<Aircraft, AircraftMoveData>());
        AddToAdvancedEnemyMoveIndex(generation, aircraft, move);
      }
    }


    /// <summary>
    /// Writes threats, strategy and a fresh input queue into the given index, and may change the
    /// aircraft's target.
    /// </summary>
    void DecideAircraftStrategy(Aircraft aircraft, Dictionary<Aircraft, AircraftAIData> index)
    {
      AIPlayerPersonality personality = GetPersonalityFromAircraft(aircraft);
      // Figure out what strategy we should be running on
      // If we're dead, don't do anything
      if (aircraft.info.isDestroyed)
      {
        // Destroyed aircraft get no threats and the Dead strategy; their queue still comes from
        // the default move set, so a first input exists.
        GetDataForAircraft(aircraft, index)._threats = new List<Aircraft>();
        GetDataForAircraft(aircraft, index)._strategy = AIStrategy.Dead;
        GetDataForAircraft(aircraft, index)._unprocessedData = new UnprocessedAircraftMoveData(aircraft, personality.DefaultMoveSet);
      }
      else
      {
        List<Aircraft> threats = personality.ThreatCollector.CollectThreats(aircraft);
        GetDataForAircraft(aircraft, index)._threats = threats;

        // Figure out our current target, in case we need it for strategy or heuristic
        Aircraft currentTarget = personality.TargetDecider.GetTarget(aircraft);
        // A null result leaves the previously set target in place.
        if (currentTarget != null)
        {
          aircraft.SetMyTarget(currentTarget);
        }

        // If we're not dead and don't have controls set, we need to do some strategy things
        Queue<AIStrategyDecision> decisions = personality.StrategyQueue;
        // Set a fallback strategy
        GetDataForAircraft(aircraft, index)._strategy = personality.FallbackStrategy;
        // Decisions are tried in queue order, and the first one that returns true sets the
        // strategy. One that throws is skipped just like one that returns false, and the fallback
        // stays if none succeeds.
        while (decisions.Count > 0)
        {
          AIStrategyDecision decision = decisions.Dequeue();
          try
          {
            if (decision.DoStrategy(aircraft, currentTarget, threats))
            {
              GetDataForAircraft(aircraft, index)._strategy = decision.Strategy;
              break;
            }
          }
          catch (Exception)
          {
          }
        }
        // The queue is rebuilt from the personality's default move set.
        GetDataForAircraft(aircraft, index)._unprocessedData = GetBaseDataForAIGoal(GetStrategyForAircraft(aircraft, index), aircraft);
      }
    }

    /// <summary>
    /// Takes the next input set off the aircraft's queue and grows one tree from it. Cheating uses
    /// a one-step horizon; otherwise the horizon is the smaller of the global depth and the move
    /// set's depth.
    /// </summary>
    void ProcessOneAircraftMove(Aircraft aircraft, Aircraft target, List<Aircraft> threats, bool isCheating, Dictionary<Aircraft, AircraftAIData> index)
    {

      UnprocessedAircraftMoveData goalSet = GetDataForAircraft(aircraft, index)._unprocessedData;

      UnprocessedAircraftMoveData.MoveInputsSet goal = goalSet.GetNextPrimaryMove();
      int stepsToPredict = isCheating ? 1 : Mathf.Min(_globalAISettings._maxPredictionDepth, goalSet._projectionDepth);

      // The secondary and tertiary lists are copied, so the recursion works on lists of its own.
      ProcessOneAircraftMoveGeneration(
        stepsToPredict,
        0,
        goal._initialMove,
        new List<Vector2>(goal._secondaryMoves),
        new List<Vector2>(goal._tertiaryMoves),
        null,
        aircraft, target, threats,
        index);
    }

    /// <summary>
    /// Simulates one step, adds it to the master index at its generation, links it under its parent
    /// and scores it, then recurses for each input in nextMoves. Generation 1 uses the secondary
    /// inputs and every deeper level uses the tertiary ones. For example, depth 3 with 3 secondary
    /// and 3 tertiary inputs gives 1 + 3 + 9 = 13 nodes.
    /// </summary>
    void ProcessOneAircraftMoveGeneration(int stepsToPredict, int generation, Vector2 input, List<Vector2> nextMoves, List<Vector2> tertiaryMoves, AircraftMoveData lastFriendlyStep, Aircraft aircraft, Aircraft target, List<Aircraft> threats, Dictionary<Aircraft, AircraftAIData> index)
    {
      AircraftMoveData nextStep;
      if (lastFriendlyStep == null)
      {
        nextStep = PredictAircraftMoves(aircraft, input);
      }
      else
      {
        // Children continue from the parent's final predicted state, not from the aircraft's live
        // state.
        nextStep = PredictAircraftMoves(lastFriendlyStep.predictedStates[lastFriendlyStep.predictedStates.Length - 1], aircraft, input);
      }
      this.AddToMasterMoveIndex(generation, aircraft, nextStep);

      if (lastFriendlyStep != null)
      {
        lastFriendlyStep.children.Add(nextStep);
      }

      // A scoring failure is shown in _status, but the node stays in the tree and in the index.
      try
      {
        ScoreMoveUsingHeuristics(generation, nextStep, aircraft, target, threats, index);
      }
      catch (Exception e)
      {
        _status = "Error: " + e.Message;
      }
      // do another generation of predictions
      if (generation == stepsToPredict - 1)
      {
        // Apart from an empty input list, this depth check is the only thing that ends the
        // recursion, so stepsToPredict has to be at least 1.
        nextStep.isTerminalMove = true;
      }
      if (!nextStep.isTerminalMove)
      {
        foreach (Vector2 nextInput in nextMoves)
        {
          // tertiaryMoves is passed as both lists, so every level past the second branches on the
          // same tertiary inputs.
          ProcessOneAircraftMoveGeneration(stepsToPredict, generation + 1, nextInput, tertiaryMoves, tertiaryMoves, nextStep, aircraft, target, threats, index);
        }
      }
    }

    /// <summary>
    /// Appends the node; a missing generation or aircraft list is created first, and the call then
    /// repeats once.
    /// </summary>
    private void AddToMasterMoveIndex(int generation, Aircraft aircraft, AircraftMoveData move)
    {
      if (_masterMoveIndex.ContainsKey(generation))
      {
        Dictionary<Aircraft, List<AircraftMoveData>> gen0 = _masterMoveIndex[generation];
        if (gen0.ContainsKey(aircraft))
        {
          gen0[aircraft].Add(move);
        }
        else
        {
          gen0.Add(aircraft, new List<AircraftMoveData>());
          this.AddToMasterMoveIndex(generation, aircraft, move);
        }
      }
      else
      {
        _masterMoveIndex.Add(generation, new Dictionary<Aircraft, List<AircraftMoveData>>());
        this.AddToMasterMoveIndex(generation, aircraft, move);
      }
    }

    /// <summary>
    /// Heuristics come from the personality for the aircraft's strategy. The target's predicted
    /// move is looked up at the same generation, from the advanced index for Hard aircraft. Each
    /// heuristic runs in turn, and one that throws is skipped so the rest still apply.
    /// </summary>
    void ScoreMoveUsingHeuristics(int generation, AircraftMoveData move, Aircraft aircraft, Aircraft target, List<Aircraft> threats, Dictionary<Aircraft, AircraftAIData> index)
    {
      Queue<AIHeuristic> heuristics = GetPersonalityFromAircraft(aircraft).GetHeuristicsForStrategy(GetStrategyForAircraft(aircraft, index));
      // enemyMove is null when there is no target or no prediction for it.
      AircraftMoveData enemyMove = GetDifficulty(aircraft) == AIDifficulty.Hard ? GetAdvancedEnemyMove(generation, target) : GetEnemyMove(generation, target);
      while (heuristics.Count > 0)
      {
        AIHeuristic heuristic = heuristics.Dequeue();
        try
        {
          heuristic.ApplyHeuristicToMove(move, generation, aircraft, target, threats, enemyMove);
        }
        catch (Exception)
        {
        }
      }
      if (_globalAISettings._fireGunsEveryMove)
      {
        move.isFiring = true;
      }
      if (GetStrategyForAircraft(aircraft) == AIStrategy.Escape)
      {
        move.tryEscape = true;
      }
    }

    #region Legacy Step-wise compute
    /// <summary>
    /// Simulates from the aircraft's current sim states.
    /// </summary>
    AircraftMoveData PredictAircraftMoves(Aircraft planeToControl, ControlInputs myPredictedControlInputs)
    {
      return PredictAircraftMoves(planeToControl._simStates, planeToControl, myPredictedControlInputs);
    }

    /// <summary>
    /// Simulates one turn of frames from the given state with fixed controls, and wraps the path in
    /// a node with a starting score of 0.1 and a zero input.
    /// </summary>
    AircraftMoveData PredictAircraftMoves(AircraftGameplayStates myCurrentStates, Aircraft planeToControl, ControlInputs myPredictedControlInputs)
    {
      // When the global setting is on, escaping aircraft with unhealthy engines fly at half
      // throttle; the strategy here is read from the bot-side index.
      if (_globalAISettings._escapingPlanesWithDamagedEnginesCutThrottle && GetStrategyForAircraft(planeToControl) == AIStrategy.Escape && !planeToControl.EnginesAreHealthy())
      {
        myPredictedControlInputs.Throttle = 0.5f;
      }
      int framesPerTurn = ScrambleEngineManager.Get_SimFramesPerTurn();
      AircraftGameplayStates[] myMovePath =
        planeToControl.PredictGameplayStates(myCurrentStates,
        framesPerTurn,
        myPredictedControlInputs);
      return new AircraftMoveData()
      {
        aircraft = planeToControl,
        predictedStates = myMovePath,
        heuristicScore = 0.1f,
        input = Vector2.zero
      };
    }
    /// <summary>
    /// The 2D input is converted to three-axis controls and stored on the node, so refinement can
    /// read it back from the sorted nodes.
    /// </summary>
    AircraftMoveData PredictAircraftMoves(AircraftGameplayStates myCurrentStates, Aircraft planeToControl, Vector2 input)
    {
      ControlInputs myPredictedControlInputs = planeToControl.ConvertTurnClimbToThreeAxis(input);
      AircraftMoveData moveData = PredictAircraftMoves(myCurrentStates, planeToControl, myPredictedControlInputs); ;
      moveData.input = input;
      return moveData;
    }
    AircraftMoveData PredictAircraftMoves(Aircraft planeToControl, Vector2 input)
    {
      // convert the inputs
      return PredictAircraftMoves(planeToControl._simStates, planeToControl, input);
    }
    #endregion

    /// <summary>
    /// Builds a fresh queue from the personality's default move set.
    /// </summary>
    UnprocessedAircraftMoveData GetBaseDataForAIGoal(AIStrategy strategy, Aircraft aircraft)
    {

      AIMoveSet moveSet = GetPersonalityFromAircraft(aircraft).DefaultMoveSet;
      return new UnprocessedAircraftMoveData(aircraft, moveSet);
    }
    #endregion Planning Phase


    /// <summary>
    /// Polls once per frame until the thread ends, then clears the flag, logs stats and sets the
    /// status, all on the main thread.
    /// </summary>
    IEnumerator WaitForThread(Thread aiProcess)
    {
      while (aiProcess.IsAlive)
      {
        yield return null;
      }

      _calculatingAllBots = false;
      this.DumpAIStats();
      this._status = "Initial AI Thread Complete";
    }

    /// <summary>
    /// After the thread ends, completion is held further while the debug UI is active, so the
    /// cheating pass reads as done only once that UI is hidden.
    /// </summary>
    IEnumerator WaitForCheating(Thread aiProcess)
    {
      while (aiProcess.IsAlive)
      {
        yield return null;
      }

      while (_debugUI.gameObject.activeInHierarchy)
      {
        yield return null;
      }

      _calculatingCheaters = false;
    }

    /// <summary>
    /// Hiding the UI this way also releases a WaitForCheating that is holding.
    /// </summary>
    public void ToggleDebugUI()
    {
      _debugUI.gameObject.SetActive(!_debugUI.gameObject.activeInHierarchy);
    }


    /// <summary>
    /// Elapsed time is measured when the planning thread is seen to be finished, so it includes up
    /// to one frame of polling delay. Generations are read by index from 0 to Count-1, matching how
    /// the recursion creates them one level at a time.
    /// </summary>
    void DumpAIStats()
    {
      // The turn index is shown one-based.
      string message = "AI Step Info [Turn " + (SimulationMaster.CurrentTurnIndex + 1) + "]\n";
      message += "Frame process time: " + System.TimeSpan.FromTicks(System.DateTime.UtcNow.Ticks - _startProcessingTicks).TotalMilliseconds + " ms" + "\n";
      // GC.GetTotalMemory counts managed heap bytes, and dividing by 1048576 gives megabytes.
      float usedMemory = System.GC.GetTotalMemory(false) / 1048576.0f;
      message += "RAM: " + usedMemory.ToString("#.0") + " MB" + "\n";
      int gens = _masterMoveIndex.Count;
      message += "Generation Count: " + gens + "\n";
      if (_masterMoveIndex.Count > 0)
      {
        int allNodes = 0;
        for (int i = 0; i < gens; i++)
        {
          if (_masterMoveIndex.ContainsKey(i))
          {
            int count = GetNodeCount(_masterMoveIndex[i]);
            allNodes += count;
            message += "Generation " + i + " node count: " + count + "\n";
          }
        }
        message += "Total node Count: " + allNodes + "\n";
      }
      Debug.Log(message);
    }
  }
}
