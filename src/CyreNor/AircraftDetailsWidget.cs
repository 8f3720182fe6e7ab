/*
 * Widget with no added members; its behaviour is all inherited from ScenarioEditorWidget.
 */
namespace CyreNor
{
    public class AircraftDetailsWidget : ScenarioEditorWidget
    {
   
    }
}
