/*
 * Shows the pilot of the aircraft passed to SetAircraft: squadron badge, portrait, air force icon,
 * short name and trait entries. Update redraws everything every frame, so changes to the
 * aircraft's data appear without further calls. An input button toggles between the small trait
 * icon strip and the list of detailed trait entries. Nothing is drawn until an aircraft has been
 * set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using CyreNor;

public class PilotPanel : MonoBehaviour
{
    [Header("Options")]
    bool _opt_showDetailedTraitInfoByDefault = true;

    [Header("References")]
    public TextMeshProUGUI PilotNameText;
    public TextMeshProUGUI SquadIDText;
    public ColorUpdater badgeColorUpdater;
    [SerializeField] private Image _ref_airforceImage;

    [SerializeField] private Image _pilotPortait;
    [SerializeField] private GameObject _ref_traitIconsList_Small;
    [SerializeField] private List<PilotDetailsTraitEntry> _ref_traitDetailsList = new List<PilotDetailsTraitEntry>();
    public CanvasGroup canvasGroup;

    private Aircraft _currentAircraft;
    private bool _state_showDetailedTraitInfo = false;

    private void Awake()
    {
        InitializeMe();
    }


    void InitializeMe()
    {
        // The toggle state starts from the option on each Awake, so the panel opens in detailed
        // view whenever that option is true.
        _state_showDetailedTraitInfo = _opt_showDetailedTraitInfoByDefault;
    }


    private void Update()
    {
        // Each press flips the view, and RenderMe below applies it in the same frame.
        if (BrInput.Player.GetButtonDown(142))
        {
            _state_showDetailedTraitInfo = !_state_showDetailedTraitInfo;
        }

        RenderMe();
    }


    public void RenderMe()
    {
        if (_currentAircraft != null)
        {
            // display squadron ID and colorise it
            if (SquadIDText != null)
            {
                // Squadron and section IDs are joined by one space, e.g. squadron "A" and section
                // "2" give "A 2".
                SquadIDText.text = $"{_currentAircraft.info.squadronID} {_currentAircraft.info.sectionID}";

                if (badgeColorUpdater != null)
                {
                    // Badge colors are refreshed only when the ID text exists as well.
                    badgeColorUpdater._parentAircraft = _currentAircraft;
                    badgeColorUpdater.RefreshColors();
                }
            }

            PilotData pdata = _currentAircraft._pilot;
            string pilotName = pdata.Name;
            string shortName = pdata.ShortName;
            string pilotSquadron = _currentAircraft.info.squadronID;
            string nationality = pdata.Nationality.ToString();
            int pilotImageID = pdata.ImageID;
            List<PilotTrait> traits = pdata.Traits;


            // show pilot image
            int imageID = pdata.ImageID;
            // An ImageID of -1 leaves the current portrait unchanged; any other ID is used only if
            // the matching sprite list is long enough, e.g. ID 5 needs at least six sprites.
            if (imageID != -1)
            {
                var rafImages = PrefabLibrary.Instance().LibraryData.RAFPilots_Sprites;
                var luftwaffeImages = PrefabLibrary.Instance().LibraryData.LWPilots_Sprites;

                // The portrait list follows the pilot's nationality, while the icon below follows
                // the aircraft's air force.
                if (_currentAircraft._pilot.IsRAFNationality())
                {
                    if (rafImages.Count > imageID)
                        _pilotPortait.sprite = rafImages[imageID];
                }
                else
                {
                    if (luftwaffeImages.Count > imageID)
                        _pilotPortait.sprite = luftwaffeImages[imageID];
                }
            }

            // show airforce staus icon
            _ref_airforceImage.sprite = (_currentAircraft.info.airForce == AirForceType.RoyalAirForce) ? 
                PrefabLibrary.Instance().LibraryData.RAFIcon : PrefabLibrary.Instance().LibraryData.LuftwaffeIcon;

            List<PilotTrait> traitList = pdata.Traits;

            // show the QuickReference trait information panel if it's turned on
            if (_ref_traitIconsList_Small != null)
            {
                if (_state_showDetailedTraitInfo)
                {
                    // Entries pair with traits by index: with four entries and two traits, entries
                    // 0 and 1 show those traits and entries 2 and 3 are hidden.
                    for (int i = 0; i < _ref_traitDetailsList.Count; i++)
                    {
                        // set it active if we want to show the pilot trait details
                        if (_state_showDetailedTraitInfo && i < traitList.Count)
                        {
                            var entry = _ref_traitDetailsList[i];
                            entry.Initialize(traitList[i]);
                            entry.gameObject.SetActive(true);
                        }
                        else
                        {
                            // otherwise set it inactive
                            _ref_traitDetailsList[i].gameObject.SetActive(false);
                        }
                    }

                    _ref_traitIconsList_Small.SetActive(false);
                }
                else
                {
                    // disable the detailed trait display
                    _ref_traitIconsList_Small.SetActive(true);
                    // The two views are exclusive: showing the small strip hides every detail
                    // entry.
                    HideDetailedTraitInfo();
                }
            }

            if (!string.IsNullOrEmpty(pilotName))
            {
                // Only the short name is shown, and only when the full name is non-empty; a null
                // short name displays as empty text.
                string shortNameCorrectedString = (shortName is null) ? "" : shortName;
                PilotNameText.text = $"{shortNameCorrectedString}";
            }
        }
    }


    void HideDetailedTraitInfo()
    {
        for (int i = 0; i < _ref_traitDetailsList.Count; i++)
        {
            _ref_traitDetailsList[i].gameObject.SetActive(false);
        }
    }


    public void SetAircraft(Aircraft aircraft)
    {
        _currentAircraft = aircraft;
    }

    /// <summary>
    /// Adds a space after each trait name, e.g. "A B " for traits A and B; a pilot with no traits
    /// gives an empty string.
    /// </summary>
    string GetPilotTraitNames(PilotData pilot)
    {
        string nameString = string.Empty;

        foreach (PilotTrait trait in pilot.Traits)
        {
            nameString += trait.Name + " ";
        }

        return nameString;
    }
}
