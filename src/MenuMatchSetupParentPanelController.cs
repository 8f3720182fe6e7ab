/*
 * Drives the match-setup menu through three modes: default, scenario view and aircraft view. Each
 * mode switches which windows, map, setup buttons and decorations are visible. Parent panels swap
 * after a delay so their window animations can play. Update eases the map border toward an open or
 * closed shape, chosen by OpenMapBorders or CloseMapBorders. Loading the ScrambleSquadrons menu
 * resets the controller to DefaultMode.
 */
using CyreNor;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuMatchSetupParentPanelController : MonoBehaviour
{
    [SerializeField] private GameObject activePanelOnStart;
    [SerializeField] private List<GameObject> parentPanels;
    /// <summary>
    /// Panel shown by the last OpenPanelAfterDelay; it is hidden before the next one opens. Awake
    /// does not set it.
    /// </summary>
    private GameObject currentActivePanel;
    [SerializeField] private List<GameObject> rightmostPanelsToHide;
    [SerializeField] private List<ScrambleWindowManager> rightmostPanelsToAnimate;
    [SerializeField] private Menu2DScenarioMap map;
    [SerializeField] private ScrambleWindowManager scenarioSelectionContainer;
    [SerializeField] private ScrambleWindowManager pilotInfoContainer;
    [SerializeField] private ScrambleWindowManager customisationContainer;
    [SerializeField] private GameObject aircraftSetupButton;
    [SerializeField] private GameObject scenarioSetupButton;
    [SerializeField] private RectTransform scenarioMapMask;
    [SerializeField] private Shapes.Rectangle mapBorder;
    [SerializeField] private List<GameObject> defaultModeDecorationObjects;
    /// <summary>
    /// Starts at DefaultMode, the enum's first value.
    /// </summary>
    private MenuMode currentMenuMode;

    public enum MenuMode
    {
        DefaultMode,
        ViewScenarioMode,
        ViewAircraftMode
    }

    /// <summary>
    /// Border y position recorded in Awake as the closed target.
    /// </summary>
    private float closedYPosition;
    float openBorderHeight = 750;
    float closedBorderHeight = 130;
    float openYPosition = -300;
    float openFillYPosition = -490;
    /// <summary>
    /// Chooses whether Update eases toward the open or the closed border shape.
    /// </summary>
    private bool openMapBorder;
    /// <summary>
    /// Progress from 0 to 1; reset to 0 each time the border target changes.
    /// </summary>
    private float lerpValue;
    /// <summary>
    /// Fixed step added once per Update, taken from Awake's frame time. With deltaTime 0.02 and a
    /// 0.5 s window animation it is 0.04, so the ease takes about 25 frames.
    /// </summary>
    private float lerpDelta;

    void Awake()
    {
        foreach (var panel in parentPanels)
        {
            panel.SetActive(false);
        }
        // Only a panel that is in parentPanels is shown at start; any other panel logs an error
        // and stays hidden.
        if (activePanelOnStart)
        {
            if (parentPanels.Contains(activePanelOnStart))
            {
                activePanelOnStart.SetActive(true);
            }
            else
            {
                Debug.LogError("Initially active panel {0} isn't a member of the parent panels. Please add it to the parent panels list", activePanelOnStart);
            }
        }

        ScrambleMenu.OnMenuLoad += SetInitialConfiguration;

        lerpDelta = Time.deltaTime / scenarioSelectionContainer.windowAnimDuration;
        // Whatever size and position the border has at Awake become the closed shape, replacing
        // the 130 default height.
        closedBorderHeight = mapBorder.Height;
        closedYPosition = mapBorder.GetComponent<RectTransform>().anchoredPosition.y;
        openMapBorder = false;
        // t = 1 snaps the border straight to its closed shape.
        LerpClosedBorder(1);
    }

    private void SetInitialConfiguration(ScrambleMenuType menuToLoad)
    {
        if (menuToLoad == ScrambleMenuType.ScrambleSquadrons)
        {
            ChangeMenuMode(MenuMode.DefaultMode);
        }
    }

    private void OnDestroy()
    {
        ScrambleMenu.OnMenuLoad -= SetInitialConfiguration;
    }

    private void SetRightmostPanelsActive()
    {
        for (int i = 0; i < rightmostPanelsToHide.Count; i++)
        {
            rightmostPanelsToHide[i].SetActive(true);
        }
        aircraftSetupButton.SetActive(true);
    }

    public void ActivateNewPanel(GameObject newActivePanel)
    {
        if (parentPanels.Contains(newActivePanel))
        {
            // Uses the first animated panel's duration as the delay, so rightmostPanelsToAnimate
            // must not be empty.
            StartCoroutine(OpenPanelAfterDelay(rightmostPanelsToAnimate[0].windowAnimDuration, newActivePanel));
        }
        else
        {
            Debug.LogError("Trying to activate panel " + newActivePanel + " but it isn't direct child of controller panel");
        }
    }

    public IEnumerator OpenPanelAfterDelay(float delay, GameObject newActivePanel)
    {
        yield return new WaitForSeconds(delay);
        if (currentActivePanel) { currentActivePanel.SetActive(false); }
        newActivePanel.SetActive(true);
        // The panel needs a ScrambleWindowManager. Its window is reset to closed so the open
        // animation plays from the start.
        newActivePanel.GetComponent<ScrambleWindowManager>().SetClosed();
        newActivePanel.GetComponent<ScrambleWindowManager>().OpenFromClosed();
        currentActivePanel = newActivePanel;
    }

    public void SetRightmostPanelsInactive()
    {
        for (int i = 0; i < rightmostPanelsToHide.Count; i++)
        {
            rightmostPanelsToHide[i].SetActive(false);
        }
    }

    public void CloseRightmostPanels()
    {
        for (int i = 0; i < rightmostPanelsToAnimate.Count; i++)
        {
            rightmostPanelsToAnimate[i].CloseFromOpen();
        }

        // Panels are deactivated only after their close animation has had time to run.
        Invoke("SetRightmostPanelsInactive", rightmostPanelsToAnimate[0].windowAnimDuration);
    }

    public void OpenRightmostPanels()
    {
        // Hides the current parent panel so it does not show alongside the rightmost panels.
        if (currentActivePanel) { currentActivePanel.SetActive(false); }
        SetRightmostPanelsActive();

        for (int i = 0; i < rightmostPanelsToAnimate.Count; i++)
        {
            rightmostPanelsToAnimate[i].SetClosed();
            rightmostPanelsToAnimate[i].OpenFromClosed();
        }
    }

    public void OpenRightmostPanelsAfterDelay(float delay)
    {
        Invoke("OpenRightmostPanels", delay);
    }

    public void OpenMap()
    {
        // The border and map always animate open. The scenario selection window opens and pilot
        // info hides only offline or for the host.
        OpenMapBorders();
        map.AnimateOpenMap(scenarioSelectionContainer.windowAnimDuration);
        if (ScrambleServerManager.Instance.ActiveRoom == null || ScrambleServerManager.Instance.IsHost())
        {
            scenarioSelectionContainer.gameObject.SetActive(true);
            scenarioSelectionContainer.SetClosed();
            scenarioSelectionContainer.OpenFromClosed();
            pilotInfoContainer.SetClosed();
            pilotInfoContainer.gameObject.SetActive(false);
        }
    }

    public void CloseMap()
    {
        CloseMapBorders();
        map.AnimateCloseMap(scenarioSelectionContainer.windowAnimDuration);
        scenarioSelectionContainer.gameObject.SetActive(false);
        scenarioSelectionContainer.SetClosed();
        pilotInfoContainer.gameObject.SetActive(true);
        pilotInfoContainer.SetClosed();
        pilotInfoContainer.OpenFromClosed();
    }

    /// <summary>
    /// lerpValue is clamped to [0, 1] and applied every frame, even after it reaches 1, which keeps
    /// the border at its target.
    /// </summary>
    void Update()
    {
        lerpValue += lerpDelta;
        lerpValue = Mathf.Clamp01(lerpValue);
        if (openMapBorder)
        {
            LerpOpenBorder(lerpValue);
        }
        else
        {
            LerpClosedBorder(lerpValue);
        }
    }

    private void CloseMapBorders()
    {
        lerpValue = 0;
        openMapBorder = false;
    }

    private void OpenMapBorders()
    {
        openMapBorder = true;
        lerpValue = 0;
    }

    private void LerpClosedBorder(float t)
    {
        // Blends from the current value, read fresh each frame, toward the target. This gives an
        // easing that lands exactly on the target when t reaches 1. At t = 0.04 it covers 4% of
        // the remaining distance.
        float newY = Mathf.Lerp(mapBorder.transform.localPosition.y, closedYPosition, t);
        float newHeight = Mathf.Lerp(mapBorder.Height, closedBorderHeight, t);
        float newFillY = Mathf.Lerp(mapBorder.FillRadialOrigin.y, 0, t);
        SetBorderParameters(newY, newHeight, newFillY);
    }

    private void LerpOpenBorder(float t)
    {
        float newY = Mathf.Lerp(mapBorder.transform.localPosition.y, openYPosition, t);
        float newHeight = Mathf.Lerp(mapBorder.Height, openBorderHeight, t);
        float newFillY = Mathf.Lerp(mapBorder.FillRadialOrigin.y, openFillYPosition, t);
        SetBorderParameters(newY, newHeight, newFillY);
    }

    private void SetBorderParameters(float newYPosition, float newHeight, float newFillYPosition)
    {
        mapBorder.transform.localPosition = new Vector2(mapBorder.transform.localPosition.x, newYPosition);
        mapBorder.Height = newHeight;
        // The fill origin keeps only its y value; x and z are set to 0.
        mapBorder.FillRadialOrigin = new Vector3(0, newFillYPosition, 0);
    }

    /// <summary>
    /// Only the DefaultMode branch undoes the previous mode: from scenario view it restores plane
    /// models and closes the map, and from aircraft view it closes customisation. Switching
    /// straight between the two view modes leaves the earlier mode's windows as they were.
    /// currentMenuMode is updated last, so the branches see the previous mode.
    /// </summary>
    public void ChangeMenuMode(MenuMode newMode)
    {
        switch (newMode)
        {
            case MenuMode.DefaultMode:
                if (currentMenuMode == MenuMode.ViewScenarioMode)
                {
                    MenuScrambledSquadronsManager.Instance.ShowPlaneModels();
                    MenuScrambledSquadronsManager.Instance.EnablePlaneModels();
                    scenarioMapMask.gameObject.SetActive(false);
                    CloseMap();
                }
                else if (currentMenuMode == MenuMode.ViewAircraftMode)
                {
                    CloseCustomisation();
                }
                SetRightmostPanelsActive();
                ChangeDecorationActiveState(true);
                aircraftSetupButton.SetActive(true);
                scenarioSetupButton.SetActive(true);
                break;
            case MenuMode.ViewScenarioMode:
                MenuScrambledSquadronsManager.Instance.HidePlaneModels();
                MenuScrambledSquadronsManager.Instance.DisablePlaneModels();
                scenarioMapMask.gameObject.SetActive(true);
                OpenMap();
                ChangeDecorationActiveState(false);
                aircraftSetupButton.SetActive(false);
                scenarioSetupButton.SetActive(false);
                break;
            case MenuMode.ViewAircraftMode:
                OpenCustomisation();
                SetRightmostPanelsInactive();
                aircraftSetupButton.SetActive(false);
                scenarioSetupButton.SetActive(false);
                break;
            default:
                break;
        }
        currentMenuMode = newMode;
    }

    private void OpenCustomisation()
    {
        customisationContainer.gameObject.SetActive(true);
        customisationContainer.SetClosed();
        customisationContainer.OpenFromClosed();
        scenarioSetupButton.SetActive(false);
    }

    private void CloseCustomisation()
    {
        customisationContainer.gameObject.SetActive(false);
        customisationContainer.CloseFromOpen();
    }

    private void ChangeDecorationActiveState(bool active)
    {
        for (int i = 0; i < defaultModeDecorationObjects.Count; i++)
        {
            defaultModeDecorationObjects[i].gameObject.SetActive(active);
        }
    }
}
