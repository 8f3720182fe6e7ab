/*
 * Central FMOD audio controller: one instance, set in Awake, backs the static helpers the rest of
 * the game calls. Each frame it drives the global pause parameter from the airspace mode and match
 * state. Outside live play, it also binds a fixed pool of fizzle emitters to nearby projectiles.
 * It pools one-shot sound controllers, moving them between live and dormant lists, and asks live
 * ones to replay when a looping history scrub passes their start frame. UI sounds are played by
 * mapping an enum to event paths set in the inspector.
 */
using UnityEngine;
using System.Collections.Generic;
using FMODUnity;

namespace CyreNor
{
	public class FmodMasterController : MonoBehaviour
	{
		/// <summary>
		/// Returns the instance kept by Awake, which is null until an instance has woken.
		/// </summary>
		public static FmodMasterController Instance()
		{
			return _instance;
		}

		public static void SetMasterVolume(float volume)
		{
			FMODUnity.RuntimeManager.StudioSystem.setParameterByName("MasterVolume", volume);
		}

		/// <summary>
		/// Every static helper below dereferences this field, so an instance must have run Awake
		/// first.
		/// </summary>
		protected static FmodMasterController _instance;
		/// <summary>
		/// When true, Update pushes PauseOverride straight to the pause parameter and skips the
		/// mode-based choice.
		/// </summary>
		public bool UsePauseReviewOverride = false;

		[Range(0, 1)]
		public float PauseOverride = 0;
		public string PauseParameterName = "Pause";

		[Range(0, 1)]
		public float ThrottleEngineSoundWeight = 0.85f;

		[Range(1, 2)]
		public float AirspeedRatioForMaxSound = 1.3f;

		public bool _updateEnginesEveryFrame = false;
		public static float RandomNoiseThreshold { get { return _instance._randomEngineThreshold; } }
		public static bool UpdateEnginesEveryFrame { get { return _instance._updateEnginesEveryFrame; } }
		public float _randomEngineThreshold = 0.05f;

		public bool _useSizzlers;

		[SerializeField]
		protected List<FMODUnity.StudioEventEmitter> _fizzleEmitters;
		/// <summary>
		/// Built in Awake with one entry per serialized emitter, so the number of simultaneous
		/// fizzles equals the length of _fizzleEmitters.
		/// </summary>
		protected List<FizzleObject> _fizzleObjects;
		/// <summary>
		/// Compared as a squared distance in Update, so 20 becomes 400.
		/// </summary>
		public float FizzleRecycleDistance = 20f;
		/// <summary>
		/// Pool of one-shot controllers: live ones may replay on scrub, and dormant ones wait for
		/// GenerateNewSound to reuse them.
		/// </summary>
		private List<FmodOneShotController> _liveControllers = new List<FmodOneShotController>();
		private List<FmodOneShotController> _dormantControllers = new List<FmodOneShotController>();

		public FmodListenerController MasterListener;
		private Dictionary<int, OneshotSoundDefinition> _oneShotSoundLibrary;
		private int _nextID = 0;

		/// <summary>
		/// Frame from the previous ScrubToFrame call, passed to controllers so they can tell
		/// whether playback jumped into a sound's range.
		/// </summary>
		private int _lastScrubbedFrame = 0;

		[Header("UI Sounds")]
		[SerializeField][FMODUnity.EventRef] private string mouseOverSoundPath = "event:/UI/UI_MouseOver";
		[SerializeField][FMODUnity.EventRef] private string selectSoundPath = "event:/UI/UI_MouseOver";
		[SerializeField][FMODUnity.EventRef] private string confirmSoundPath = "event:/UI/UI_MouseOver";
		[SerializeField][FMODUnity.EventRef] private string cancelSoundPath = "event:/UI/UI_MouseOver";


		void Awake()
		{
			// A second controller destroys its own GameObject and skips pool setup, leaving the
			// first as the instance.
			if (_instance != null)
			{
				// Object already instantiated
				Destroy(gameObject);
			}
			else
			{
				_instance = this;

				_oneShotSoundLibrary = new Dictionary<int, OneshotSoundDefinition>();
				_fizzleObjects = new List<FizzleObject>(_fizzleEmitters.Count);
				for (int f = 0; f < _fizzleEmitters.Count; f++)
				{
					FizzleObject fizz = new FizzleObject() { FizzleEventEmitter = _fizzleEmitters[f] };
					_fizzleObjects.Add(fizz);
				}
			}
		}

