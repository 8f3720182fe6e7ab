/*
 * Builds a top-down UI map of a scenario. SpawnScenarioInMap first calls Clear, then writes a
 * weather and time label taken from the atmospherics preset name. It projects every airplane
 * slot's world x/z into a square centred in the container and merges nearby slots of the same
 * airframe and air force into counted groups. It then clones one plane entry per group, plus a
 * height stick when enabled. Entries are tinted friendly when their air force matches the
 * single-player section's, and the two entry lists hold only what the latest spawn created.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace CyreNor
{
    /// <summary>
    /// A class for displaying a Scenario with each of it's Sections, AirplaneSlots etc colored by relation and arranged to fit 
    /// the screen space
    /// </summary>
    public class ScenarioMap : MonoBehaviour
    {
        /// <summary>
        /// Holds the plane entries created by the last SpawnScenarioInMap call; Clear destroys and
        /// empties it.
        /// </summary>
        [SerializeField] private List<ScenarioMapEntry> _scenarioMapEntries = new List<ScenarioMapEntry>();

        /// <summary>
        /// Only its rect height is read; it sizes the projection square and the merge distance.
        /// </summary>
        [SerializeField] private RectTransform _container;

        [SerializeField] private bool _showHeightSticks = true;

        /// <summary>
        /// Templates are cloned under their own parent, and each clone is activated explicitly
        /// after instantiation.
        /// </summary>
        [SerializeField] private GameObject _planeEntryPrefab;
        [SerializeField] private GameObject _sectionEntryPrefab;

        /// <summary>
        /// Height-stick entries, one per plane entry while _showHeightSticks is on.
        /// </summary>
        private List<ScenarioMapSectionEntry> _sectionEntries = new List<ScenarioMapSectionEntry>();

        [SerializeField] private bool _enableWeatherConditions = true;
        [SerializeField] private GameObject _weatherConditionsContainer;
        [SerializeField] private TextMeshProUGUI _weatherText;

        /// <summary>
        /// Added to every projected vertical map position after scaling, shifting all icons up by
        /// 50 units.
        /// </summary>
        private const float POSITION_HEIGHT_FUDGE = 50f;

        /// <summary>
        /// Clears the map of entries
        /// </summary>
        public void Clear()
        {
            // ScenarioMapEntries
            foreach (ScenarioMapEntry scenarioMapEntry in _scenarioMapEntries)
            {
                // Unity defers Destroy to the end of the frame, so these objects still exist this
                // frame even though the list is emptied right after.
                Destroy(scenarioMapEntry.gameObject);
            }
            _scenarioMapEntries.Clear();

            // Section entries
            foreach (ScenarioMapSectionEntry sectionEntry in _sectionEntries)
            {
                Destroy(sectionEntry.gameObject);
            }
            _sectionEntries.Clear();

            // Hidden here; SpawnScenarioInMap shows it again only when weather display is enabled.
            _weatherConditionsContainer.SetActive(false);
            _weatherText.text = "";
        }


        /// <summary>
        /// Spawn all Sections and AirplaneSlots of a Scenario on the map
        /// </summary>
        /// <param name="scenarioDefinition"></param>
        public void SpawnScenarioInMap(ScenarioDefinition scenarioDefinition)
        {
            // Removes the previous scenario's icons so repeated selections don't stack on top of
            // each other.
            Clear();

            if (_enableWeatherConditions)
            {
                // The label is built from substrings of the preset name. The first line is a sky
                // condition and the second a time of day. The first match in each chain wins, and
                // a line stays empty when nothing matches.
                string weatherString = "";

                if (scenarioDefinition.AtmosphericsPresetName.Contains("Clear"))
                {
                    weatherString += "Clear";
                }
                else if (scenarioDefinition.AtmosphericsPresetName.Contains("Cloudy"))
                {
                    weatherString += "Cloudy";
                }
                else if (scenarioDefinition.AtmosphericsPresetName.Contains("Overcast"))
                {
                    weatherString += "Overcast";
                }


                weatherString += "\n";

                if (scenarioDefinition.AtmosphericsPresetName.Contains("Dawn"))
                {
                    weatherString += "Dawn";
                }
                else if (scenarioDefinition.AtmosphericsPresetName.Contains("Morning"))
                {
                    weatherString += "Morning";
                }
                else if (scenarioDefinition.AtmosphericsPresetName.Contains("Afternoon"))
                {
                    weatherString += "Afternoon";
                }
                else if (scenarioDefinition.AtmosphericsPresetName.Contains("Dusk"))
                {
                    weatherString += "Dusk";
                }
                else if (scenarioDefinition.AtmosphericsPresetName.Contains("Noon"))
                {
                    weatherString += "Noon";
                }

                _weatherText.text = weatherString;
                _weatherConditionsContainer.SetActive(true);
            }


            // Find single player section Airforce
            AirForceType singlePlayerAirforce = AirForceType.Unknown;
            // The first section flagged single-player decides which air force counts as friendly
            // for coloring.
            foreach (ScenarioSectionDefinition section in scenarioDefinition.Sections)
            {
                if (section.IsSinglePlayerSection)
                {
                    singlePlayerAirforce = section.Airforce;
                    break;
                }
            }

            // Falls back to the first section's air force; this read expects Sections to hold at
            // least one entry.
            if (singlePlayerAirforce == AirForceType.Unknown)
            {
                singlePlayerAirforce = scenarioDefinition.Sections[0].Airforce;
            }

            // Find the x and z range, we use only 2D position for this
            Vector2 minLimits = new Vector2(float.MaxValue, float.MaxValue);
            // The limits start inverted so the first slot sets both of them. Only x and z are
            // tracked, with z stored in the y component.
            Vector2 maxLimits = new Vector2(float.MinValue, float.MinValue);

            foreach (ScenarioSectionDefinition sectonDefinition in scenarioDefinition.Sections)
            {
                foreach (ScenarioAirplaneSlotDefinition planeSlodDefinition in sectonDefinition.PlaneSlots)
                {
                    Vector3 position = planeSlodDefinition.Position;
                    if (position.x < minLimits.x)
                    {
                        minLimits.x = position.x;
                    }

                    if (position.z < minLimits.y)
                    {
                        minLimits.y = position.z;
                    }

                    if (position.x > maxLimits.x)
                    {
                        maxLimits.x = position.x;
                    }

                    if (position.z > maxLimits.y)
                    {
                        maxLimits.y = position.z;
                    }
                }
            }

            // Needs to be a bit more centered (50 pixels differance) than normally because the plane images are centered around the heights

            float rectHeight = _container.rect.height;
            // Both axes are scaled by the container height, so the map is a square of half that
            // height centred on the anchor, with normalized 0..1 mapped to -quarter..+quarter. For
            // example, a height of 800 gives -200..200, and a slot at 0.75 of the range lands at
            // 0.75*400-200 = 100.
            float halfRectHeight = rectHeight / 2;
            float quarterRectHeight = halfRectHeight / 2;

            List<Spawns> finalSpawnsList = new List<Spawns>();
            // Create all the airplaneslot images
            foreach (ScenarioSectionDefinition sectonDefinition in scenarioDefinition.Sections)
            {
                foreach (ScenarioAirplaneSlotDefinition planeSlodDefinition in sectonDefinition.PlaneSlots)
                {
                    ScenarioAirplaneSlotDefinition planeSlot = planeSlodDefinition;

                    bool xDebuzzing2 = false;
                    bool zDebuzzing2 = false;

                    // When every slot shares the same x (or z), the range is zero and the division
                    // below yields NaN or infinity; these flags force that axis to 0 instead.
                    if (maxLimits.x - minLimits.x == 0)
                    {
                        xDebuzzing2 = true;
                    }

                    if (maxLimits.y - minLimits.y == 0)
                    {
                        zDebuzzing2 = true;
                    }

                    float xPosition = (planeSlot.Position.x - minLimits.x) / (maxLimits.x - minLimits.x);
                    float zPosition = (planeSlot.Position.z - minLimits.y) / (maxLimits.y - minLimits.y);

                    float xResult = xDebuzzing2 ? 0 : xPosition * halfRectHeight - quarterRectHeight;
                    float zResult = zDebuzzing2 ? 0 : zPosition * halfRectHeight - quarterRectHeight;

                    zResult += POSITION_HEIGHT_FUDGE;

                    // Each slot starts as its own group with count 1. Rotation keeps only the yaw,
                    // and height keeps the world y for the stick.
                    finalSpawnsList.Add(new Spawns()
                    {
                        _position = new Vector2(xResult, zResult),
                        _rotation = planeSlot.Orientation.eulerAngles.y,
                        _height = planeSlot.Position.y,
                        _airframeType = planeSlot.DefaultPlane,
                        _airforceType = sectonDefinition.Airforce,
                        _count = 1
                    });
                }
            }

            // Runs merge passes until a pass merges nothing, capped at 25 passes.
            bool success = false;
            int debuzzingFailSave = 0;
            do
            {
                List<Spawns> newList = new List<Spawns>();

                int count = finalSpawnsList.Count;

                // Within a pass, element i absorbs at most one later match, searched from the end.
                // That match is removed from finalSpawnsList, and i is replaced in newList by the
                // midpoint merge with summed count. For example, with A and B close and C far,
                // pass one yields [AB, C] and pass two finds nothing and ends.
                for (int i = 0; i < finalSpawnsList.Count; i++)
                {
                    bool didChange = false;
                    for (int j = finalSpawnsList.Count - 1; j > i; j--)
                    {
                        if (finalSpawnsList[i]._airframeType == finalSpawnsList[j]._airframeType)
                        {
                            if (finalSpawnsList[i]._airforceType == finalSpawnsList[j]._airforceType)
                            {
                                // The merge radius is an eighth of the container height, for
                                // example 100 units for a height of 800.
                                if ((finalSpawnsList[i]._position - finalSpawnsList[j]._position).magnitude < halfRectHeight / 4)
                                {
                                    newList.Add(new Spawns
                                    {
                                        _position = 0.5f * (finalSpawnsList[i]._position + finalSpawnsList[j]._position),
                                        _rotation = Mathf.LerpAngle(finalSpawnsList[i]._rotation, finalSpawnsList[j]._rotation, 0.5f),
                                        _height = 0.5f * (finalSpawnsList[i]._height + finalSpawnsList[j]._height),
                                        _airframeType = finalSpawnsList[i]._airframeType,
                                        _airforceType = finalSpawnsList[i]._airforceType,
                                        _count = finalSpawnsList[i]._count + finalSpawnsList[j]._count
                                    });

                                    didChange = true;

                                    finalSpawnsList.RemoveAt(j);
                                    break;
                                }
                            }
                        }
                    }

                    if (!didChange)
                    {
                        newList.Add(finalSpawnsList[i]);
                        // count is the list size at the start of the pass. Any removal shrinks the
                        // list, so i can never reach count - 1 in that pass, and only a pass
                        // without merges sets success.
                        if (i == count - 1)
                        {
                            success = true;
                            break;
                        }
                    }
                }

                finalSpawnsList = newList;
            }
            while (!success && ++debuzzingFailSave < 25);

            foreach (Spawns spawn in finalSpawnsList)
            {
                GameObject planeEntryObj = Instantiate(_planeEntryPrefab, _planeEntryPrefab.transform.parent, false);
                planeEntryObj.SetActive(true);

                ScenarioMapEntry mapEntry = planeEntryObj.GetComponent<ScenarioMapEntry>();
                // An entry is friendly when the group's air force equals the single-player one
                // found above.
                mapEntry.Initialize(spawn._airframeType, spawn._airforceType == singlePlayerAirforce, spawn._count);

                _scenarioMapEntries.Add(mapEntry);

                (planeEntryObj.transform as RectTransform).anchoredPosition = spawn._position;
                // Multiplying by Vector3.back gives a rotation of minus the yaw around z, so a
                // clockwise world heading turns the icon clockwise on screen.
                mapEntry.PlaneImage.transform.localRotation = Quaternion.Euler(spawn._rotation * Vector3.back);

                if (_showHeightSticks)
                {
                    // The stick is placed at the same anchored position as its plane icon.
                    GameObject sectionEntryObj = Instantiate(_sectionEntryPrefab, _sectionEntryPrefab.transform.parent, false);
                    sectionEntryObj.SetActive(true);

                    ScenarioMapSectionEntry sectionEntry = sectionEntryObj.GetComponent<ScenarioMapSectionEntry>();
                    sectionEntry.Initialize(spawn._height, spawn._airforceType == singlePlayerAirforce);

                    _sectionEntries.Add(sectionEntry);

                    (sectionEntryObj.transform as RectTransform).anchoredPosition = spawn._position;
                }
            }
        }

        /// <summary>
        /// One map icon group: its projected position, averaged yaw and height, and how many slots
        /// it stands for.
        /// </summary>
        struct Spawns
        {
            public Vector2 _position;
            public float _rotation;
            public float _height;

            public AirframeType _airframeType;
            public AirForceType _airforceType;

            public int _count;
        }
    }
}
