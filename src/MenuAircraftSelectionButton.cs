/*
 * Shows one aircraft as a selectable list button with its type, pilot, serial and squadron
 * identifiers. SetButtonData fills the button and must run before Start, because Start already
 * highlights or unhighlights and both read the aircraft's airframe type. A click clears any hover
 * highlight, highlights this button through the shared MenuButtonHighlighter and reports the
 * choice to MenuScrambledSquadronsManager. While highlighted, the button shows its own add or
 * remove button depending on whether the aircraft is scrambled, but only when the player may edit
 * the selected scrambled squadron.
 */
using System.Linq;
using CyreNor;
using UnityEngine;
using UnityEngine.UI;

public class MenuAircraftSelectionButton : MonoBehaviour, IHighlightable
{
    [SerializeField]
    private Color highlightedColor;

    [SerializeField]
    private Color unhighlightedColor;

    [SerializeField]
    private Color TextHighlightedColor;

    [SerializeField]
    private Color TextUnhighlightedColor;

    [SerializeField]
    private Shapes.Polygon silhouette;

    [SerializeField]
    private Shapes.Rectangle badge;

    [SerializeField]
    private Sprite unselectedSpriteSilhouette;

    [SerializeField]
    private Sprite selectedSpriteSilhouette;

    [SerializeField]
    private TMPro.TextMeshProUGUI aircraftTypeText;

    [SerializeField]
    private TMPro.TextMeshProUGUI pilotNameText;

    [SerializeField]
    private TMPro.TextMeshProUGUI aircraftSerialText;

    [SerializeField]
    private TMPro.TextMeshProUGUI aircraftSquadronIDText;

    [SerializeField]
    private Button addPlaneButton;

    [SerializeField]
    private Button removePlaneButton;

    private int planeModelIndex;
    /// <summary>
    /// Set to the button's position among its siblings when SetButtonData runs, and can be
    /// overridden through ButtonIndex.
    /// </summary>
    private int buttonIndex;

    private MenuButtonHighlighter highlighter;
    private Button buttonComponent;

    [SerializeField]
    private Image imageComponent;

    private SquadronAircraftData aircraftData;

    public int PlaneIndex
    {
        get
        {
            return planeModelIndex;
        }
    }

    public int ButtonIndex
    {
        get
        {
            return buttonIndex;
        }
        set
        {
            buttonIndex = value;
        }
    }

    public SquadronAircraftData AircraftData
    {
        get
        {
            return aircraftData;
        }
    }

    /// <summary>
    /// Whether the aircraft sits in a scrambled squadron rather than the available list; this
    /// decides which of the two move buttons Highlight shows.
    /// </summary>
    private bool isScrambled;

    public bool IsScrambled
    {
        get
        {
            return isScrambled;
        }
    }

    public MenuButtonHighlighter Highlighter
    {
        get
        {
            // Falls back to the MenuButtonHighlighter on the manager's object when none was
            // assigned.
            if (highlighter == null)
            {
                highlighter = MenuScrambledSquadronsManager.Instance.GetComponent<MenuButtonHighlighter>();
            }
            return highlighter;
        }

        set
        {
            highlighter = value;
        }
    }

    public Image ImageComponent
    {
        get
        {
            if (imageComponent == null)
            {
                imageComponent = GetComponent<Image>();
            }
            return imageComponent;
        }

        set
        {
            imageComponent = value;
        }
    }

    public float SilhouetteScale;

    public void Start()
    {
        buttonComponent = GetComponent<Button>();
        buttonComponent.onClick.AddListener(OnAircraftSelected);
        // These call the manager directly, without the slot-count and air-force checks that
        // MenuAddRemoveAircraftButton makes.
        addPlaneButton.onClick.AddListener(() => MenuScrambledSquadronsManager.Instance.MoveSelectedPlaneButtonToScrambled());
        removePlaneButton.onClick.AddListener(() => MenuScrambledSquadronsManager.Instance.MoveSelectedPlaneButtonToAvailable());

        // The starting state mirrors whether the manager already has this button selected.
        if (MenuScrambledSquadronsManager.Instance.SelectedButton != this)
        {
            Unhighlight();
        }
        else
        {
            Highlight();
        }
    }

    private void OnAircraftSelected()
    {
        // clear the highlight if it's mid highlight from scenario hover
        if (highlighter && highlighter.CurrentlyHighlightedButton != null)
        {
            highlighter.ClearReference();
        }

        Highlight();
        MenuScrambledSquadronsManager.Instance.AircraftSelected(this);
    }