		void SetPlayGlobal()
		{
			FMODUnity.RuntimeManager.StudioSystem.setParameterByName(PauseParameterName, 1);
		}

		void SetPauseGlobal()
		{
			FMODUnity.RuntimeManager.StudioSystem.setParameterByName(PauseParameterName, 0);
		}

		/// <summary>
		/// Throttle part is throttle times the weight: 0.8 throttle at weight 0.85 gives 0.68, plus
		/// (1 - 0.85) times the airspeed component, which is the ratio above 1 divided by
		/// (AirspeedRatioForMaxSound - 1).
		/// </summary>
		public static float EngineLoadVsThrottleAirspeedRatio(float throttle, float AirspeedRatio)
		{
			// With weight 0.85 and AirspeedRatioForMaxSound 1.3, an airspeed ratio of 1.15 gives
			// 0.15 / 0.3 = 0.5, and 0.5 times 0.15 is 0.075, so throttle 0.8 yields 0.68 + 0.075 =
			// 0.755.
			float throttleComponent = throttle * _instance.ThrottleEngineSoundWeight;
			float invWeight = 1 - _instance.ThrottleEngineSoundWeight;
			// Ratios at or below 1 clamp to no airspeed contribution. Ratios above
			// AirspeedRatioForMaxSound are not capped, so 1.6 gives 0.6 / 0.3 = 2 and the total
			// can exceed 1.
			float lowNudgedRatio = Mathf.Clamp(AirspeedRatio - 1, 0, AirspeedRatio);
			float maxRange = (_instance.AirspeedRatioForMaxSound - 1);
			float airspeedComponent = lowNudgedRatio / maxRange;
			float airspeedFactorComponent = invWeight * airspeedComponent;

			return (throttleComponent + airspeedFactorComponent);
		}

