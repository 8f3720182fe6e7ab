/*
 * Draws one player's status bar in a turn-based list: name text, a colored fill whose side and
 * gradient direction mark the turn phase, and blank end pieces chamfered by the bar's position
 * among its siblings. The player is stored only by ID and looked up through the player model on
 * every access, so renames or section changes appear on the next refresh. SetPlayerInfo sets the
 * name and color, and the four SetTo methods then move the fill between the left and right
 * offsets.
 */
using UnityEngine;
using TMPro;
using Shapes;
using CyreNor;

public class PlayerBar : MonoBehaviour
{
    public TextMeshProUGUI barText;
    public RectTransform barRectTransform;
    public RectTransform colorFillRectTransform;

    public Shapes.Rectangle colorFillRectangle;
    public Shapes.Rectangle rightBlankRectangle;
    public Shapes.Rectangle leftBlankRectangle;

    public float leftSideOffset = 109.5f;
    public float rightSideOffset = -109.5f;

    public float chamferMultiplier = 10f;

    private Vector3 _barRectTransform; 
    private Vector3 _colorFillRectTransformPosition;
    private Vector3 _colorFillRectangleLinearStart;
    private Vector3 _colorFillRectangleLinearEnd;

    private int _playerID;
    public bool _isPopulatedOverride;

    public PlayerManager GetPlayer
    {
        // Returns whatever the model gives for the stored ID, which stays 0 until SetPlayerInfo
        // receives a player.
        get => ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(_playerID);
    }

    // Start is called before the first frame update
    void Start ()
    {
        _barRectTransform = barRectTransform.localPosition;
        _barRectTransform.z = -1f;
        _barRectTransform = barRectTransform.localPosition;
        _colorFillRectTransformPosition = colorFillRectTransform.localPosition;

        // The chamfer uses the sibling index once at start, so reordering the bar later leaves its
        // chamfer unchanged.
        ChamferBars(transform.GetSiblingIndex());
    }

    public void SetPlayerInfo(PlayerManager player)
    {
        // A null player keeps the previous ID, so the name and color still come from that earlier
        // player.
        if(player != null)
            _playerID = player.PlayerID;
        
        SetColors();
        barText.text = $"{GetPlayerName()}";
        colorFillRectangle.gameObject.SetActive(player != null || _isPopulatedOverride);
    }

    string GetPlayerName()
    {
        // Without a player, the bar shows its sibling index, e.g. "2" for the third bar.
        string nameString = transform.GetSiblingIndex().ToString();

        if(GetPlayer != null)
        {
            nameString = GetPlayer.PlayerName;
        }

        return nameString;
    }

    void SetColors()
    {
        PaletteData palette = PaletteManagerSO.Instance.PaletteEnemy;

        // Bars with no player or no sections use the enemy palette; otherwise the first section
        // picks the palette.
        if (GetPlayer != null && GetPlayer.MySections.Count > 0)
            palette = PaletteManagerSO.GetPaletteViaAirSection(GetPlayer.MySections[0]);

        colorFillRectangle.FillColorEnd = palette._playerBarColor.BarColor;
    }

    void ChamferBars(int index)
    {
        Vector3 linearEnd = leftBlankRectangle.FillLinearEnd;
        // The offset grows with position: index 2 with multiplier 10 moves the left end 20 units
        // right and the right start 20 units left.
        linearEnd.x += (index * chamferMultiplier);
        leftBlankRectangle.FillLinearEnd = linearEnd;

        Vector3 linearStart = rightBlankRectangle.FillLinearStart;
        linearStart.x -= (index * chamferMultiplier);
        rightBlankRectangle.FillLinearStart = linearStart;
    }

    // set player names to show the state of the turn
    public void SetToPlanning()
    {
        _barRectTransform.z = -1f;
        // Planning and ReadyInReviewing put the fill at the left offset, with its gradient running
        // from x 50 to -50 and left-aligned text; the other two states mirror this on the right.
        _colorFillRectTransformPosition.x = leftSideOffset;
        colorFillRectTransform.localPosition = _colorFillRectTransformPosition;
        _colorFillRectangleLinearStart.x = 50f;
        colorFillRectangle.FillLinearStart = _colorFillRectangleLinearStart;
        _colorFillRectangleLinearEnd.x = -50f;
        colorFillRectangle.FillLinearEnd = _colorFillRectangleLinearEnd;

        barText.alignment = TextAlignmentOptions.MidlineLeft;
        barText.text = $"{GetPlayerName()} - {"Planning"}";
    }

    public void SetToReadyInPlanning()
    {
        _barRectTransform.z = -1f;
        _colorFillRectTransformPosition.x = rightSideOffset;
        colorFillRectTransform.localPosition = _colorFillRectTransformPosition;
        _colorFillRectangleLinearStart.x = -50f;
        colorFillRectangle.FillLinearStart = _colorFillRectangleLinearStart;
        _colorFillRectangleLinearEnd.x = 50f;
        colorFillRectangle.FillLinearEnd = _colorFillRectangleLinearEnd;

        barText.alignment = TextAlignmentOptions.MidlineRight;
        barText.text = $"{GetPlayerName()} - {"Ready"}";
    }

    // set player names to show the state of the turn
    public void SetToReviewing()
    {
        _barRectTransform.z = -1f;
        _colorFillRectTransformPosition.x = rightSideOffset;
        colorFillRectTransform.localPosition = _colorFillRectTransformPosition;
        _colorFillRectangleLinearStart.x = -50f;
        colorFillRectangle.FillLinearStart = _colorFillRectangleLinearStart;
        _colorFillRectangleLinearEnd.x = 50f;
        colorFillRectangle.FillLinearEnd = _colorFillRectangleLinearEnd;

        barText.alignment = TextAlignmentOptions.MidlineRight;
        barText.text = $"{GetPlayerName()} - {"Reviewing"}";
    }

    public void SetToReadyInReviewing()
    {
        _barRectTransform.z = -1f;
        _colorFillRectTransformPosition.x = leftSideOffset;
        colorFillRectTransform.localPosition = _colorFillRectTransformPosition;
        _colorFillRectangleLinearStart.x = 50f;
        colorFillRectangle.FillLinearStart = _colorFillRectangleLinearStart;
        _colorFillRectangleLinearEnd.x = -50f;
        colorFillRectangle.FillLinearEnd = _colorFillRectangleLinearEnd;

        barText.alignment = TextAlignmentOptions.MidlineLeft;
        barText.text = $"{GetPlayerName()} - {"Ready"}";
    }
}
