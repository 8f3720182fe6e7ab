// Stand-in for Unity's UnityEngine.Rendering enums the project names (CameraEvent, CompareFunction), with Unity's
// values.
namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeImageEffects = 18
    }

    public enum CompareFunction
    {
        Disabled = 0,
        LessEqual = 4
    }
}