		void Update()
		{
			// True in any non-Live mode while HistoryScrubber.IsScrubbing is false; this alone,
			// with _useSizzlers, gates the fizzle pass below.
			bool scrubbing = (Airspace.GetMode() != AirspaceMode.Live && !HistoryScrubber.IsScrubbing);

			if (UsePauseReviewOverride)
			{
				FMODUnity.RuntimeManager.StudioSystem.setParameterByName(PauseParameterName, PauseOverride);
			}
			else
			{


				// Starts at 0, and modes without a case here, such as Inactive and
				// MultiplayerDeployment, keep that value.
				float targetValue = 0;
				switch (Airspace.GetMode())
				{
					case AirspaceMode.Live:
						if (ScrambleEngineManager.ActiveGameplayManager != null && ScrambleEngineManager.ActiveGameplayManager is MatchManager)
						{
							// In a live match this is 0 only once the match is in Simulation and
							// the AI manager reports every bot calculated. Other match states, or
							// no MatchManager at all, send 1.
							if ((ScrambleEngineManager.ActiveGameplayManager as MatchManager).MatchState == MatchState.Simulation && ScrambleEngineManager.AIManager.AllBotsCalculated)
							{
								targetValue = 0;
							}
							else
							{
								targetValue = 1;
							}

						}
						else
						{
							targetValue = 1;
						}
						break;
					case AirspaceMode.Preview:
					case AirspaceMode.Observe:
					case AirspaceMode.Edit:
						targetValue = 1;
						break;
					case AirspaceMode.Review:
						// Review sends 0 while the history loops with the engine unpaused, and 1
						// otherwise.
						if (HistoryScrubber.IsLooping && !ScrambleEngineManager.IsPaused)
						{
							targetValue = 0;
						}
						else
						{
							targetValue = 1;
						}
						break;
				}

				FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Pause", targetValue);
			}

			if (_useSizzlers && scrubbing)
			{
				// distance-based update of fizzle positions
				Vector3 masterPosition = MasterListener.transform.position;
				// Squared so each distance test can use sqrMagnitude without a square root.
				float recycleDistance = (FizzleRecycleDistance * FizzleRecycleDistance);
				int unassignedFizzles = 0;

				for (int i = 0; i < _fizzleObjects.Count; i++)
				{
					FizzleObject f = _fizzleObjects[i];
					// First pass: a bound fizzle follows its bullet while the bullet stays in
					// range. Once out of range it is stopped, unbound and counted as free, and so
					// is any fizzle that had no bullet.
					if (f.BulletReference != null)
					{

						Vector3 soundPosition = f.BulletReference.transform.position;
						Vector3 displacement = MasterListener.transform.position - soundPosition;
						if (displacement.sqrMagnitude < recycleDistance)
						{
							f.UpdatePosition();
						}
						else
						{
							f.BulletReference = null;
							f.FizzleEventEmitter.Stop();
							// Stores f back at index i, so the change holds whether FizzleObject
							// is a struct or a class.
							_fizzleObjects[i] = f;
							unassignedFizzles++;
						}
					}
					else
					{
						unassignedFizzles++;
					}
				}

				// Runs only with free fizzles: each in-range projectile not already bound gets
				// one. The scan stops as soon as the free count reaches zero, so extra projectiles
				// stay silent.
				if (unassignedFizzles > 0)
				{
					// Get all the bullets in range
					// If any are not already tied to a fizzle, grab an empty fizzle and tie it to that
					// Otherwise, toss it

					List<LiveProjectile> liveProjectiles = ProjectileMaster.Instance.LiveObjects;
					for (int i = 0; i < liveProjectiles.Count; i++)
					{
						LiveProjectile lb = liveProjectiles[i];
						if ((lb.transform.position - masterPosition).sqrMagnitude < recycleDistance)
						{
							bool needsNewFizzle = true;
							// Linear search of the fizzle pool for each projectile, so the cost
							// grows with pool size times projectile count.
							foreach (FizzleObject fo in _fizzleObjects)
							{
								if (fo.BulletReference == lb)
								{
									needsNewFizzle = false;
									break;
								}
							}

							if (needsNewFizzle)
							{
								AssignFizzler(lb);
								unassignedFizzles--;
							}
						}

						if (unassignedFizzles < 1)
						{
							break;
						}

					}

				}
			}

		}

		/// <summary>
		/// Binds the first unbound fizzle, moves it to the bullet and starts its emitter. With no
		/// fizzle free, the call does nothing.
		/// </summary>
		void AssignFizzler(LiveProjectile bulletReference)
		{
			for (int i = 0; i < _fizzleObjects.Count; i++)
			{
				FizzleObject f = _fizzleObjects[i];
				if (f.BulletReference == null)
				{
					f.BulletReference = bulletReference;
					f.UpdatePosition();
					f.FizzleEventEmitter.Play();
					_fizzleObjects[i] = f;
					break;
				}
			}
		}

		public static void SetAirspaceMode(AirspaceMode mode)
		{
			// Entering Live retires finished one-shots to the dormant pool so they can be reused.
			if (mode == AirspaceMode.Live)
			{
				_instance.SortOneShotEmitters();
			}
		}

		public void SortOneShotEmitters()
		{
			int currentFrame = SimulationMaster.CurrentSimFrame_Absolute;
			// Walks backwards so RemoveAt does not shift unvisited items. At frame 500, a sound
			// ending at 499 moves to dormant, while one ending at 500 stays live.
			for (int i = _liveControllers.Count - 1; i > -1; i--)
			{
				FmodOneShotController f = _liveControllers[i];
				if (f._definition.EndFrameInSim < currentFrame)
				{
					_liveControllers.RemoveAt(i);
					_dormantControllers.Add(f);
				}
			}
		}

		// loop around calling this for active sounds to play sounds when the logger resets a loop
		public static void ScrubToFrame(int simFrameIndex, bool looping)
		{
			// Only looping scrubs ask controllers to replay. The frame is recorded either way, so
			// the next call compares against the true previous frame.
			if (looping)
			{
				foreach (FmodOneShotController controller in _instance._liveControllers)
				{
					controller.TryPlayThisFrame(simFrameIndex, _instance._lastScrubbedFrame);
				}
			}

			_instance._lastScrubbedFrame = simFrameIndex;

		}

