/*
 * Colours one visual element of an aircraft from the palette for its section or air force. The
 * element's kind, set in `_colorObjectType`, decides both which parent lookups `FindAircraft`
 * tries and which renderer, grid or badge `RefreshColors` writes to. `Start` resolves the
 * aircraft, registers `RefreshColors` with `PaletteManagerSO` so later palette refreshes repaint
 * the element, and then paints it once. `OnDestroy` removes that registration again.
 */
using System.Collections.Generic;
using UnityEngine;
using Shapes;

namespace CyreNor
{
    public class ColorUpdater : MonoBehaviour
    {

        /// <summary>
        /// Selects the branch taken in `RefreshColors`. It also enables the Ghost lookup
        /// (StaticGhost, MovingGhost, PlanningTrail) or the info-panel lookup (GroupBadge) in
        /// `FindAircraft`.
        /// </summary>
        public ColorObjectType _colorObjectType;


        public Aircraft _parentAircraft;
        /// <summary>
        /// Used only when no aircraft can be found. A value of Unknown leaves the current palette
        /// unchanged.
        /// </summary>
        public AirForceType _airforce;

        public List<MeshRenderer> GhostRenderers;
        public RibbonRenderer RibbonRenderer;
        public NavGrid Grid;
        public Line BadgeImage;

        /// <summary>
        /// Holds the last palette chosen by `RefreshColors`. If neither an aircraft nor a known air
        /// force is available, the previous value is kept.
        /// </summary>
        private PaletteData _myPalette;

        public PaletteData MyPalette
        {
            get
            {
                return _myPalette;
            }
        }

        private void Start()
        {
            FindAircraft();

            // Registration happens before the first paint, so every later palette refresh re-runs
            // `RefreshColors`. The matching `Unsubscribe` in `OnDestroy` must stay paired with
            // this call.
            PaletteManagerSO.SubscribeToRefresh(RefreshColors);

            RefreshColors();
        }

        /// <summary>
        /// Tries the lookups in a fixed order, and each one runs only while the reference is still
        /// null: the assigned field first, then an `Aircraft` in the parents, then a parent
        /// `Ghost`'s `AircraftReference` for ghost and trail kinds, then the info panel for badges.
        /// </summary>
        private void FindAircraft()
        {
            if (_parentAircraft == null)
            {
                _parentAircraft = GetComponentInParent<Aircraft>();

                if (_parentAircraft == null)
                {
                    if (_colorObjectType == ColorObjectType.StaticGhost || _colorObjectType == ColorObjectType.MovingGhost || _colorObjectType == ColorObjectType.PlanningTrail)
                    {
                        var ghost = GetComponentInParent<Ghost>();
                        if (ghost != null)
                        {
                            _parentAircraft = ghost.AircraftReference;
                        }
                    }
                }

                if (_parentAircraft == null) {
                    if (_colorObjectType == ColorObjectType.GroupBadge)
                    {

                        // Relies on the badge sitting exactly three transforms below the object
                        // that carries the `AircraftInfoPanel`.
                        AircraftInfoPanel infoPanel = transform.parent.parent.parent.GetComponent<AircraftInfoPanel>();
                        if (infoPanel != null)
                        {
                            _parentAircraft = infoPanel.AircraftDisplayed;
                        }
                    }
                }
                    
                    }
            

            return;
        }

        public void RefreshColors()
        {
            // The lookup is retried on every refresh while no aircraft is set, so a later refresh
            // can still bind one that was absent at `Start`.
            if (_parentAircraft == null)
            {
                FindAircraft();
            }

            if (_parentAircraft != null)
            {
                // An aircraft's section palette takes precedence over the serialized `_airforce`
                // fallback.
                _myPalette = PaletteManagerSO.GetPaletteViaAirSection(_parentAircraft.info.section);
            }
            else if (_airforce != AirForceType.Unknown)
            {
                _myPalette = PaletteManagerSO.GetPaletteViaAirforce(_airforce);
            }

            switch (_colorObjectType)
            {
                case ColorObjectType.MovingGhost:
                    if (GhostRenderers != null)
                    {
                        foreach (var ghost in GhostRenderers)
                        {
                            // Reading `Renderer.material` gives each renderer its own material
                            // instance, so the tint changes only these ghost renderers.
                            ghost.material.SetColor("_TintColor", _myPalette._movingGhostColors.materialColor);
                        }

                    }
                    break;
                case ColorObjectType.StaticGhost:
                    if (GhostRenderers != null)
                    {
                        foreach (var ghost in GhostRenderers)
                        {
                            ghost.material.SetColor("_TintColor", _myPalette._staticGhostColors.materialColor);
                            // Static ghosts set two shader colours, the main tint and the
                            // underside tint, while moving ghosts set only the main tint.
                            ghost.material.SetColor("_VerticalTint", _myPalette._staticGhostColors.undersideColor);
                        }
                    }
                    break;
                case ColorObjectType.PlanningTrail:
                    if (RibbonRenderer != null)
                    {
                        PlanningTrailColors currentPlanningColors = _myPalette._planningTrailColors;
                        RibbonRenderer.material.SetColor("_Color", currentPlanningColors.ProjectionLineColor);
                    }
                    break;
                case ColorObjectType.ReviewTrail:
                    if (RibbonRenderer != null)
                    {
                        ReviewTrailColors currentPlanningColors = _myPalette._reviewTrailColors;
                        RibbonRenderer.material.SetColor("_Color", currentPlanningColors.HistoryLineColor);
                    }
                    break;
                case ColorObjectType.HeightStick:
                    // P1's grid colours are read from the friendly palette and P2's from the enemy
                    // palette, which is left set afterwards.
                    _myPalette = PaletteManagerSO.Instance.PaletteFriendly;
                    // The grid keeps separate colour sets for P1 and P2, each covering ghost and
                    // live aircraft above and below.
                    Grid.P1GhostHigherThanColor = _myPalette._heightStickColors.GhostHigherThanColor;
                    Grid.P1GhostLowerThanColor = _myPalette._heightStickColors.GhostLowerThanColor;
                    Grid.P1HigherThanColor = _myPalette._heightStickColors.HigherThanColor;
                    Grid.P1LowerThanColor = _myPalette._heightStickColors.LowerThanColor;

                    _myPalette = PaletteManagerSO.Instance.PaletteEnemy;
                    Grid.P2GhostHigherThanColor = _myPalette._heightStickColors.GhostHigherThanColor;
                    Grid.P2GhostLowerThanColor = _myPalette._heightStickColors.GhostLowerThanColor;
                    Grid.P2HigherThanColor = _myPalette._heightStickColors.HigherThanColor;
                    Grid.P2LowerThanColor = _myPalette._heightStickColors.LowerThanColor;
                    break;

                case ColorObjectType.GroupBadge:
                    // Badges use the `Shapes` `Line` colour rather than a material.
                    BadgeImage.Color = _myPalette._groupBadgeColors.ImageColor;
                    break;
                // GhostOutlineColor and Reticle still resolve a palette above, but no colour is
                // written for them.
                case ColorObjectType.GhostOutlineColor:
                    break;
                case ColorObjectType.Reticle:
                    break;
                default:
                    break;
            }
        }

        private void OnDestroy()
        {
            // Without this removal the palette manager would keep calling `RefreshColors` on a
            // destroyed component.
            PaletteManagerSO.Unsubscribe(RefreshColors);
        }
    }
}
