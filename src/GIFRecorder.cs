/*
 * Runs a small state machine around a Moments GIF recorder and its UI panels. Hidden goes to Idle
 * on a button press. Idle goes to Recording on a second press, or when the history scrubber
 * reports frame 0, and Recording moves to Saving once the recorder says its frames are collected.
 * Saving writes the file and polls a flag set by the recorder's callback to reach Saved, which
 * returns to Hidden on a press or after two seconds; Idle hides itself after five. Recorder
 * callbacks only store values, and Update reads them.
 */
using System;
using Moments;
using CyreNor;
using CyreNor.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GIFRecorder : MonoBehaviour
{
    #region Private Enum
    /// <summary>
    /// Hidden is the first member, so it is also the starting value of currentState.
    /// </summary>
    private enum States
    {
        Hidden,
        Idle,
        Recording,
        Saving,
        Saved,
    }
    #endregion

    #region Private Fields
    [SerializeField] private Recorder recorder;
    [Header("Containers")]
    [SerializeField] private GameObject mainContainer;
    [SerializeField] private GameObject idleContainer;
    [SerializeField] private GameObject recordingContainer;
    [SerializeField] private GameObject savingContainer;
    [SerializeField] private GameObject savedContainer;

    [Header("UI Elements")]
    [SerializeField] private Image progressBar;
    [SerializeField] private Image recordingIcon;

    private float savingProgress;
    /// <summary>
    /// Set by the recorder callback and cleared on entering Recording; Update polls it while in
    /// Saving.
    /// </summary>
    private bool saved;

    private string lastSavedFile = "";
    private States currentState;
    #endregion

    #region Unity Hooks
    private void Start()
    {
        recorder.OnFramesCollected = OnFramesCollected;
        recorder.OnFileSaveProgress = OnFileSaveProgress;
        recorder.OnFileSaved = OnFileSaved;

        EventAggregator.Listen(this, CyreNor.Events.EventDef.FrameScrubbed, OnFrameSrubbed);

        // Running every exit handler turns each sub-panel off and stops the idle timer. The Hidden
        // exit also turns the main panel on, which the following SetState(Hidden) turns off again.
        CleanUpAllStates();
        SetState(States.Hidden);
    }

    private void CleanUpAllStates()
    {
        foreach(States state in Enum.GetValues(typeof(States)))
        {
            OnExitState(state);
        }
    }

    private void OnFramesCollected()
    {
        SetState(States.Saving);
    }

    private void OnFileSaveProgress(int id, float percent)
    {
        savingProgress = percent;
    }

    private void OnFileSaved(int id, string filepath)
    {
        lastSavedFile = filepath;
        saved = true;
    }
    #endregion

    #region Input
    private void Update()
    {
        OnUpdateStates(currentState);
    }
    #endregion

    #region State Handling
    private void SetState(States state)
    {
        // Each change runs the old state's exit handler before the new state's enter handler, so
        // panels and timers are toggled in pairs.
        OnExitState(currentState);
        currentState = state;
        OnEnterState(currentState);
    }

    private void OnExitState(States state)
    {
        switch (state)
        {
            case States.Hidden:
                // Leaving Hidden shows the main panel, which hosts whichever sub-panel the new
                // state enables.
                mainContainer.SetActive(true);
                break;
            case States.Idle:
                idleContainer.SetActive(false);
                // Stops the auto-hide, so a press that moves Idle to Recording is not followed by
                // a hide.
                Timer.Stop(Hide);
                break;
            case States.Recording:
                recordingContainer.SetActive(false);
                break;
            case States.Saving:
                savingContainer.SetActive(false);
                break;
            case States.Saved:
                savedContainer.SetActive(false);
                break;
        }
    }

    private void OnEnterState(States state)
    {
        switch (state)
        {
            case States.Hidden:
                mainContainer.SetActive(false);
                break;
            case States.Idle:
                idleContainer.SetActive(true);
                // Idle returns to Hidden after 5 seconds without a press.
                Timer.Start(Hide, 5f);
                break;
            case States.Recording:
                recordingContainer.SetActive(true);
                recorder.Record();
                // Reset so that a flag left from the previous save cannot skip the Saving state.
                saved = false;
                break;
            case States.Saving:
                savingContainer.SetActive(true);
                SaveGIF();
                break;
            case States.Saved:
                // Saved returns to Hidden after 2 seconds.
                Timer.Start(Hide, 2f);
                savedContainer.SetActive(true);
                savedContainer.GetComponentInChildren<TMP_Text>(true).text = $"Saved {lastSavedFile}";
                break;
        }
    }

    private void OnDestroy()
    {
        // Stops the pending Hide, so no callback runs after this object is destroyed.
        Timer.Stop(Hide);
    }

    private void Hide()
    {
        SetState(States.Hidden);
    }
    #endregion

    #region Save
    private void SaveGIF()
    {
        // The folder is "GIFS" in the parent of Application.dataPath and is created on demand.
        var saveLocation = System.IO.Path.Combine(System.IO.Directory.GetParent(Application.dataPath).FullName, "GIFS");
        if(!System.IO.Directory.Exists(saveLocation))
        {
            System.IO.Directory.CreateDirectory(saveLocation);
        }
        recorder.SaveFolder = saveLocation;

        // The file name is the local time from the year down to ten-thousandths of a second.
        var datetime = DateTime.Now.ToString("yyyyMMddHHmmssffff");
        recorder.Save(datetime);

        // Progress restarts at zero for the bar, and the recorder callback raises it as the save
        // runs.
        savingProgress = 0f;
    }

    private void OnFrameSrubbed()
    {
        // Scrubbing back to frame 0 while in Idle starts a recording.
        if(currentState == States.Idle && HistoryScrubber.GetCurrentFrame() == 0)
        {
            SetState(States.Recording);
        }
    }
    #endregion

    #region Update Per State
    private void OnUpdateStates(States state)
    {
        switch (state)
        {
            case States.Hidden:
                if(IsPressingInput())
                {
                    SetState(States.Idle);
                }
                break;
            case States.Idle:
                if(IsPressingInput())
                {
                    SetState(States.Recording);
                }
                break;
            case States.Recording:
                var color = recordingIcon.color;
                // Alpha follows a sine mapped from -1..1 to 0..1, giving one full pulse every 2π/5
                // ≈ 1.26 seconds.
                color.a = (Mathf.Sin(Time.time * 5f) + 1f) / 2f;
                recordingIcon.color = color;
                break;
            case States.Saving:
                progressBar.fillAmount = savingProgress;

                if (saved)
                {
                    SetState(States.Saved);
                }
                break;
            case States.Saved:
                if (IsPressingInput())
                {
                    SetState(States.Hidden);
                }
                break;
        }
    }

    private bool IsPressingInput()
    {
        // Returns false whenever a joystick is active, so only non-joystick action 36 drives the
        // state changes.
        if (BrInput._currentControllerType == Rewired.ControllerType.Joystick)
        {
            return false;
        }

        if (BrInput.Player.GetButtonDown(36))
        {
            return true;
        }

        return false;
    }
    #endregion
}