		public static void GenerateSound(OneshotSoundSchema schema, Vector3 position)
		{
			_instance.GenerateNewSound(schema, position);
		}

		public static void GenerateSound(OneshotSoundSchema schema, Vector3 position, float explosionSize, float explosionIntensity)
		{
			_instance.GenerateNewSound(schema, position, explosionSize, explosionIntensity);
		}

		private void GenerateNewSound(OneshotSoundSchema schema, Vector3 position, float explosionSize = 1f, float explosionIntensity = 1f)
		{
			int timeLength = 0;
			// The definition is keyed by the current counter value, and the counter is then
			// advanced for the next sound.
			int soundID = _nextID;
			_nextID++;

			FMOD.Studio.EventDescription engineDescription = FMODUnity.RuntimeManager.GetEventDescription(schema.SoundPath);
			// getLength reports milliseconds: 2510 ms becomes 2.51 s, and with a 0.02 s physics
			// timestep 125.5 rounds up to 126 frames.
			engineDescription.getLength(out timeLength);

			float duration = (float)timeLength / 1000f;
			int frameDuration = Mathf.CeilToInt(duration / FlightModel.Instance().PhysicsTimestep);

			float startTimeInSim = SimulationMaster.CurrentSimTime;
			int startFrameInSim = SimulationMaster.CurrentSimFrame_Absolute;

			OneshotSoundDefinition definition = new OneshotSoundDefinition()
			{
				StartTimeInSim = startTimeInSim,
				StartFrameInSim = startFrameInSim,
				EndTimeInSim = (startTimeInSim + duration),
				EndFrameInSim = (startFrameInSim + frameDuration),
				Position = position,
				Schema = schema,

				ExplosionIntensity = explosionIntensity,
				ExplosionSize = explosionSize
			};

			FmodOneShotController sound = null;

			_oneShotSoundLibrary.Add(soundID, definition);

			// Recycling check
			int availableSoundIndex = (_dormantControllers.Count - 1);
			// Reuses the last dormant controller when one exists; otherwise it instantiates the
			// prefab at the given position as a child of this object.
			if (availableSoundIndex > -1)
			{
				sound = _dormantControllers[availableSoundIndex];
				_dormantControllers.RemoveAt(availableSoundIndex);
			}
			else
			{
				sound = GameObject.Instantiate(PrefabLibrary.Instance().OneShotSoundPrefab(), position, Quaternion.identity, transform);
			}

			// Initializing starts playback at once, and the controller joins the live list that
			// ScrubToFrame and SortOneShotEmitters walk.
			sound.InitializeToDefinition(soundID, definition);
			_liveControllers.Add(sound);
			return;
		}

		public static void PlayOneShotUISound(UISoundType soundType)
		{ //possible but unlikely it could return an empty string - OK for that to be silent
			// UISoundType.None maps to an empty path, so it plays nothing rather than failing.
			string soundPath = ParseSoundType(soundType);
			if (!string.IsNullOrEmpty(soundPath))
			{
				RuntimeManager.PlayOneShot(soundPath);
			}
		}

		static string ParseSoundType(UISoundType soundType)
		{
			string soundPath = "";
			switch (soundType)
			{
				case UISoundType.None: soundPath = ""; break;
				case UISoundType.MouseOver: soundPath = _instance.mouseOverSoundPath; break;
				case UISoundType.ButtonClick: soundPath = _instance.selectSoundPath; break;
				case UISoundType.ButtonConfirm: soundPath = _instance.confirmSoundPath; break;
				case UISoundType.ButtonCancel: soundPath = _instance.cancelSoundPath; break;
				// Values outside the enum's five members throw instead of returning a path.
				default:
					throw new System.Exception("Invalid sound type");
			}

			return soundPath;
		}

		public enum UISoundType
		{
			None,
			MouseOver,
			ButtonClick,
			ButtonConfirm,
			ButtonCancel
		}
	}
}
