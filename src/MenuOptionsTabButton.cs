/*
 * Tab button that shows its page and hides another on click. A static field shared by all tabs
 * tracks the highlighted one, so the previous tab is unhighlighted.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuOptionsTabButton : MonoBehaviour
{
    [SerializeField] private GameObject _objectToActivate;
    [SerializeField] private GameObject _objectToDeactivate;
    [SerializeField] private Image tabImage;
    [SerializeField] private bool _activeOnStart;
    [SerializeField] private Color highlightedColor;
    [SerializeField] private Color unhighlightedColor;
    private Button buttonComponent;
    /// <summary>
    /// Shared by every instance; null until some tab is first clicked or starts active.
    /// </summary>
    private static MenuOptionsTabButton highlightedTab;

    // Start is called before the first frame update
    void Start()
    {
        buttonComponent = GetComponent<Button>();
        buttonComponent.onClick.AddListener(ButtonBehaviour);
        if (_activeOnStart)
        {
            // A tab marked active on start runs the full click behaviour, so it both shows its
            // page and takes the highlight.
            ButtonBehaviour();
        }
        else
        {
            Unhighlight();
        }
    }

    private void ButtonBehaviour()
    {
        _objectToActivate.SetActive(true);
        _objectToDeactivate.SetActive(false);
        // Clicking the already highlighted tab still toggles the pages but leaves colours
        // unchanged.
        if (highlightedTab != this)
        {
            if (highlightedTab != null)
            {
                highlightedTab.Unhighlight();
            }
            Highlight();
            highlightedTab = this; 
        }
    }

    public void Highlight()
    {
        tabImage.color = highlightedColor;
    }

    public void Unhighlight()
    {
        tabImage.color = unhighlightedColor;
    }

}