    public void Highlight()
    {
        // Highlighting swaps the colours: the background takes highlightedColor and the silhouette
        // takes unhighlightedColor, the reverse of Unhighlight.
        Highlighter.NewButtonSelected(this);
        ImageComponent.color = highlightedColor;

        // The silhouette's shape and scale are rebuilt from the airframe type each time,
        // multiplied by SilhouetteScale.
        silhouette.points = PrefabLibrary.Instance().GetAircraftPolygon(aircraftData.airframeType).points;
        silhouette.transform.localScale = SilhouetteScale * PrefabLibrary.Instance().GetSilhouetteScale(aircraftData.airframeType);
        silhouette.Color = unhighlightedColor;

        aircraftTypeText.color = TextHighlightedColor;
        pilotNameText.color = TextHighlightedColor;
        
        if (SquadronManager.Instance.GetSquadronByID(aircraftData.BelongingSquadronID) != null ) {
            // Editing is allowed when no scrambled squadron is selected, when it came from the
            // player, or when it is a default squadron and the player has no section yet; && binds
            // tighter than ||, so the last two conditions form one case.
            if (MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton == null || MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton.origin == MenuScrambledSquadronSelectionButton.SquadronOrigin.Player || (MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton.origin == MenuScrambledSquadronSelectionButton.SquadronOrigin.Default) && MenuScrambledSquadronsManager.Instance.PlayerHasSectionAssigned == false)
            {

                // if the button is highlighted and it's scrambled show the remove plane button
                if (this.IsScrambled)
                {
                    addPlaneButton.gameObject.SetActive(false);
                    removePlaneButton.gameObject.SetActive(true);
                }
                else
                {
                    addPlaneButton.gameObject.SetActive(true);
                    removePlaneButton.gameObject.SetActive(false);
                }
                return;
            }
        }
        // Both move buttons stay hidden when the aircraft's squadron is unknown or the player may
        // not edit the selected squadron.
        addPlaneButton.gameObject.SetActive(false);
        removePlaneButton.gameObject.SetActive(false);
    }

    public void Unhighlight()
    {
        // The colours are skipped when no Image can be found, but the move buttons are still
        // hidden.
        if (ImageComponent != null)
        {

            silhouette.points = PrefabLibrary.Instance().GetAircraftPolygon(aircraftData.airframeType).points;
            silhouette.transform.localScale = SilhouetteScale * PrefabLibrary.Instance().GetSilhouetteScale(aircraftData.airframeType);
            silhouette.Color = highlightedColor;

            ImageComponent.color = unhighlightedColor;

            aircraftTypeText.color = TextUnhighlightedColor;
            pilotNameText.color = TextUnhighlightedColor;
        }
        addPlaneButton.gameObject.SetActive(false);
        removePlaneButton.gameObject.SetActive(false);
    }

    public void SetButtonData(int associatedModelIndex, SquadronAircraftData aircraftData, bool isScrambled = false)
    {
        this.isScrambled = isScrambled;
        this.aircraftData = aircraftData;
        this.planeModelIndex = associatedModelIndex;
        aircraftTypeText.text = AircraftTypeForButton(aircraftData.airframeType);
        pilotNameText.text = $"{aircraftData.pilotToken._associatedPilot.PilotShortRank(aircraftData.pilotToken._associatedPilot.Progression._decorations._rank)} {PilotShortNameForButton(aircraftData.pilotToken._associatedPilot.Name)}";
        aircraftSerialText.text = aircraftData.AircraftSerialNumber.ToString();
        // Joins the squadron ID and the sequence with a hyphen, so ID 12 and sequence 3 give
        // "12-3".
        aircraftSquadronIDText.text = $"{aircraftData.BelongingSquadronID}-{aircraftData.AircraftSequenceID}";
        // Treats this button as the last child just parented, so a third child gets index 2.
        buttonIndex = this.transform.parent.childCount - 1;
    }

    /// <summary>
    /// Keeps the first letter and the last word: "X Y Z" becomes "X. Z", and a single word "Name"
    /// becomes "N. Name" because lastSpace is -1; null or empty input is returned unchanged.
    /// </summary>
    private string PilotShortNameForButton(string PilotName)
    {
        string wantedString = PilotName;

        if (!string.IsNullOrEmpty(wantedString))
        {
            char firstLetter = wantedString[0];
            var lastSpace = wantedString.LastIndexOf(" ");
            return string.Format("{0}. {1}", firstLetter, wantedString.Substring(lastSpace + 1, wantedString.Length - (lastSpace + 1)));
        }

        return PilotName;
    }

    /// <summary>
    /// Maps each airframe to its display label; an airframe not listed yields an empty string.
    /// </summary>
    private string AircraftTypeForButton(AirframeType type)
    {
        string result = "";


        switch (type)
        {
            case AirframeType.Me109:
                result = "ME109 E-4";
                break;

            case AirframeType.Me110:
                result = "ME110 C-1";
                break;

            case AirframeType.Spitfire:
                result = "SPITFIRE MK.1";
                break;

            case AirframeType.Hurricane:
                result = "HURRICANE MK.1";
                break;
            case AirframeType.Defiant:
                result = "DEFIANT MK.1";
                break;

            case AirframeType.Gladiator:
                result = "GLADIATOR MK.2";
                break;

            case AirframeType.Stuka:
                result = "JU87 B-1";
                break;
        }

        return result;
    }
}
