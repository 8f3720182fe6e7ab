/*
 * A tab button that shows a title and runs a given callback on click.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

namespace CyreNor
{
    public class DetailedDescriptionTab : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _tabTitle;
        [SerializeField] private Button _button;

        public void Initialise(string tabTitle, System.Action buttonCallback)
        {
            _tabTitle.text = tabTitle;

            // Each call adds another listener and keeps the earlier ones, so a repeated Initialise
            // makes one click run every callback passed so far.
            _button.onClick.AddListener(() => {
                buttonCallback();
            });
        }
    }
}
