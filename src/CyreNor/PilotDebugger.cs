/*
 * Every frame this rebuilds a fixed-width text table with one row per aircraft in the airspace.
 * Each row shows its pilot's alive, conscious, escaped and bailed flags. The table is written to
 * the textbox, and then the whole graphic is shown or hidden from the global debug-drawing switch
 * and this object's hiding state.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;
using CyreNor;

namespace CyreNor
{
    public class PilotDebugger : UIBaseObject
    {
        [Header("Reference Objects")]
        [SerializeField] GameObject _ref_masterGraphicsContainer;
        [SerializeField] TextMeshProUGUI _ref_textbox;

        private void Update()
        {
            // build formatted string to display status of every pilot

            string displayString = "PILOT DEBUGGER\n"
                + $"{"Pilot", -10}" + $"{"Alive", -6}" + $"{"Awake", -6}" + $"{"Escap", -6}" + $"{"Bail", -6}";
            // The header column widths (-10, then -6 each) must match the alignment in
            // BuildPilotStatusString so rows line up under their headings; a negative width
            // left-aligns and pads with spaces.
            List<Aircraft> AllPlanes = Airspace.AllPlanes();
            for(int i = 0; i < AllPlanes.Count; i++)
            {
                Aircraft planeToRender = AllPlanes[i];
                string newLine = BuildPilotStatusString(planeToRender);
                displayString += "\n" + newLine;
            }
            _ref_textbox.text = displayString;
            // Visibility is checked every frame after the text update, so a change to the debug
            // flag shows on the next frame.
            UpdateRenderers();
        }

        private string BuildPilotStatusString(Aircraft planeToRender)
        {   // build string with info for a single plane
            AircraftGameplayStates visiblePlaneStates = planeToRender._visibleStates;

            string pilotName = planeToRender._pilot.TenCharName;
            bool pilotAlive = visiblePlaneStates.PilotStates.Alive;
            bool pilotConscious = visiblePlaneStates.PilotStates.IsConscious;
            bool pilotHidden = visiblePlaneStates.DamageStates.IsEscaped;
            bool pilotBailed = visiblePlaneStates.EjectionStates.PilotBailed;

            // Booleans print as True or False, and the 5-character False still leaves one space in
            // a 6-wide column. Alignment pads but never truncates, so a name longer than 10
            // characters pushes the rest of its row to the right.
            string pilotString = $"{pilotName, -10}"   + $"{pilotAlive.ToString(), -6}"
                + $"{pilotConscious.ToString(), -6}" + $"{pilotHidden.ToString(), -6}" + $"{pilotBailed.ToString(), -6}";
            return pilotString;
        }

        public override void UpdateRenderers()
        {
            bool renderActiveStatus = ScrambleEngineManager.DrawDebugging && !_state_Hiding;
            _ref_masterGraphicsContainer.SetActive(renderActiveStatus);
        }
    }
}
