/*
 * Collects independent flags that each block player input, and derives grouped checks deciding
 * whether general input, history scrubbing, aircraft selection or target selection may proceed.
 */
using UnityEngine;

namespace CyreNor
{
    public struct InputBlockers
    {
        public bool	ControlSurfacesModifying;
        public bool HistoryScrubbing;
        public bool	PauseMenuOpen;
        public bool	ReticleSelectionHappening;
        public bool	ExternalRadialMenuActive;
        public bool	TargetSelectionHappening;
        public bool NotInGameplay;
        public bool GameplayPhaseTransitioning;
        public bool ReplayModeActive;
        public bool TextBoxOpen;
        public bool AnyBlockersActive => ControlSurfacesModifying || HistoryScrubbing || PauseMenuOpen || ReticleSelectionHappening || ExternalRadialMenuActive || TargetSelectionHappening || NotInGameplay || GameplayPhaseTransitioning || ReplayModeActive || TextBoxOpen;
        /// <summary>
        /// Scrubbing ignores HistoryScrubbing itself, GameplayPhaseTransitioning, ReplayModeActive
        /// and TextBoxOpen, so those states never block it.
        /// </summary>
        public bool HistoryScrubBlockers => ControlSurfacesModifying || PauseMenuOpen || ReticleSelectionHappening || ExternalRadialMenuActive || TargetSelectionHappening || NotInGameplay;
        public bool AircraftSelectionBlockers => ControlSurfacesModifying || PauseMenuOpen || ExternalRadialMenuActive || NotInGameplay;
        /// <summary>
        /// Target selection is blocked by every aircraft-selection blocker plus ReplayModeActive.
        /// </summary>
        public bool TargetSelectionBlockers => AircraftSelectionBlockers || ReplayModeActive;
    }
}
