/*
 * Renders the previous turn's simulation events as a text list with one coloured icon per event.
 * UpdateRenderers copies the events, builds one line of text per event, and reuses pooled icon
 * images by index. It instantiates more icons only when a turn has more events than the pool
 * holds, and deactivates the surplus. IconForSimEvent maps each event type to a serialized sprite.
 * The whole panel is hidden when the inherited hiding flag is set or the turn recorded no events.
 */
using UnityEngine;
using CyreNor;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using CyreNor.Events;

namespace CyreNor
{
    public class TurnEventLog : UIBaseObject
    {

        [Header("References")]
        [SerializeField] GameObject _ref_masterRenderParent;
        [SerializeField] Transform _ref_iconGroup;
        [SerializeField] TextMeshProUGUI _ref_eventTextBox;
        [SerializeField] Image _ref_eventIconPrefab;

        [Header("Icons")]
        [SerializeField] Sprite _ref_DefaultEvent_Icon;
        [SerializeField] Sprite _ref_DamageDealt_Icon;
        [SerializeField] Sprite _ref_HurtComponent_Icon;
        [SerializeField] Sprite _ref_FailedComponent_Icon;
        [SerializeField] Sprite _ref_Bailed_Icon;
        [SerializeField] Sprite _ref_Escaped_Icon;
        [SerializeField] Sprite _ref_PilotDeath_Icon;
        [SerializeField] Sprite _ref_ScoredKill_Icon;
        [SerializeField] Sprite _ref_ScoredKillOnLW_Icon;
        [SerializeField] Sprite _ref_ScoredKillOnRAF_Icon;
        [SerializeField] Sprite _ref_Blackout_Icon;
        [SerializeField] Sprite _ref_Wakeup_Icon;

        [Header("Parameters")]
        [SerializeField] string _param_eventsHeaderString = "Last Turn Events";
        [SerializeField] string _param_frameHeaderString = "Frame";

        /// <summary>
        /// Pool of icon images, grown but never shrunk; entry i always shows event i of the current
        /// turn.
        /// </summary>
        List<Image> _ref_iconImageList = new List<Image>();
        public override void UpdateRenderers()
        {
            var eventsToAdd = new List<SimEvent>();
            // Works on a copy of the last turn's events, so the loops below use a fixed count.
            eventsToAdd.AddRange(SimulationMaster.LastTurnEvents);
            bool noRecordedEvents = eventsToAdd.Count < 1;
            string printout = "";
            for (int i = 0; i < eventsToAdd.Count; i++)
            {
                var simEvent = eventsToAdd[i];
                printout += simEvent.Description;
                var icon = IconForSimEvent(simEvent.Type);
                // The icon tint comes from the HUD text colour of the palette for the reporting
                // plane's airforce.
                var color = PaletteManagerSO.GetPaletteViaAirforce(simEvent.ReportingPlaneAirforce)._hudTextColor.TextColor;
                // Reuses an existing icon when one is pooled at this index, and reactivates it
                // because an earlier turn with fewer events may have hidden it.
                if (i < _ref_iconImageList.Count)
                {
                    _ref_iconImageList[i].sprite = icon;
                    _ref_iconImageList[i].gameObject.SetActive(true);
                    _ref_iconImageList[i].color = color;
                }
                else
                {
                    // New icons are parented under the icon group, so their order matches the text
                    // lines.
                    Image instance = Instantiate(_ref_eventIconPrefab, _ref_iconGroup);
                    instance.sprite = icon;
                    instance.color = color;
                    _ref_iconImageList.Add(instance);
                }
                // Every line, the last included, ends with a newline.
                printout += "\n";
            }

            // Hides leftover icons; for example a pool of 5 after a 3-event turn keeps icons 0–2
            // and hides 3 and 4.
            for (int i = eventsToAdd.Count; i < _ref_iconImageList.Count; i++)
            {
                _ref_iconImageList[i].gameObject.SetActive(false);
            }
            // The text is set even when the panel is about to be hidden.
            _ref_eventTextBox.text = printout;
            // The non-short-circuit OR evaluates both flags; either one hides the panel.
            if (_state_Hiding | noRecordedEvents)
            {
                _ref_masterRenderParent.SetActive(false);
            }
            else
            {
                _ref_masterRenderParent.SetActive(true);
            }
        }

        Sprite IconForSimEvent(SimEventType type)
        {
            // Event types with no case below keep the default icon.
            var icon = _ref_DefaultEvent_Icon;
            switch (type)
            {
                case SimEventType.Bailed:
                    icon = _ref_Bailed_Icon;
                    break;
                case SimEventType.FailedComponent:
                    icon = _ref_FailedComponent_Icon;
                    break;
                case SimEventType.DealtDamage:
                    icon = _ref_DamageDealt_Icon;
                    break;
                case SimEventType.Escaped:
                    icon = _ref_Escaped_Icon;
                    break;
                case SimEventType.HurtComponent:
                    icon = _ref_HurtComponent_Icon;
                    break;
                case SimEventType.PilotDeath:
                    icon = _ref_PilotDeath_Icon;
                    break;
                case SimEventType.ScoredKill:
                    icon = _ref_ScoredKill_Icon;
                    break;
                case SimEventType.Blackout:
                    icon = _ref_Blackout_Icon;
                    break;
                case SimEventType.Wakeup:
                    icon = _ref_Wakeup_Icon;
                    break;
                case SimEventType.KilledLWPlane:
                    icon = _ref_ScoredKillOnLW_Icon;
                    break;
                case SimEventType.KilledRAFPlane:
                    icon = _ref_ScoredKillOnRAF_Icon;
                    break;
                default:
                    break;
            }
            return icon;
        }
    }
}
