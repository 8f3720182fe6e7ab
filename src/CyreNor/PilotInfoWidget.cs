/*
 * Widget with no members of its own; everything comes from ScenarioEditorWidget.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class PilotInfoWidget : ScenarioEditorWidget
    {

    }
}
