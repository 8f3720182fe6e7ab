/*
 * Drives the look of one manual list row: its label, a highlight image, a marker image and the
 * scale of its first child. Initialize stores the click callback and subscribes five state
 * handlers to events of the attached SinglePlayerScreenListEntry, so that component's state
 * changes restyle the row. ToggleIsChosen sets the lasting chosen flag, which the state handlers
 * read to keep a chosen row fully highlighted.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyreNor.Manual
{
    public class ManualPageListEntry : MonoBehaviour
    {
        [SerializeField]
        private Color _deselectedTextColor;
        
        [SerializeField]
        private Color _selectedTextColor;

        [SerializeField]
        private TextMeshProUGUI _nameText;

        [SerializeField]
        private Image _highlightImage;

        [SerializeField]
        private Image _selectedRondel;

        [SerializeField]
        private SinglePlayerScreenListEntry _selectedScreenListEntry;

        public SinglePlayerScreenListEntry SinglePlayerScreenListEntry => _selectedScreenListEntry;
        
        public bool IsChosen => _isChosen;
        
        private Action _selectionCallback;

        private bool _isChosen = false;
        
        public void Initialize(string missionPackName, Action selectionCallback)
        {
            _selectionCallback = selectionCallback;
            
            _nameText.text = missionPackName;
            
            SinglePlayerScreenListEntry.ApplyDisabledGraphic += ApplyDisabledGraphic;
            SinglePlayerScreenListEntry.ApplyHighlightedGraphic += ApplyHighlightedGraphic;
            SinglePlayerScreenListEntry.ApplyNormalGraphic += ApplyNormalGraphic;
            SinglePlayerScreenListEntry.ApplyPressedGraphic += ApplyPressedGraphic;
            SinglePlayerScreenListEntry.ApplySelectedGraphic += ApplySelectedGraphic;
        }
        
        /// <summary>
        /// Runs the callback given to Initialize; before Initialize nothing happens.
        /// </summary>
        public void HandleButton()
        {
            _selectionCallback?.Invoke();
        }

        public void ToggleIsChosen(bool isChosen)
        {
            _isChosen = isChosen;
            _selectedRondel.gameObject.SetActive(_isChosen);
            
            // Alpha 1 for the chosen row and 0 otherwise; the label switches between the two
            // configured colours.
            _highlightImage.color = new Color(1,1,1,_isChosen ? 1 : 0);
            _nameText.color = _isChosen ? _selectedTextColor : _deselectedTextColor;
        }
        
        protected void ApplyNormalGraphic(bool instant)
        {
            _highlightImage.color = new Color(1,1,1,_isChosen ? 1 : 0);
            
            transform.GetChild(0).localScale = Vector3.one;
        }

        /// <summary>
        /// Highlighted and selected look the same: a chosen row stays opaque, others show half
        /// alpha, and the first child grows to 110 percent, while pressed shrinks it to 90 percent.
        /// </summary>
        protected void ApplyHighlightedGraphic(bool instant)
        {
            _highlightImage.color = _isChosen ? Color.white : new Color(1,1,1, 0.5f);
            
            transform.GetChild(0).localScale = 1.1f * Vector3.one;
        }

        protected void ApplyPressedGraphic(bool instant)
        {
            _highlightImage.color = new Color(1,1,1,1);
            
            transform.GetChild(0).localScale = 0.9f * Vector3.one;
        }

        protected void ApplySelectedGraphic(bool instant)
        {
            _highlightImage.color = _isChosen ? Color.white : new Color(1,1,1, 0.5f);
            
            transform.GetChild(0).localScale = 1.1f * Vector3.one;
        }

        /// <summary>
        /// Clears the chosen visuals but leaves _isChosen as it is, so a later normal state brings
        /// back a chosen row's highlight alpha but not its marker or label colour.
        /// </summary>
        protected void ApplyDisabledGraphic(bool instant)
        {
            _nameText.color = _deselectedTextColor;
            _highlightImage.color = new Color(1,1,1, 0f);
            _selectedRondel.gameObject.SetActive(false);
            transform.GetChild(0).localScale = Vector3.one;
        }
    }
}
