/*
 * One selectable airframe button in the model viewer. SetAirframeType fills in the label, the
 * plane icons and the faction roundel, and stores the callback that HandleButtonPressed sends this
 * entry's type to. CheckSelection then tints the entry in the selected or normal colour.
 */
using UnityEngine;
using TMPro;
using System;

namespace CyreNor.ModelViewer
{


    public class ModelSelectEntry : MonoBehaviour
    {
        #region FIELDS

        [SerializeField]
        Color _selectedColor, _normalColor;

        [SerializeField]
        TextMeshProUGUI _typeLabel;

        [SerializeField]
        UnityEngine.UI.Image _rondel = null, _planeIconFG, _planeIconBG;

        AirframeType _airframeType;

        System.Action<AirframeType> _callback;

        #endregion FIELDS

        #region PUBLIC METHODS

        public void SetAirframeType(AirframeType airframeType, System.Action<AirframeType> callback)
        {
            _airframeType = airframeType;
            _callback = callback;
            _typeLabel.text = airframeType.ToString();
            _planeIconFG.sprite = PrefabLibrary.GetAircraftSprite(airframeType);
            _planeIconBG.sprite = PrefabLibrary.GetAircraftSprite(airframeType);
            // The roundel shows the default air force for this airframe type, looked up through
            // Airspace.
            _rondel.sprite = PrefabLibrary.FactionSprite(Airspace.DefaultAirforceByPlaneType(airframeType), true);
        }

        public void HandleButtonPressed()
        {
            _callback?.Invoke(_airframeType);
        }

        /// <summary>
        /// Called on every entry with the newly chosen type, so exactly the matching entries are
        /// tinted as selected.
        /// </summary>
        public void CheckSelection(AirframeType airframeType)
        {
            bool isChosen = _airframeType == airframeType;
            _typeLabel.color = isChosen ? _selectedColor : _normalColor;
            _rondel.color = isChosen ? _selectedColor : _normalColor;
            // The background icon is not tinted, so it keeps its own colour in both states.
            _planeIconFG.color = isChosen ? _selectedColor : _normalColor;
        }
        #endregion PUBLIC METHODS
    }
}
