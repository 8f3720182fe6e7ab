/*
 * A pilot browsing panel with four tabs: traits, stats, career and match history. Each tab button
 * is paired with a display object. Switching tabs greys the previous button, whitens the new one,
 * hides the previous display and rebuilds the new display from the current squadron or the
 * campaign's match history. Every time the panel is enabled it opens on the traits tab.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CyreNor
{
    public class CampaignPilotBrowsing : MonoBehaviour
    {
        [SerializeField] private Button _traitsTabButton;
        [SerializeField] private Button _statsTabButton;
        [SerializeField] private Button _careerTabButton;
        [SerializeField] private Button _matchHistoryTabButton;

        [SerializeField] private GameObject _pilotTraitsDisplay;
        [SerializeField] private GameObject _pilotStatsDisplay;
        [SerializeField] private GameObject _pilotCareerDisplay;
        [SerializeField] private GameObject _matchHistoryDisplay;

        /// <summary>
        /// Null until the first tab is shown, which is why the highlight and hide steps check for
        /// null.
        /// </summary>
        private Button _activeTab;
        private GameObject _activeDisplay;

        [SerializeField] private GameObject _traitEntryPrefab;
        [SerializeField] private Transform _pilotTraitsDisplayContainer;
        [SerializeField] private Image _traitImagePrefab;
        
        [SerializeField] private GameObject _statsEntryPrefab;
        [SerializeField] private Transform _pilotStatsDisplayContainer;

        [SerializeField] private GameObject _careerEntryPrefab;
        [SerializeField] private Transform _pilotCareerDisplayContainer;

        [SerializeField] private GameObject _matchHistoryEntryPrefab;
        [SerializeField] private Transform _matchHistoryDisplayContainer;

        /// <summary>
        /// Shown and filled when a match history entry is clicked.
        /// </summary>
        [SerializeField] private CampaignBattleReport _battleReport;

        public void Start()
        {
            // Listeners are added once here. Because OnEnable runs first, the first traits view is
            // built before these exist.
            _traitsTabButton.onClick.AddListener(ShowTraits);
            _statsTabButton.onClick.AddListener(ShowStats);
            _careerTabButton.onClick.AddListener(ShowCareer);
            _matchHistoryTabButton.onClick.AddListener(ShowMatchHistory);
        }

        public void OnEnable()
        {
            // Rebuilds on every enable, so reopening the panel shows current data on the traits
            // tab.
            ShowTraits();
        }

        private void ShowTraits()
        {
            UnhighlightTab(_activeTab);
            _activeTab = _traitsTabButton;
            HighlightTab(_activeTab);

            // Hides only the previously shown display; `.gameObject` on a GameObject returns
            // itself.
            if (_activeDisplay != null) _activeDisplay.gameObject.SetActive(false);
            _activeDisplay = _pilotTraitsDisplay;
            _pilotTraitsDisplay.gameObject.SetActive(true);

            FillTraitsInfo();
        }

        private void ShowStats()
        {
            UnhighlightTab(_activeTab);
            _activeTab = _statsTabButton;
            HighlightTab(_activeTab);

            if (_activeDisplay != null) _activeDisplay.gameObject.SetActive(false);
            _pilotStatsDisplay.gameObject.SetActive(true);
            _activeDisplay = _pilotStatsDisplay;

            FillStatsInfo();
        }

        private void ShowCareer()
        {
            UnhighlightTab(_activeTab);
            _activeTab = _careerTabButton;
            HighlightTab(_activeTab);

            if (_activeDisplay != null) _activeDisplay.gameObject.SetActive(false);
            _pilotCareerDisplay.gameObject.SetActive(true);
            _activeDisplay = _pilotCareerDisplay;

            FillCareerInfo();
        }

        private void ShowMatchHistory()
        {
            UnhighlightTab(_activeTab);
            _activeTab = _matchHistoryTabButton;
            HighlightTab(_activeTab);

            if (_activeDisplay != null) _activeDisplay.gameObject.SetActive(false);
            _matchHistoryDisplay.gameObject.SetActive(true);
            _activeDisplay = _matchHistoryDisplay;

            FillMatchHistoryInfo();
        }

        private void UnhighlightTab(Button activeTab)
        {
            // Grey marks an inactive tab and white marks the active one; both methods accept null.
            if (activeTab != null) activeTab.image.color = Color.grey;
        }

        private void HighlightTab(Button activeTab)
        {
            if (activeTab != null) activeTab.image.color = Color.white;
        }

        private void FillTraitsInfo() 
        {
            // Destroy is deferred until the end of the frame, so `childCount` and the indices stay
            // stable while the loop runs.
            for( int i = 0; i < _pilotTraitsDisplayContainer.childCount; i++ )
                Destroy(_pilotTraitsDisplayContainer.GetChild(i).gameObject);

            List<CampaignPilotToken> pilots = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList();
            foreach (var pilot in pilots)
            {
                var pilotTraits = pilot._associatedPilot.Traits;
                // Child 0 of the entry prefab must hold the name text; the trait icons are
                // appended after it as extra children.
                GameObject newEntry = Instantiate(_traitEntryPrefab, _pilotTraitsDisplayContainer);
                newEntry.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = pilot._associatedPilot.Name;
                foreach ( var trait in pilotTraits)
                {
                    var image = Instantiate(_traitImagePrefab, newEntry.transform);
                    image.sprite = trait.Icon;
                }
            }
        }

        private void FillStatsInfo()
        {
            for (int i = 0; i < _pilotStatsDisplayContainer.childCount; i++)
                Destroy(_pilotStatsDisplayContainer.GetChild(i).gameObject);

            List<CampaignPilotToken> pilots = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList();
            foreach (var pilot in pilots)
            {
                // Children 0 to 5 of the stats prefab must be name, rank, experience, stamina,
                // health and morale text, in that order.
                GameObject newEntry = Instantiate(_statsEntryPrefab, _pilotStatsDisplayContainer);
                newEntry.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = pilot._associatedPilot.Name;
                newEntry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = pilot._associatedPilot.Progression._decorations.GetRankName();
                newEntry.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = pilot._experiencePoints.ToString();
                newEntry.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = pilot._stamina.ToString();
                newEntry.transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = pilot._health.ToString();
                newEntry.transform.GetChild(5).GetComponent<TextMeshProUGUI>().text = pilot._morale.ToString();
            }
        }

        private void FillCareerInfo()
        {
            for (int i = 0; i < _pilotCareerDisplayContainer.childCount; i++)
                Destroy(_pilotCareerDisplayContainer.GetChild(i).gameObject);

            List<CampaignPilotToken> pilots = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList();
            foreach (var pilot in pilots)
            {
                // Children 0 to 7 of the career prefab are name, current state, kills, damage
                // dealt, damage received, distance, max speed and max Gs.
                GameObject newEntry = Instantiate(_careerEntryPrefab, _pilotCareerDisplayContainer);
                newEntry.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = pilot._associatedPilot.Name;
                newEntry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = pilot.state.ToString();
                var careerStats = pilot._associatedPilot.Stats;
                newEntry.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = careerStats.Kills.ToString();
                newEntry.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = careerStats.TotalDamageDealt.ToString();
                newEntry.transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = careerStats.TotalDamageReceived.ToString();
                newEntry.transform.GetChild(5).GetComponent<TextMeshProUGUI>().text = careerStats.TotalDistance.ToString();
                newEntry.transform.GetChild(6).GetComponent<TextMeshProUGUI>().text = careerStats.MaxSpeed.ToString();
                newEntry.transform.GetChild(7).GetComponent<TextMeshProUGUI>().text = careerStats.MaxGsSupported.ToString();
            }
        }

        private void FillMatchHistoryInfo()
        {
            for (int i = 0; i < _matchHistoryDisplayContainer.childCount; i++) Destroy(_matchHistoryDisplayContainer.GetChild(i).gameObject);

            // Holds the first entry built, which is the oldest match, since MatchHistory is
            // appended in play order.
            GameObject firstEntry = null;
            foreach( var match in PersistentSingleton<CampaignManager>.Instance.MatchHistory)
            {
                GameObject newEntry = Instantiate(_matchHistoryEntryPrefab, _matchHistoryDisplayContainer);

                if (firstEntry == null) firstEntry = newEntry;
                // Each entry's click opens the battle report with its own match. The foreach
                // variable is a fresh variable per iteration, so every lambda keeps its own match.
                newEntry.GetComponent<Button>().onClick.AddListener(() =>
                {
                    _battleReport.gameObject.SetActive(true);
                    _battleReport.FillBattleReportData( match.DogfightResult );
                });

                newEntry.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = PersistentSingleton<CampaignManager>.Instance.GetCampaignTimeFromTimestep( match.TimeStep );
                newEntry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = match.DogfightResult.WinningAirforce.ToString() + " win";
                newEntry.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = match.DogfightResult.PlayerSideCasualties.ToString() + " aircraft lost";
                // Counts pilots who lost at least 100 health, which the dogfight simulation sets
                // only for pilots who bail out.
                int pilotsKilled = match.DogfightResult.PilotBattleResults.BattleResultsList.Where(res => res.PilotLostHealth >= 100).Count();
                newEntry.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = pilotsKilled.ToString()+ " pilots lost";
            }

            // Clicking the first entry programmatically fills the report. With no history, the
            // report is hidden.
            if( firstEntry != null )
            {
                _battleReport.gameObject.SetActive(true);
                firstEntry.GetComponent<Button>().onClick.Invoke();
            }
            else
            {
                _battleReport.gameObject.SetActive(false);
            }
        }
    }
}
