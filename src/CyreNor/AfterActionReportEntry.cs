/*
 * Fills one row of the after-action report for a single pilot, using a PilotBattleResult and the
 * pilot's stamina before and after the battle. Initialise is the only entry point. It first sets
 * the pilot and aircraft status icons from the pilot's in-play mode, then looks the pilot up in
 * the current squadron for portrait, name and flag. After that it spawns one icon per kill and per
 * damaged aircraft, recolours the stamina bar's segments and writes the stamina change and
 * ammunition text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace CyreNor{
    public class AfterActionReportEntry : MonoBehaviour{

        [SerializeField] Color _killIconColor = Color.red;
        [SerializeField] Color _damagedIconColor = Color.yellow;

        [SerializeField] Color _staminaLostTextColor = Color.red;
        [SerializeField] Color _unavailableStaminaColor = Color.black;
        [Space]
        [SerializeField] Color _alivePilotIconColor = Color.white;
        [SerializeField] Color _deadPilotIconColor = Color.red;
        [SerializeField] Color _escapedPilotIconColor = Color.white;
        [SerializeField] Color _bailedPilotIconColor = Color.yellow;

        [SerializeField] Image _pilotStatusIcon;
        [SerializeField] Image _aircraftStatusIcon;
        [SerializeField] Image _pilotImage;
        [SerializeField] TextMeshProUGUI _pilotName;
        [SerializeField] Image _pilotNationalityFlagIcon;
        [Space]
        [SerializeField] Transform _pilotKillsContainer;
        /// <summary>
        /// Template image cloned once per kill; it may stay inactive in the scene, because each
        /// clone is explicitly activated.
        /// </summary>
        [SerializeField] Image _pilotKillsPrefab;
        [Space]
        [SerializeField] Transform _pilotDamagedContainer;
        [SerializeField] Image _pilotDamagedPrefab;
        [Space]
        [SerializeField] Transform _pilotStaminaContainer;
        [SerializeField] TextMeshProUGUI _pilotStaminaText;
        [Space]
        [SerializeField] Color _lostStaminaColor;
        [Space]
        [SerializeField] TextMeshProUGUI _bulletsText;

        [SerializeField] Sprite _deadPilotIcon;
        [SerializeField] Sprite _escapedPilotIcon;
        [SerializeField] Sprite _bailedPilotIcon;

        /// <summary>
        /// Calling this again on the same row adds further kill and damage icons rather than
        /// replacing the existing ones.
        /// </summary>
        public void Initialise(PilotBattleResult pilotBattleResult, float startingStamina, float endingStamina){
            SetPilotStatusIcons(pilotBattleResult);

            // The pilot is resolved by ID in the squadron currently held by the SquadronManager
            // singleton, so the result must refer to a pilot of that squadron.
            var pilotData = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotByID(pilotBattleResult.pilotID);
            _pilotImage.sprite = PrefabLibrary.GetPilotPortrait(pilotData._associatedPilot.Nationality, pilotData._associatedPilot.ImageID);
            _pilotName.text = pilotData._associatedPilot.Name;
            // The flag list is indexed by the numeric value of the nationality enum.
            _pilotNationalityFlagIcon.sprite = PrefabLibrary.Instance().LibraryData.NationFlags[(int)pilotData._associatedPilot.Nationality];

            for(int i = 0; i < pilotBattleResult.Kills; i++){
                var killIcon = Instantiate(_pilotKillsPrefab, _pilotKillsContainer);
                killIcon.gameObject.SetActive(true);
                killIcon.color = _killIconColor;
            }

            for(int i = 0; i < pilotBattleResult.DamagedAircraftCount; i++){
                var damagedIcon = Instantiate(_pilotDamagedPrefab, _pilotDamagedContainer);
                damagedIcon.gameObject.SetActive(true);
                damagedIcon.color = _damagedIconColor;
            }

            // Both stamina values are rounded to whole numbers before they are compared with bar
            // segments and printed.
            int iStartingStamina = Mathf.RoundToInt(startingStamina);
            int iEndingStamina = Mathf.RoundToInt(endingStamina);

            // Each child of the stamina container is a bar segment worth ten stamina points.
            // Example: starting 75 and ending 42 leave segments 0 to 4 untouched (i <= 4.2), paint
            // segments 5 to 7 in the lost colour (i <= 7.5) and paint segment 8 onwards as
            // unavailable.
            for(int i = 0;i < _pilotStaminaContainer.childCount; i++){
                if(i <= iEndingStamina * 0.1f)
                    continue;
                else if(i <= iStartingStamina * 0.1f){
                    _pilotStaminaContainer.GetChild(i).GetComponent<Image>().color = _lostStaminaColor;
                }
                else{
                    _pilotStaminaContainer.GetChild(i).GetComponent<Image>().color = _unavailableStaminaColor;
                }
            }

            // Shows the change as ending minus starting, with the ending value floored at zero, so
            // 42 after 75 prints -33.
            _pilotStaminaText.text = (Mathf.Max(0,iEndingStamina) - iStartingStamina).ToString();
            _pilotStaminaText.color = _staminaLostTextColor;

            // Formats the remaining and maximum bullets, then the share remaining as a percentage:
            // 30 of 120 reads 30/120 25%.
            _bulletsText.text = $"{pilotBattleResult.RemainingBullets}/{pilotBattleResult.MaxBullets} {(100 * pilotBattleResult.RemainingBullets/pilotBattleResult.MaxBullets)}%";
        }

        /// <summary>
        /// InPlay hides the pilot icon and only tints the aircraft icon. Escaped, Bailed and
        /// Destroyed swap the pilot icon's sprite and give both icons the same tint. Any other mode
        /// leaves both icons as they are.
        /// </summary>
        void SetPilotStatusIcons(PilotBattleResult pilotBattleResult){
            switch(pilotBattleResult.InPlayMode){
                case InPlayMode.InPlay:
                    _pilotStatusIcon.gameObject.SetActive(false);
                    _aircraftStatusIcon.color = _alivePilotIconColor;
                    break;
                case InPlayMode.Escaped:
                    _pilotStatusIcon.sprite = _escapedPilotIcon;
                    _pilotStatusIcon.color = _escapedPilotIconColor;
                    _aircraftStatusIcon.color = _escapedPilotIconColor;
                    break;
                case InPlayMode.Bailed:
                    _pilotStatusIcon.sprite = _bailedPilotIcon;
                    _pilotStatusIcon.color = _bailedPilotIconColor;
                    _aircraftStatusIcon.color = _bailedPilotIconColor;
                    break;
                case InPlayMode.Destroyed: 
                    _pilotStatusIcon.sprite = _deadPilotIcon;
                    _pilotStatusIcon.color = _deadPilotIconColor;
                    _aircraftStatusIcon.color = _deadPilotIconColor;
                    break;
            }
        }
    }
}
