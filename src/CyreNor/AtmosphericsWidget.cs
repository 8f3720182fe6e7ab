/*
 * Binds scenario-editor controls to the persistent AtmosphericsManager and to the ShipManager
 * convoy. Awake fills the preset dropdown from Presets in list order, so a dropdown index is also
 * an index into that list. It also hooks the cloudiness and time sliders to
 * HandleTimeAndCloudiness, which turns the pair of slider values into a "Cloudiness-Time" preset
 * name and applies it. OnEnable copies the current convoy seed and active preset back onto the
 * sliders without firing their listeners, so opening the widget shows the state without reapplying
 * it. Moving the seed slider rebuilds the convoy from that seed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CyreNor
{
    public class AtmosphericsWidget : ScenarioEditorWidget
    {
        /// <summary>
        /// Read as an int: 0 Clear, 1 Cloudy, 2 Overcast, the same codes OnEnable and
        /// HandleTimeAndCloudiness use.
        /// </summary>
        [SerializeField] private Slider _cloudinessSlider;
        /// <summary>
        /// Read as an int: 0 Dawn, 1 Morning, 2 Noon, 3 Afternoon, 4 Dusk.
        /// </summary>
        [SerializeField] private Slider _timeSlider;
        [SerializeField] private TMP_Dropdown _presetDropdown;
        [SerializeField] private TextMeshProUGUI _currentlySelected;
        [SerializeField] private Slider _shipSeedSlider;
        [SerializeField] private TextMeshProUGUI _currentSeed;

        private void Awake()
        {
            // Read once here to label the current choice and to find the dropdown entry that
            // matches it.
            string currentPreset = PersistentSingleton<AtmosphericsManager>.Instance.ActivePresetName;
            AtmosphericPreset activePreset = PersistentSingleton<AtmosphericsManager>.Instance.ActivePreset;

            // Both sliders share one handler because a preset is chosen by the pair of values, so
            // a change to either one needs a fresh lookup. The listeners are only added when both
            // references are set.
            if (_cloudinessSlider != null && _timeSlider != null)
            {
                _cloudinessSlider.onValueChanged.AddListener(delegate(float v)
                {
                    HandleTimeAndCloudiness();
                });
                _timeSlider.onValueChanged.AddListener(delegate(float v)
                {
                    HandleTimeAndCloudiness();
                });
            }

            List<AtmosphericPreset> presets = PersistentSingleton<AtmosphericsManager>.Instance.Presets;

            if (_currentlySelected != null)
            {
                _currentlySelected.text = currentPreset;
            }
            
            if (_presetDropdown != null)
            {
                // Clearing first stops options from an earlier fill from piling up ahead of the
                // new list.
                _presetDropdown.ClearOptions();

                List<TMP_Dropdown.OptionData> dropDownOptions = new List<TMP_Dropdown.OptionData>();
                // Stays -1 when no preset name equals the active one; the dropdown selection is
                // then left as AddOptions leaves it.
                int activeIndex = -1;
                
                // Options are added in Presets order, which is what lets the listener below use
                // the chosen index directly on Presets.
                for (var i = 0; i < presets.Count; i++)
                {
                    var preset = presets[i];
                    
                    dropDownOptions.Add(new TMP_Dropdown.OptionData(preset.PresetName));
                    
                    if (currentPreset == preset.PresetName)
                    {
                        activeIndex = i;
                    }
                }

                _presetDropdown.AddOptions(dropDownOptions);

                // entry is the dropdown index; e.g. picking the third option applies Presets[2]
                // and shows its name in the label.
                _presetDropdown.onValueChanged.AddListener(delegate(int entry)
                {
                    PersistentSingleton<AtmosphericsManager>.Instance.ApplyPreset(PersistentSingleton<AtmosphericsManager>.Instance.Presets[entry]);

                    if (_currentlySelected != null)
                    {
                        _currentlySelected.text = PersistentSingleton<AtmosphericsManager>.Instance.Presets[entry].PresetName;
                    }
                });

                // Set after the listener is attached but without notify, so selecting the active
                // entry does not apply the preset a second time.
                if (activeIndex >= 0)
                {
                    _presetDropdown.SetValueWithoutNotify(activeIndex);
                }
            }

            if (_shipSeedSlider != null)
            {
                // The range spans the full int range, and the listener casts the float value back
                // to an int seed.
                _shipSeedSlider.minValue = int.MinValue;
                _shipSeedSlider.maxValue = int.MaxValue;
                _shipSeedSlider.onValueChanged.AddListener(delegate(float value)
                {
                    // The cast truncates toward zero, e.g. 12.9 becomes 12.
                    int seed = (int)value;

                    if (_currentSeed != null)
                    {
                        _currentSeed.text = seed.ToString();
                    }

                    // Each value change, including every step of a drag, builds a new random
                    // convoy from that seed.
                    ShipManager.Instance.CreateRandomConvoy(seed);
                });

            }
        }

        private void OnEnable()
        {
            // SetValueWithoutNotify keeps this sync from calling CreateRandomConvoy again.
            if (_shipSeedSlider != null && _currentSeed != null)
            {
                int seed = ShipManager.Instance.CurrentSeed;
                _shipSeedSlider.SetValueWithoutNotify(seed);
                _currentSeed.text = seed.ToString();
            }
            
            var activePreset = PersistentSingleton<AtmosphericsManager>.Instance.ActivePreset;

            // Maps the active preset's name back to slider positions, the reverse of
            // HandleTimeAndCloudiness; e.g. "Cloudy-Afternoon" sets cloudiness 1 and time 3. A
            // name that is not in the table leaves both sliders where they were.
            if (_cloudinessSlider != null && _timeSlider != null && activePreset != null)
            {
                var name = activePreset.name;
                
                switch (name)
                {
                    case "Clear-Dawn":
                        _cloudinessSlider.SetValueWithoutNotify(0);
                        _timeSlider.SetValueWithoutNotify(0);
                        break;
                    case "Clear-Morning":
                        _cloudinessSlider.SetValueWithoutNotify(0);
                        _timeSlider.SetValueWithoutNotify(1);
                        break;
                    case "Clear-Noon":
                        _cloudinessSlider.SetValueWithoutNotify(0);
                        _timeSlider.SetValueWithoutNotify(2);
                        break;
                    case "Clear-Afternoon":
                        _cloudinessSlider.SetValueWithoutNotify(0);
                        _timeSlider.SetValueWithoutNotify(3);
                        break;
                    case "Clear-Dusk":
                        _cloudinessSlider.SetValueWithoutNotify(0);
                        _timeSlider.SetValueWithoutNotify(4);
                        break;
                
                    case "Cloudy-Dawn":
                        _cloudinessSlider.SetValueWithoutNotify(1);
                        _timeSlider.SetValueWithoutNotify(0);
                        break;
                    case "Cloudy-Morning":
                        _cloudinessSlider.SetValueWithoutNotify(1);
                        _timeSlider.SetValueWithoutNotify(1);
                        break;
                    case "Cloudy-Noon":
                        _cloudinessSlider.SetValueWithoutNotify(1);
                        _timeSlider.SetValueWithoutNotify(2);
                        break;
                    case "Cloudy-Afternoon":
                        _cloudinessSlider.SetValueWithoutNotify(1);
                        _timeSlider.SetValueWithoutNotify(3);
                        break;
                    case "Cloudy-Dusk":
                        _cloudinessSlider.SetValueWithoutNotify(1);
                        _timeSlider.SetValueWithoutNotify(4);
                        break;
                    
                    case "Overcast-Dawn":
                        _cloudinessSlider.SetValueWithoutNotify(2);
                        _timeSlider.SetValueWithoutNotify(0);
                        break;
                    case "Overcast-Morning":
                        _cloudinessSlider.SetValueWithoutNotify(2);
                        _timeSlider.SetValueWithoutNotify(1);
                        break;
                    case "Overcast-Noon":
                        _cloudinessSlider.SetValueWithoutNotify(2);
                        _timeSlider.SetValueWithoutNotify(2);
                        break;
                    case "Overcast-Afternoon":
                        _cloudinessSlider.SetValueWithoutNotify(2);
                        _timeSlider.SetValueWithoutNotify(3);
                        break;
                    case "Overcast-Dusk":
                        _cloudinessSlider.SetValueWithoutNotify(2);
                        _timeSlider.SetValueWithoutNotify(4);
                        break;
                }
            }

        }

        /// <summary>
        /// Builds the preset name from the two sliders and applies the preset that matches. Values
        /// are truncated to int first, e.g. time 2 and cloudiness 2 give "Overcast-Noon".
        /// </summary>
        private void HandleTimeAndCloudiness()
        {
            int cloudiness = (int)_cloudinessSlider.value;
            int time = (int)_timeSlider.value;
            // Fallback when either value falls outside the switch cases: the name stays the active
            // preset's, so that preset is looked up and applied again.
            string name = PersistentSingleton<AtmosphericsManager>.Instance.ActivePresetName;
            
            switch (time)
            {
                case 0: // Dawn
                    switch (cloudiness)
                    {
                        case 0: // Clear
                            name = "Clear-Dawn";
                            break;
                        case 1: // Cloudy
                            name = "Cloudy-Dawn";
                            break;
                        case 2: // Overcast
                            name = "Overcast-Dawn";
                            break;
                    }  
                    break;
                case 1: // Morning
                    switch (cloudiness)
                    {
                        case 0: // Clear
                            name = "Clear-Morning";
                            break;
                        case 1: // Cloudy
                            name = "Cloudy-Morning";
                            break;
                        case 2: // Overcast
                            name = "Overcast-Morning";
                            break;
                    }  
                    break;
                case 2: // Noon
                    switch (cloudiness)
                    {
                        case 0: // Clear
                            name = "Clear-Noon";
                            break;
                        case 1: // Cloudy
                            name = "Cloudy-Noon";
                            break;
                        case 2: // Overcast
                            name = "Overcast-Noon";
                            break;
                    }  
                    break;
                case 3: // Afternoon
                    switch (cloudiness)
                    {
                        case 0: // Clear
                            name = "Clear-Afternoon";
                            break;
                        case 1: // Cloudy
                            name = "Cloudy-Afternoon";
                            break;
                        case 2: // Overcast
                            name = "Overcast-Afternoon";
                            break;
                    }  
                    break;
                case 4: // Dusk
                    switch (cloudiness)
                    {
                        case 0: // Clear
                            name = "Clear-Dusk";
                            break;
                        case 1: // Cloudy
                            name = "Cloudy-Dusk";
                            break;
                        case 2: // Overcast
                            name = "Overcast-Dusk";
                            break;
                    }  
                    break;
            }

            // A null result means no preset has the built name; the name is logged and nothing is
            // applied.
            var preset = PersistentSingleton<AtmosphericsManager>.Instance.PresetFromName(name);

            if (preset != null)
            {
                PersistentSingleton<AtmosphericsManager>.Instance.ApplyPreset(preset);    
            }
            else
            {
                Debug.LogError("Couldn't find a playtest that matches " + name + " (Time: " + time + ", Cloud: " + cloudiness + ")");
            }
        }
    }
}
