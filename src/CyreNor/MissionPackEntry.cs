/*
 * A selectable row in a mission pack list. Initialize sets the label, keeps a selection callback
 * and hooks five graphic handlers onto the events of the linked SinglePlayerScreenListEntry, which
 * calls them as its visual state changes. HandleButton passes the row to the callback's owner,
 * which can mark it with ToggleIsChosen. The graphic handlers read the chosen flag, so the chosen
 * row keeps its full highlight through normal and hover states.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

namespace CyreNor
{
    public class MissionPackEntry : MonoBehaviour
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

        /// <summary>
        /// Set only by Initialize; while it is null, HandleButton does nothing.
        /// </summary>
        private Action<MissionPackEntry> _selectionCallback;
        /// <summary>
        /// Read by the Normal, Highlighted and Selected handlers, which show an opaque highlight
        /// whenever it is true.
        /// </summary>
        private bool _isChosen;

        public SinglePlayerScreenListEntry SinglePlayerScreenListEntry => _selectedScreenListEntry;

        public bool IsChosen => _isChosen;

        public void Initialize(string missionPackName, Action<MissionPackEntry> selectionCallback)
        {
            _selectionCallback = selectionCallback;

            _nameText.text = missionPackName;

            // The row reacts to state changes only after these subscriptions, so Initialize must
            // run before the row is used.
            SinglePlayerScreenListEntry.ApplyDisabledGraphic += ApplyDisabledGraphic;
            SinglePlayerScreenListEntry.ApplyHighlightedGraphic += ApplyHighlightedGraphic;
            SinglePlayerScreenListEntry.ApplyNormalGraphic += ApplyNormalGraphic;
            SinglePlayerScreenListEntry.ApplyPressedGraphic += ApplyPressedGraphic;
            SinglePlayerScreenListEntry.ApplySelectedGraphic += ApplySelectedGraphic;
        }

        public void HandleButton()
        {
            _selectionCallback?.Invoke(this);
        }

        public void ToggleIsChosen(bool isChosen)
        {
            _isChosen = isChosen;

            _selectedRondel.gameObject.SetActive(_isChosen);

            // The highlight is white at alpha 1 when chosen and alpha 0 otherwise.
            _highlightImage.color = new Color(1f, 1f, 1f, _isChosen ? 1f : 0f);
            _nameText.color = _isChosen ? _selectedTextColor : _deselectedTextColor;
        }

        protected void ApplyNormalGraphic(bool instant)
        {
            _highlightImage.color = new Color(1f, 1f, 1f, _isChosen ? 1f : 0f);
            // Scales only the first child, not this transform; GetChild(0) throws if the row has
            // no children.
            transform.GetChild(0).localScale = Vector3.one;
        }

        protected void ApplyHighlightedGraphic(bool instant)
        {
            // A chosen row stays fully opaque on hover, while an unchosen one shows white at alpha
            // 0.5.
            _highlightImage.color = _isChosen ? Color.white : new Color(1f, 1f, 1f, 0.5f);
            transform.GetChild(0).localScale = 1.1f * Vector3.one;
        }

        protected void ApplyPressedGraphic(bool instant)
        {
            _highlightImage.color = new Color(1f, 1f, 1f, 1f);
            transform.GetChild(0).localScale = 0.9f * Vector3.one;
        }

        protected void ApplySelectedGraphic(bool instant)
        {
            _highlightImage.color = _isChosen ? Color.white : new Color(1f, 1f, 1f, 0.5f);
            transform.GetChild(0).localScale = 1.1f * Vector3.one;
        }

        protected void ApplyDisabledGraphic(bool instant)
        {
            // The chosen look is cleared but _isChosen is kept, so a later Normal state restores
            // the highlight alpha from the flag. The text colour and the rondel stay off until
            // ToggleIsChosen runs again.
            _nameText.color = _deselectedTextColor;
            _highlightImage.color = new Color(1f, 1f, 1f, 0);

            _selectedRondel.gameObject.SetActive(false);
            transform.GetChild(0).localScale = Vector3.one;
        }
    }
}
