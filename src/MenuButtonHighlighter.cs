using UnityEngine;
using CyreNor;

/// <summary>
/// Keeps a single highlighted element: selecting a new one always unhighlights the previous one
/// first.
/// </summary>
public class MenuButtonHighlighter : MonoBehaviour
{
    /// <summary>
    /// Currently highlighted object, usually a MenuAircraftselectionButton
    /// </summary>
    private IHighlightable currentlyHighlightedButton;

    /// <summary>
    /// Currently highlighted object, usually a MenuAircraftselectionButton
    /// </summary>
    public IHighlightable CurrentlyHighlightedButton { get => currentlyHighlightedButton; set => currentlyHighlightedButton = value; }

    [SerializeField] private ScrambleMenu scrambleMenu;

    private void OnEnable()
    {
        // Subscribed only while enabled, so a menu reset drops the stored reference and a later
        // selection won't unhighlight a button from before the reset.
        scrambleMenu.OnMenuReset += ClearReference;
    }
    private void OnDisable()
    {
        scrambleMenu.OnMenuReset -= ClearReference;
    }

    /// <summary>
    /// Clears any existing reference to currently highlighted button
    /// </summary>
    public void ClearReference()
    {
        currentlyHighlightedButton = null;
    }

    /// <summary>
    /// A null argument still unhighlights the current element but keeps it as the stored reference.
    /// </summary>
    public void NewButtonSelected(IHighlightable newButton)
    {
        if (currentlyHighlightedButton != null)
            currentlyHighlightedButton.Unhighlight();

        if(newButton != null)
            currentlyHighlightedButton = newButton;
    }
}
