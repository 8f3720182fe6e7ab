using CyreNor;
using CyreNor.AISystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Example.Host;

namespace Example
{
    // What the main scene gives the debug keys: the flight-path prefabs F1 reparses into, the atmospherics canvas F2
    // toggles and the AI debug UI F10 shows, with blank art.
    public static class DebugTools
    {
        public static void Build(ScrambleEngineManager engine)
        {
            FlightPathManager paths = (FlightPathManager)engine.Get("_flightPathManager");
            AIManagerUI aiUI = (AIManagerUI)engine.Get("_aiManager").Get("_debugUI");
            Transform root = EngineLoop.PrefabRoot;
            GameObject path = FlightPathTemplate(root);
            FlightPathManager.FlightPathSetting setting = new FlightPathManager.FlightPathSetting
            {
                _historyPathPrefab = path, _knownMoveProjectionPathPrefab = path, _unknownMoveProjectionPathPrefab = path,
                _knownMoveGhostAlphaGradient = new Gradient(), _unknownMoveGhostAlphaGradient = new Gradient()
            };
            foreach (string flag in new[] { "_isWorldspaceUI", "_isRenderingFlightPaths", "_displayInMode_Edit", "_displayInMode_Observe", "_displayInMode_Preview",
                "_displayInMode_Review", "_displayInControlMode_Aircraft", "_displayInControlMode_Tactical", "_displayInControlMode_Editor", "_displayInControlMode_PreMatch",
                "_displayInMatchPhase_Planning", "_displayInMatchPhase_Simulation", "_displayInMatchPhase_None" })
            {
                paths.Set(flag, true);
            }
            foreach (string unit in new[] { "_selectedUnitSettings", "_controllableUnitSettings", "_friendlyUnitSettings", "_targettedEnemySettings", "_enemySettings" })
            {
                paths.Set(unit, setting);
            }

            engine.Set("_atmosphericsControlCanvas", Go("AtmosphericsControlCanvas", null, false, true));

            RectTransform panel = Add<RectTransform>(aiUI.transform, "Entries", ui: true);
            AIManagerUIPlaneEntry entry = Add<AIManagerUIPlaneEntry>(root, "AIPlaneEntry", false, true);
            GameObject review = Go("Review", entry.transform, false, true);
            entry.Set("_canvas", entry.gameObject.AddComponent<Canvas>())
                 .Set("_goalText", Add<TextMeshProUGUI>(entry.transform, "Goal", ui: true))
                 .Set("_additionalInfoText", Add<TextMeshProUGUI>(entry.transform, "Info", false, true))
                 .Set("_targetIcon", Go("Target", entry.transform, false, true)).Set("_threatIcon", Go("Threat", entry.transform, false, true))
                 .Set("_eventTrigger", entry.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>())
                 .Set("_reviewGroup", review).Set("_reviewGroupSlider", Add<Slider>(review.transform, "Slider", ui: true))
                 .Set("_reviewGroupScoreText", Add<TextMeshProUGUI>(review.transform, "Score", ui: true))
                 .Set("_targetRendererPrefab", Go("TargetProjection", root));
            GameObject line = Go("ProjectionLine", root);
            Add<LineRenderer>(line.transform, "Line").gameObject.AddComponent<ColorUpdater>();
            aiUI.Set("_parentRect", panel).Set("_planeEntryPrefab", entry.gameObject)
                .Set("_statusText", Add<TextMeshProUGUI>(aiUI.transform, "Status", ui: true)).Set("_projectionLinePrefab", line);
        }

        static GameObject FlightPathTemplate(Transform root)
        {
            FlightPath path = Add<FlightPath>(root, "FlightPath");
            GameObject icon = Go("EventIcon", root);
            foreach (System.Reflection.FieldInfo f in typeof(FlightPath).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
            {
                if (f.FieldType == typeof(GameObject))
                {
                    f.SetValue(path, icon);
                }
            }
            foreach (string ribbon in new[] { "_ribbonRenderer", "_deathRibbonRenderer" })
            {
                GameObject go = Go(ribbon.Trim('_'), path.transform);
                go.AddComponent<MeshFilter>();
                go.AddComponent<MeshRenderer>().material = new Material((Shader)null);
                RibbonRenderer r = go.AddComponent<RibbonRenderer>();
                r.AlphaGradient = new Gradient();
                path.Set(ribbon, r);
            }
            return path.gameObject;
        }
    }
}
