// Stand-in for Unity's legacy UnityEngine.Input: answers from what the host feeds it. Host API (not Unity's):
// SetKey(key, down) holds or releases a key, PressKey(key) holds it for the next frame only, SetAxis(name,
// value) sets an axis, mousePosition is settable. Down/Up are computed per frame by EngineLoop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Last = new HashSet<KeyCode>(),
            s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>(), s_Once = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                s_Held.Add(key);
            }
            else
            {
                s_Held.Remove(key);
            }
        }

        public static void PressKey(KeyCode key)
        {
            s_Held.Add(key);
            s_Once.Add(key);
        }

        public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        /// <summary>
        /// Key names that are not KeyCode member names once spaces are removed, such as Unity's
        /// "up" for the arrow key, throw here, while Unity accepts them.
        /// </summary>
        public static bool GetKey(string name) => GetKey(ToKeyCode(name));
        public static bool GetKeyDown(string name) => GetKeyDown(ToKeyCode(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => s_Up.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis never set gives 0 here, while Unity throws for an axis missing from its Input
        /// Manager; values come back exactly as set, without Unity's smoothing.
        /// </summary>
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;

        static KeyCode ToKeyCode(string name)
        {
            if (name.Length == 1)
            {
                return (KeyCode)char.ToLowerInvariant(name[0]);
            }
            return Enum.TryParse(name.Replace(" ", ""), true, out KeyCode key) ? key : throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (KeyCode k in s_Held)
            {
                if (!s_Last.Contains(k))
                {
                    s_Down.Add(k);
                }
            }
            foreach (KeyCode k in s_Last)
            {
                if (!s_Held.Contains(k))
                {
                    s_Up.Add(k);
                }
            }
            s_Last.Clear();
            s_Last.UnionWith(s_Held);
        }

        internal static void EndFrame()
        {
            s_Held.ExceptWith(s_Once);
            s_Once.Clear();
        }

        internal static void Reset()
        {
            foreach (HashSet<KeyCode> set in new[] { s_Held, s_Last, s_Down, s_Up, s_Once })
            {
                set.Clear();
            }
            s_Axes.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
