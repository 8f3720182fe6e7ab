using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    /// <summary>
    /// Draws a scenario's sections as icons on the pan-and-zoom map, centred, with the zoom set so
    /// that every section fits.
    /// </summary>
    public class MultiplayerRoomMap : MonoBehaviour
    {
        [SerializeField] private MenuMapPanAndZoom _panAndZoom;
        [SerializeField] private Transform _iconsContainer;
        [SerializeField] private GameObject _sectionIconPrefab;
        /// <summary>
        /// The inner area is width * (1 - margin/100); e.g. 50 on an 800-wide map leaves 400 for
        /// the sections' spread.
        /// </summary>
        [SerializeField] private float _sideMarginValue = 50f; //percentage value between 0 and 100

        private List<MultiplayerRoomMapIcon> _sectionIconsList = new List<MultiplayerRoomMapIcon>();

        private Image _mapImage;

        public void DepopulateMap()
        {
            if (_sectionIconsList != null)
            {
                foreach (MultiplayerRoomMapIcon section in _sectionIconsList)
                {
                    Destroy(section.gameObject);
                }
            }

            _sectionIconsList.Clear();
        }

        public void PopulateMapFromScenarioDefinition(ScenarioDefinition scenario)
        {
            DepopulateMap();

            if (scenario != null)
            {
                // Positions are centred on the map rect, but the zoom is computed only from their
                // spread, so the order of these steps does not change the scale.
                List<Vector2> scenarioSectionProjection = Get2DProjection(scenario);

                _mapImage = _panAndZoom.GetComponent<Image>();

                //offset positions so they are centered on map
                Vector2 offsetToCenterOnMapTemp = OffsetToCenterOnMap(scenarioSectionProjection, _mapImage.rectTransform.rect.center);
                for (int i = 0; i < scenarioSectionProjection.Count; i++)
                {
                    scenarioSectionProjection[i] += offsetToCenterOnMapTemp;
                }

                //scale projection to fit on map
                Vector2 mapDimensions = new Vector2(_mapImage.rectTransform.rect.width, _mapImage.rectTransform.rect.height);
                mapDimensions = mapDimensions * (1 - (_sideMarginValue * 0.01f));
                
                //the idea is to zoom on the map so that ALL sections are visible
                Vector2 resizeScaleFactorVector = GetResizeScaleFactor(scenarioSectionProjection, mapDimensions);

                // Zoom and spread use the same value on both axes, so x and y scale alike, with
                // the tighter map side setting the zoom. For example, a 400x300 inner area with a
                // 1000-unit spread gives zoom 0.3.
                _panAndZoom.SetZoom(Mathf.Min(resizeScaleFactorVector.x, resizeScaleFactorVector.y));
                
                _sectionIconsList = new List<MultiplayerRoomMapIcon>();

                //spawn all the sections
                for (int i = 0; i < scenarioSectionProjection.Count; i++)
                {
                    GameObject instantiatedSectionIcon = Instantiate(_sectionIconPrefab, _iconsContainer);
                    instantiatedSectionIcon.SetActive(true);
                    MultiplayerRoomMapIcon mapIcon = instantiatedSectionIcon.GetComponent<MultiplayerRoomMapIcon>();
                    _sectionIconsList.Add(mapIcon);
                    instantiatedSectionIcon.name = "Section icon " + i;
                    (instantiatedSectionIcon.transform as RectTransform).anchoredPosition = scenarioSectionProjection[i];
                    ScenarioSectionDefinition sectionDef = scenario.Sections[i];

                    // The null callback means these icons ignore clicks on this map.
                    mapIcon.Init(sectionDef, null);
                }
            }
        }

        //returns a flat top down view on X,Z positions of all sections in a scenario
        private List<Vector2> Get2DProjection(ScenarioDefinition scenario)
        {
            List<Vector2> sectionPos = new List<Vector2>();
            for (int i = 0; i < scenario.Sections.Count; i++)
            {
                Vector2 pos = new Vector2();
                pos.x = scenario.Sections[i].PlaneSlots[0].Position.x; 
                pos.y = scenario.Sections[i].PlaneSlots[0].Position.z; //z coords should be used instead of y in 3d, then on the 2D map y coords are actually up and down
                
                sectionPos.Add(pos);
            }

            return sectionPos;
        }

        //offsets projection so that its centered on the given map, doesnt do any checks for overflow
        private Vector2 OffsetToCenterOnMap(List<Vector2> scenarioSectionProjection, Vector2 center)
        {
            Vector2 offset = Vector2.zero;

            //find average of vectors, then subtract from map center

            for (int i = 0; i < scenarioSectionProjection.Count; i++)
            {
                offset += scenarioSectionProjection[i];
            }

            offset /= scenarioSectionProjection.Count;

            return center - offset;
        }
        
        //scalar value to make projection fit on given confines
        private Vector2 GetResizeScaleFactor(List<Vector2> scenarioSectionProjection, Vector2 dimensions)
        {
            if (scenarioSectionProjection == null || scenarioSectionProjection.Count <= 0)
            {
                return Vector2.one;
            }
            
            //get dimensions of the scenario layout by getting the gaps between top-most and left-most and right-most and bottom-most

            float maxX = scenarioSectionProjection.Max(iterator => iterator.x);
            float minX = scenarioSectionProjection.Min(iterator => iterator.x);
            float maxY = scenarioSectionProjection.Max(iterator => iterator.y);
            float minY = scenarioSectionProjection.Min(iterator => iterator.y);
          
            //the scale should be 1 if max and min x is the same scenarios
            //or if max and min y are the same, indicating the scenarios are all straight lined
            float xDiff = Mathf.Abs(maxX - minX);
            float yDiff = Mathf.Abs(maxY - minY);

            float maxDiff = Mathf.Max(xDiff, yDiff);

            if (maxDiff <= 0f)
            {
                return Vector2.one;
            }

            //create vector from the values
            Vector2 dimFromProjection = new Vector2(maxDiff, maxDiff);
           
            //divide the dimensions by the projection dimensions
            return dimensions/dimFromProjection;
        }
    }
}
