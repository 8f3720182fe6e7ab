/*
 * Gates analytics on user consent and records custom match events through Unity Gaming Services.
 * Start waits for the services to initialise, then either shows a consent screen loaded from
 * Resources or, if consent was given earlier, starts data collection at once. The screen reports
 * the answer back through the static HandleConsentScreen, which goes to the stored instance. That
 * instance saves both flags in PlayerPrefs, removes the screen, starts collection on a yes and
 * resets UI focus. Static Event_ methods fill event subclasses whose write-only properties forward
 * each value to SetParameter, then record them.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class AnalyticsManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last manager to wake is the one used. HandleConsentScreen goes
        /// through it; the Event_ methods use the analytics singleton instead.
        /// </summary>
        private static AnalyticsManager _instance;
        /// <summary>
        /// Only set by AskForConsent. It stays null when Start skipped the screen, which is why
        /// HandleAskForConsentFeedback checks it before destroying anything.
        /// </summary>
        AnalyticsConsentScreen _consentScreen;

        // Saved data keys.
        const string HAS_BEEN_ASKED_CONSENT_KEY = "Analytics_HasBeenAskedConstent";
        /// <summary>
        /// Both flags are stored as int 1 or 0 under these exact strings. Changing a key makes
        /// earlier answers unreadable, so users would be asked again.
        /// </summary>
        const string HAS_GIVEN_CONSENT_KEY = "Analytics_HasGivenConstent";

        void Awake()
        {
            // HandleConsentScreen dereferences this field, so it must have run before the consent
            // screen calls back.
            _instance = this;
        }
        
        // Should the user be asked for concent.
        bool HasAskedConsent
        {
            get
            {
                // A missing key reads as false, so on a first launch Start opens the consent
                // screen.
                return (PlayerPrefs.HasKey(HAS_BEEN_ASKED_CONSENT_KEY) && PlayerPrefs.GetInt(HAS_BEEN_ASKED_CONSENT_KEY) == 1);
            }
            set
            {
                PlayerPrefs.SetInt(HAS_BEEN_ASKED_CONSENT_KEY, value ? 1 : 0);
                // Save writes the preference to disk now instead of waiting for Unity to save on
                // quit, so the answer survives an abrupt exit.
                PlayerPrefs.Save();
            }
        }

        // Has the user given concent.
        bool HasGivenConsent
        {
            get
            {
                return (PlayerPrefs.HasKey(HAS_GIVEN_CONSENT_KEY) && PlayerPrefs.GetInt(HAS_GIVEN_CONSENT_KEY) == 1);
            }
            set
            {
                PlayerPrefs.SetInt(HAS_GIVEN_CONSENT_KEY, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
                
        /// <summary>
        /// As async void, Start returns to Unity at the await, and the consent check runs only
        /// after InitializeAsync completes.
        /// </summary>
        async void Start()
        {
            await Unity.Services.Core.UnityServices.InitializeAsync();

            // Three outcomes: never asked opens the screen; asked and agreed starts collection;
            // asked and declined matches neither branch, so collection is never started.
            if (HasAskedConsent == false)
            {
                // Open analytics consent screen
                AskForConsent();
            }
            else if (HasGivenConsent == true)
            {
                // Start the analytics system.
                ConsentGiven();
            }
        }
        
        #region User Concent

        void AskForConsent()
        {
            // The prefab must sit in a Resources folder under this name. worldPositionStays false
            // keeps its local layout under this object.
            GameObject consentScreen = Instantiate(Resources.Load("AnalyticsConsentScreen") as GameObject, this.transform, false);
            consentScreen.SetActive(true);
            // If the prefab lacks AnalyticsConsentScreen this is null, and the later cleanup skips
            // the Destroy.
            _consentScreen = consentScreen.GetComponent<AnalyticsConsentScreen>();
        }

        public static void HandleConsentScreen(bool consentGiven)
        {
            // Throws NullReferenceException if no AnalyticsManager has run Awake.
            _instance.HandleAskForConsentFeedback(consentGiven);
        }
        
        void HandleAskForConsentFeedback(bool consentGiven)
        {
            // The asked flag becomes true whatever the answer, so a declined user is not shown the
            // screen again on later launches.
            HasAskedConsent = true;
            HasGivenConsent = consentGiven;

            if (_consentScreen != null)
            {
                // Clean up
                Destroy(_consentScreen.gameObject);
            }

            // A no only records the flag; nothing here starts or stops collection.
            if (consentGiven == true)
            {
                ConsentGiven();
            }

            // Restore UI navigation.
            UIFocusManager.SetSelectedUIObject(null);
            // Selection is cleared and then the controller selection is forced to refresh, since
            // focus may have been on the screen just destroyed.
            UIFocusManager.ForceControllerSelectionUpdate();
        }
        
        #endregion

        #region Analytics functionality

        /// <summary>
        /// Analytics consent has been given, tell unity analytics that it is allowed to gather information.
        /// </summary>
        void ConsentGiven()
        {
            // Services are already initialised on both paths. Start awaits InitializeAsync first,
            // and the consent screen only exists after that await.
            Unity.Services.Analytics.AnalyticsService.Instance.StartDataCollection();
        }

        #endregion

        #region Analytics Events

        public static void Event_InstantAction()
        {
            Debug.Log("AnalyticsManager :: Fire off Instant Action event.");

            // This event takes no parameters. Only this method calls Validate; the other events
            // are recorded without it.
            InstantActionEvent e = new InstantActionEvent();
            e.Validate();
            // Record the event
            Unity.Services.Analytics.AnalyticsService.Instance.RecordEvent(e);
        }

        public static void Event_MatchStart(bool isInstantAction, string scenarioName)
        {
            Debug.Log("AnalyticsManager :: record Match Start event.");

            // Object initialiser setters call SetParameter straight away, so both values are on
            // the event before RecordEvent.
            MatchStartEvent e = new MatchStartEvent() { IsInstantAction = isInstantAction, ScenarioName = scenarioName };
            // Record the event
            Unity.Services.Analytics.AnalyticsService.Instance.RecordEvent(e);
        }

        /// <summary>
        /// The 20 positional arguments map by name onto MatchEndEvent properties; callers must keep
        /// this exact order, since many adjacent ints are easy to swap.
        /// </summary>
        public static void Event_MatchEnd(bool isQuit, float matchScore, int turnCount, int defeatedEnemyPlanes, int damagedButSurvivedEnemies, int escapedEnemyPlanes, int deadEnemyPilots, int bailedEnemyPilots,
                                        int defeatedFreindlyPlanes, int damagedButSurvivedFriendlies, int escapedFriendlyPlanes, int deadFriendlyPilots, int bailedFriendlyPilots,
                                        int enemyCount, int friendlyCount, int totalMatchKills, int starRating, bool isTrainingMission, bool endMatchViaMenu, bool endMatchViaSummaryScreen)
        {
            Debug.Log("AnalyticsManager :: record Match End event.");

            // The initialiser lists the friendly fields in a different order from the arguments.
            // Each assignment matches by name, so order here does not matter.
            MatchEndEvent e = new MatchEndEvent()
            {
                // map params
                IsQuitMatch = isQuit,
                MatchScore = matchScore,
                MatchTurnCount = turnCount,

                DefeatedEnemyPlanes = defeatedEnemyPlanes,
                DamagedButSurvivedEnemies = damagedButSurvivedEnemies,
                EscapedEnemyPlanes = escapedEnemyPlanes,
                DeadEnemyPilots = deadEnemyPilots,
                BailedEnemyPilots = bailedEnemyPilots,

                DamagedButSurvivedFriendlies = damagedButSurvivedFriendlies,
                DefeatedFriendlyPlanes = defeatedFreindlyPlanes,
                EscapedFriendlyPlanes = escapedFriendlyPlanes,
                BailedFriendlyPilots = bailedFriendlyPilots,
                DeadFriendlyPilots = deadFriendlyPilots,

                TotalMatchKills = totalMatchKills,
                StarRating = starRating,
                EnemyCount = enemyCount,
                FriendlyCount = friendlyCount,
                IsTrainingMission = isTrainingMission,
                EndMatchViaMenu = endMatchViaMenu,
                EndMatchViaSummaryScreen = endMatchViaSummaryScreen
            };
            // Record the event
            Unity.Services.Analytics.AnalyticsService.Instance.RecordEvent(e);
        }

        #endregion
    }

    /// <summary>
    /// All details relating to a match starting, is it a mission or instant action and which scenario is it?
    /// </summary>
    public class MatchStartEvent : Unity.Services.Analytics.Event
    {
        /// <summary>
        /// The base constructor takes the event name under which the parameters are recorded.
        /// </summary>
        public MatchStartEvent() : base("MatchStart") { }

        // Match / scenario name
        public string ScenarioName
        {
            // Write-only: the property exists only to call SetParameter with a fixed key, and a
            // property never assigned adds no parameter.
            set { SetParameter("ScenarioName", value); }
        }

        // Is this instant action?
        public bool IsInstantAction
        {
            set { SetParameter("IsInstantAction", value); }
        }
    }

    /// <summary>
    /// All details relating to a match finishing.
    /// </summary>
    public class MatchEndEvent : Unity.Services.Analytics.Event
    {
        /// <summary>
        /// Every property below is write-only and forwards its value under a key equal to its own
        /// name.
        /// </summary>
        public MatchEndEvent() : base("MatchEnd") { }

        // Match end state
        public bool IsQuitMatch
        {
            set { SetParameter("IsQuitMatch", value); }
        }
        public int MatchTurnCount
        {
            set { SetParameter("MatchTurnCount", value); }
        }

        // Tally of enemies within the scenario 
        public float MatchScore
        {
            // A float, unlike the other tallies, so it goes through the float SetParameter
            // overload.
            set { SetParameter("MatchScore", value); }
        }
        public int DefeatedEnemyPlanes
        {
            set { SetParameter("DefeatedEnemyPlanes", value); }
        }
        public int DamagedButSurvivedEnemies
        {
            set { SetParameter("DamagedButSurvivedEnemies", value); }
        }
        public int EscapedEnemyPlanes
        {
            set { SetParameter("EscapedEnemyPlanes", value); }
        }
        public int DeadEnemyPilots
        {
            set { SetParameter("DeadEnemyPilots", value); }
        }
        public int BailedEnemyPilots
        {
            set { SetParameter("BailedEnemyPilots", value); }
        }

        // Tally of friendlies within the scenario 
        public int DamagedButSurvivedFriendlies
        {
            set { SetParameter("DamagedButSurvivedFriendlies", value); }
        }
        public int EscapedFriendlyPlanes
        {
            set { SetParameter("EscapedFriendlyPlanes", value); }
        }
        public int DefeatedFriendlyPlanes
        {
            set { SetParameter("DefeatedFriendlyPlanes", value); }
        }
        public int DeadFriendlyPilots
        {
            set { SetParameter("DeadFriendlyPilots", value); }
        }
        public int BailedFriendlyPilots
        {
            set { SetParameter("BailedFriendlyPilots", value); }
        }

        // Aggregate stats
        public int TotalMatchKills
        {
            set { SetParameter("TotalMatchKills", value); }
        }
        public int StarRating
        {
            set { SetParameter("StarRating", value); }
        }
        public int EnemyCount
        {
            set { SetParameter("EnemyCount", value); }
        }
        public int FriendlyCount
        {
            set { SetParameter("FriendlyCount", value); }
        }

        // Mission or IA
        public bool IsTrainingMission
        {
            set { SetParameter("IsTrainingMission", value); }
        }
        // If in a mission, was it ended from the mission completion screen or escape menu
        public bool EndMatchViaMenu
        {
            set { SetParameter("EndMatchViaMenu", value); }
        }
        public bool EndMatchViaSummaryScreen
        {
            set { SetParameter("EndMatchViaSummaryScreen", value); }
        }
    }

    public class InstantActionEvent : Unity.Services.Analytics.Event
    {
        /// <summary>
        /// The event name is lower camel case, unlike "MatchStart" and "MatchEnd"; it must be kept
        /// as is to stay the same recorded event.
        /// </summary>
        public InstantActionEvent() : base("instantAction") { }

        /// <summary>
        /// Post parameter validation.
        /// </summary>
        public override void Validate()
        {
            // Adds no checks of its own beyond the base validation.
            base.Validate();
        }
    }
}
