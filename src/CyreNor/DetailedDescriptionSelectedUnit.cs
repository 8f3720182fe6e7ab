/*
 * A panel that shows the currently selected aircraft's identity, part damage, ammo, pilot and
 * per-aircraft stats, refreshing every frame. Trait lines are rebuilt only at Start and whenever
 * the selection changes, through a static event that is subscribed in Start and released in
 * OnDestroy. Stats are read from the stat tracker up to a frame that follows the review scrubber
 * in review mode and the live simulation otherwise. When the selection is not an aircraft, trait
 * lines are cleared and the other texts keep their last values.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Linq;

namespace CyreNor
{
    public class DetailedDescriptionSelectedUnit : DetailedDescriptionEntry
    {
        [SerializeField] TextMeshProUGUI _aircraftIDText;
        [SerializeField] TextMeshProUGUI _aircraftTypeText;
        [SerializeField] TextMeshProUGUI _aircraftHealthText;
        [SerializeField] TextMeshProUGUI _rudderStatusText;
        [SerializeField] TextMeshProUGUI _elevatorStatusText;
        [SerializeField] TextMeshProUGUI _rightAileronStatusText;
        [SerializeField] TextMeshProUGUI _leftAileronStatusText;
        [SerializeField] TextMeshProUGUI _engineStatusText;
        [SerializeField] TextMeshProUGUI _ammoLeftText;

        [SerializeField] TextMeshProUGUI _pilotNameText;
        [SerializeField] TextMeshProUGUI _pilotRankText;
        [SerializeField] TextMeshProUGUI _pilotKillsText;
        [SerializeField] TextMeshProUGUI _pilotAssistsText;
        [SerializeField] TextMeshProUGUI _pilotMatchDamageDealtText;
        [SerializeField] TextMeshProUGUI _pilotLifelongDamageDealtText;
        [SerializeField] TextMeshProUGUI _pilotMatchMaxSpeedText;
        [SerializeField] TextMeshProUGUI _pilotLifelongMaxSpeedText;
        [SerializeField] TextMeshProUGUI _pilotMatchDistanceFlownText;
        [SerializeField] TextMeshProUGUI _pilotLifelongDistanceFlownText;
        [SerializeField] TextMeshProUGUI _pilotMatchDamageReceivedText;
        [SerializeField] TextMeshProUGUI _pilotLifelongDamageReceivedText;
        [SerializeField] TextMeshProUGUI _pilotMatchKillsText;
        [SerializeField] TextMeshProUGUI _pilotLifelongKillsText;
        [SerializeField] TextMeshProUGUI _pilotMatchHitCountText;
        [SerializeField] TextMeshProUGUI _pilotLifelongHitCountText;

        [SerializeField] private TextMeshProUGUI _pilotTraitTextPrefab;
        [SerializeField] private Transform _pilotTraitTextContainer;

        [SerializeField] private AircraftInfoPanel aircraftPanel;

        public void Start ()
        {
            // Built once here because the selection-changed event only covers later changes.
            GeneratePilotTraitTexts(SelectionTargettingController.Instance.SelectedObject);
            UpdateInformation();
            // Subscribed after the first build; later selection changes rebuild the traits while
            // UpdateInformation handles everything else.
            SelectionTargettingController.OnSelectedObjectChanged += GeneratePilotTraitTexts;
        }

        public void GeneratePilotTraitTexts (MonoBehaviour selectedObject)
        {
            ClearTraits();

            Aircraft cast = selectedObject as Aircraft;
            // A null or non-aircraft selection ends here with the trait list already emptied.
            if (cast == null)
                return;

            foreach (PilotTrait trait in cast._pilot.Traits)
            {
                TextMeshProUGUI newText = Instantiate(_pilotTraitTextPrefab, _pilotTraitTextContainer);
                // Each trait becomes one line: its name, a colon and its description.
                newText.text = trait.Name + ": " + trait.Description;
            }
        }

        private void ClearTraits ()
        {
            // Destroy is deferred to the end of the frame, so the child count stays fixed while
            // this loop runs.
            for (int i = 0; i < _pilotTraitTextContainer.childCount; i++)
            {
                Destroy(_pilotTraitTextContainer.GetChild(i).gameObject);
            }
        }

        private void OnDestroy ()
        {
            // Removing the handler keeps the static event from calling into a destroyed panel.
            SelectionTargettingController.OnSelectedObjectChanged -= GeneratePilotTraitTexts;
        }

        public void Update ()
        {
            // Polls every frame so the texts follow damage, ammo and scrubbing without needing any
            // event.
            UpdateInformation();
        }

        void UpdateInformation ()
        {
            Aircraft selectionTarget = SelectionTargettingController.Instance.SelectedObject as Aircraft;
            // With no aircraft selected, all texts stay as they were.
            if (selectionTarget == null)
                return;

            //Update the Aircraft Info Panel
            {
                // The aircraft info panel is handed the selection every frame along with the
                // texts.
                aircraftPanel.SetDisplayAircraft(selectionTarget);
            }


            {
                //Update the Aircraft and Stat Texts
                int frame;
                if(Airspace.GetMode() == AirspaceMode.Review)
                {
                    // The scrubber frame is relative to the last full turn, so its start frame is
                    // added; scrubber 45 in a turn starting at frame 300 reads stats up to frame
                    // 345.
                    frame = HistoryScrubber.GetCurrentFrame() + SimulationMaster.LastFullTurnInfo().StartFrame;
                }
                else
                {
                    // Outside review, the absolute live simulation frame is used, so stats include
                    // everything simulated so far.
                    frame = SimulationMaster.CurrentSimFrame_Absolute;
                }

                // All six stats are taken at the same frame, so they agree with each other for the
                // moment shown.
                float playerDamageDone = ScrambleEngineManager.StatTracker.GetTotalDamageDoneByAircraftUpToFrame(selectionTarget.info.AirspaceID, frame);
                float playerMaxSpeed = ScrambleEngineManager.StatTracker.GetMaxSpeedAchievedByAircraftUpToFrame(selectionTarget.info.AirspaceID, frame);
                float playerDistanceFlown = ScrambleEngineManager.StatTracker.GetTotalDistanceFlownByAircraftUpToFrame(selectionTarget.info.AirspaceID, frame);
                float playerDamageReceived = ScrambleEngineManager.StatTracker.GetTotalDamageReceivedByAircraftUpToFrame(selectionTarget.info.AirspaceID, frame);
                float playerKillsDone = ScrambleEngineManager.StatTracker.GetTotalKillsDoneByAircraftUpToFrame(selectionTarget.info.AirspaceID, frame);
                float playerHitCountDealt = ScrambleEngineManager.StatTracker.GetTotalHitCountDealtByAircraftUpToFrame(selectionTarget.info.AirspaceID, frame);

                // The ID joins squadron and section with a dash, e.g. squadron 2 and section 3
                // give "ID:2-3".
                _aircraftIDText.text = "ID:" + selectionTarget.info.squadronID + "-" + selectionTarget.info.sectionID;
                _aircraftTypeText.text = "Type: " + selectionTarget.info.airframeType.ToString();
                // Health is 100 minus damage received, floored at zero: 35 damage shows 65/100,
                // and 130 shows 0/100.
                _aircraftHealthText.text = "HP: " + Mathf.Max(0, 100 - playerDamageReceived) + "/100";
                // Each part status comes from the first damageable component of that type; the
                // rudder and elevator rows read the left-hand part.
                _rudderStatusText.text = "Rudder: " + selectionTarget._damageableComponents.Where(component => component.Type() == DamagePartType.Rudder_Left).FirstOrDefault().GetSimState().Status.ToString();
                _elevatorStatusText.text = "Elevator: " + selectionTarget._damageableComponents.Where(component => component.Type() == DamagePartType.Elevator_Left).FirstOrDefault().GetSimState().Status.ToString();
                _rightAileronStatusText.text = "R.Aileron: " + selectionTarget._damageableComponents.Where(component => component.Type() == DamagePartType.Aileron_Right).FirstOrDefault().GetSimState().Status.ToString();
                _leftAileronStatusText.text = "L.Aileron: " + selectionTarget._damageableComponents.Where(component => component.Type() == DamagePartType.Aileron_Left).FirstOrDefault().GetSimState().Status.ToString();
                _engineStatusText.text = "Engine: " + selectionTarget._damageableComponents.Where(component => component.Type() == DamagePartType.Engine_Center).FirstOrDefault().GetSimState().Status.ToString();
                _ammoLeftText.text = "Ammo: " + selectionTarget._shotsRemaining.ToString();

                _pilotNameText.text =  "Pilot: " + selectionTarget._pilot.Name;
                _pilotRankText.text = "Rank: " + selectionTarget._pilot.Progression._decorations._rank.ToString();
                _pilotKillsText.text = "Kills: " + playerKillsDone.ToString();
                _pilotAssistsText.text = "Assists: " + 0.ToString();

                // Match and lifelong rows are filled from the same values read above.
                _pilotMatchDamageDealtText.text = "Match damage dealt: " + playerDamageDone.ToString();
                _pilotLifelongDamageDealtText.text = "Lifelong damage dealt: " + playerDamageDone.ToString();
                _pilotMatchMaxSpeedText.text = "Match max speed: " + playerMaxSpeed.ToString();
                _pilotLifelongMaxSpeedText.text = "Lifelong max speed: " + playerMaxSpeed.ToString();
                _pilotMatchDistanceFlownText.text = "Match distance flown: " + playerDistanceFlown.ToString();
                _pilotLifelongDistanceFlownText.text = "Lifelong distance flown: " + playerDistanceFlown.ToString();
                _pilotMatchDamageReceivedText.text = "Match damage received: " + playerDamageReceived.ToString();
                _pilotLifelongDamageReceivedText.text = "Lifelong damage received: " + playerDamageReceived.ToString();
                _pilotMatchKillsText.text = "Match kills: " + playerKillsDone.ToString();
                _pilotLifelongKillsText.text = "Lifelong kills: " + playerKillsDone.ToString();
                _pilotMatchHitCountText.text = "Match hit count: " + playerHitCountDealt.ToString();
                _pilotLifelongHitCountText.text = "Lifelong hit count: " + playerHitCountDealt.ToString();
            }
        }
    }
}
