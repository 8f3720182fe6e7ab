/*
 * A selectable scenario row. Initialize shows the definition's ScenarioName, keeps the selection
 * callback and subscribes five graphic handlers to the state events of the linked
 * SinglePlayerScreenListEntry. HandleButton reports the row through the callback. ToggleIsChosen
 * sets the chosen flag that those handlers read, so the chosen row keeps an opaque highlight.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

namespace CyreNor
{
    public class ScenarioEntry : MonoBehaviour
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

        private Action<ScenarioEntry> _callback;
        /// <summary>
        /// Exposed as IsSelected and read by the Normal, Highlighted and Selected handlers.
        /// </summary>
        private bool _isChosen;

        public SinglePlayerScreenListEntry SinglePlayerScreenListEntry => _selectedScreenListEntry;

        public bool IsSelected => _isChosen;

        /// <summary>
        /// scenario must not be null, because its ScenarioName is read before anything else is
        /// stored.
        /// </summary>
        public void Initialize(ScenarioDefinition scenario, Action<ScenarioEntry> selectionCallback)
        {
            _nameText.text = scenario.ScenarioName;

            _callback = selectionCallback;

            SinglePlayerScreenListEntry.ApplyDisabledGraphic += ApplyDisabledGraphic;
            SinglePlayerScreenListEntry.ApplyHighlightedGraphic += ApplyHighlightedGraphic;
            SinglePlayerScreenListEntry.ApplyNormalGraphic += ApplyNormalGraphic;
            SinglePlayerScreenListEntry.ApplyPressedGraphic += ApplyPressedGraphic;
            SinglePlayerScreenListEntry.ApplySelectedGraphic += ApplySelectedGraphic;
        }

        public void HandleButton()
        {
            _callback?.Invoke(this);
        }

        public void ToggleIsChosen(bool isChosen)
        {
            _isChosen = isChosen;

            _nameText.color = isChosen ? _selectedTextColor : _deselectedTextColor;
            // An unchosen row gets Color.clear, which is transparent black, while
            // ApplyNormalGraphic later writes transparent white; both have alpha 0, so the
            // highlight is hidden either way.
            _highlightImage.color = isChosen ? Color.white : Color.clear;

            _selectedRondel.gameObject.SetActive(isChosen);
        }

        protected void ApplyNormalGraphic(bool instant)
        {
            _highlightImage.color = new Color(1f, 1f, 1f, _isChosen ? 1f : 0f);
            // Scales only the first child; GetChild(0) throws if there is none.
            transform.GetChild(0).localScale = Vector3.one;
        }

        protected void ApplyHighlightedGraphic(bool instant)
        {
            transform.GetChild(0).localScale = 1.1f * Vector3.one;
            _highlightImage.color = _isChosen ? Color.white : new Color(1f, 1f, 1f, 0.5f);
        }

        protected void ApplyPressedGraphic(bool instant)
        {
            // Pressed ignores the chosen flag and gives every row full opacity at 0.9 scale.
            _highlightImage.color = new Color(1f, 1f, 1f, 1f);
            transform.GetChild(0).localScale = 0.9f * Vector3.one;
        }

        protected void ApplySelectedGraphic(bool instant)
        {
            transform.GetChild(0).localScale = 1.1f * Vector3.one;
            _highlightImage.color = _isChosen ? Color.white : new Color(1f, 1f, 1f, 0.5f);
        }

        protected void ApplyDisabledGraphic(bool instant)
        {
            // Text, highlight and rondel are reset but _isChosen stays set; only ToggleIsChosen
            // restores the text colour and the rondel.
            _nameText.color = _deselectedTextColor;
            _highlightImage.color = new Color(1f, 1f, 1f, 0);

            _selectedRondel.gameObject.SetActive(false);
            transform.GetChild(0).localScale = Vector3.one;
        }
    }
}
