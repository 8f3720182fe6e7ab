/*
 * Rebuilds a dropdown of the display's supported resolutions each time the menu is enabled and
 * preselects the one matching the current window size. Picking an entry applies and saves that
 * resolution through OptionsModel at once and opens the apply prompt; one callback only restores
 * UI selection, the other restores the resolution captured before the change and moves the
 * dropdown to it silently.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace CyreNor.Options
{
    public class ResolutionOptionMenu : OptionMenuDropdown
    {
        [SerializeField] OptionsMenuApplyVideo _applyPrompt;

        private UnityAction<int> _resolutionListener;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Read before the list is rebuilt and compared by width and height only.
            var screenHeight = Screen.height;
            var screenWidth = Screen.width;

            if (_dropdown != null)
            {
                _dropdown.ClearOptions();

                var resolutions = new List<TMP_Dropdown.OptionData>();
                int resolutionEntryIndex = -1;

                for (int i = 0; i < Screen.resolutions.Length; i++)
                {
                    var resolution = Screen.resolutions[i];
                    var width = resolution.width;
                    var height = resolution.height;

                    resolutions.Add(new TMP_Dropdown.OptionData(width.ToString() + " x " + height.ToString()));

                    // Screen.resolutions can list one size several times with different refresh
                    // rates; the loop keeps the last matching index.
                    if(screenWidth == width && screenHeight == height)
                    {
                        resolutionEntryIndex = i;
                    }
                }

                _dropdown.AddOptions(resolutions);
                if (_resolutionListener != null)
                {
                    _dropdown.onValueChanged.RemoveListener(_resolutionListener);
                }

                _resolutionListener = (entry) =>
                {
                    // Both are captured when the entry is chosen: the array so the revert searches
                    // the same list the index came from, and the current resolution as the value
                    // to go back to.
                    var rezzies = Screen.resolutions;
                    var currentREZ = Screen.currentResolution;

                    OptionsModel.SetResolution(rezzies[entry]);

                    _applyPrompt.ShowApplyConfirmation(() =>
                    {
                        if (UIFocusManager.IsNotUsingMouse())
                        {
                            UIFocusManager.SetSelectedUIObject(gameObject);
                        }
                    }, () =>
                    {
                        OptionsModel.SetResolution(currentREZ);

                        // The revert selects the first entry whose width and height match.
                        for(int i = 0; i < rezzies.Length; i++)
                        {
                            if(currentREZ.width == rezzies[i].width && currentREZ.height == rezzies[i].height)
                            {
                                _dropdown.SetValueWithoutNotify(i);
                                break;
                            }
                        }

                        if (UIFocusManager.IsNotUsingMouse())
                        {
                            UIFocusManager.SetSelectedUIObject(gameObject);
                        }
                    }, 10f);
                };
                _dropdown.onValueChanged.AddListener(_resolutionListener);

                if (resolutionEntryIndex >= 0)
                {
                    _dropdown.SetValueWithoutNotify(resolutionEntryIndex);
                }
            }
        }
    }
}
