// Stand-in for Rewired's Player (Guavaman Enterprises): answers action queries from what the host feeds it.
// Host API (by Rewired action id, in a frame or between frames, when it counts for the next; Down/Up are per Time.frameCount):
//   player.SetButton(int actionId, bool held)   press (held until released) or release
//   player.PressButton(int actionId)            down this frame, up the next (held for exactly one frame)
//   player.SetAxis(int actionId, float value)   axis value; a nonzero value also holds the action as a button
//   player.ReleaseAll()                         forgets all input (between tests)
// Press timings use Time.unscaledTime with Rewired's default input behaviour (short 0.25 s, long 1 s,
// double press within 0.3 s). Action names resolve through ReInput.mapping.Actions. Maps do not gate input.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Each action id keeps one State with its value and the frames and unscaled times of its last
    /// press and release. Every query goes through S, which first applies any pending one-frame
    /// release.
    /// </summary>
    public class Player
    {
        public const float ShortPressTime = 0.25f, LongPressTime = 1f, DoublePressSpeed = 0.3f;

        class State
        {
            public float value, downTime, prevDownTime = float.NegativeInfinity, upTime;
            public int downFrame = -1, upFrame = -1, negDownFrame = -1, releaseFrame = int.MaxValue;
        }

        readonly Dictionary<int, State> _states = new Dictionary<int, State>();

        public Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper();
        }

        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; }

        public void ReleaseAll() => _states.Clear();

        public void SetButton(int actionId, bool held) => SetAxis(actionId, held ? 1 : 0);

        public void PressButton(int actionId)
        {
            SetAxis(actionId, 1);
            // This is set after SetAxis, which clears releaseFrame. A press in frame 10 reads as
            // down in 10, and S applies the release in 11.
            S(actionId).releaseFrame = Frame + 1;
        }

        public void SetAxis(int actionId, float value)
        {
            var s = S(actionId);
            s.releaseFrame = int.MaxValue;
            Change(s, value, Frame);
        }

        /// <summary>
        /// A change made between frames is stamped with the next frame number, so GetButtonDown
        /// first reports it on the frame that follows.
        /// </summary>
        static int Frame => EngineLoop.InFrame ? Time.frameCount : Time.frameCount + 1;

        static void Change(State s, float v, int frame)
        {
            if (v != 0 && s.value == 0)
            {
                // Before any press, prevDownTime is negative infinity, so the first press never
                // counts as the second of a double press.
                s.prevDownTime = s.downFrame < 0 ? float.NegativeInfinity : s.downTime;
                s.downFrame = frame;
                s.downTime = Time.unscaledTime;
            }
            if (v == 0 && s.value != 0)
            {
                s.upFrame = frame;
                s.upTime = Time.unscaledTime;
            }
            if (v < 0 && s.value >= 0)
            {
                s.negDownFrame = frame;
            }
            s.value = v;
        }

        State S(int actionId)
        {
            if (!_states.TryGetValue(actionId, out var s))
            {
                _states[actionId] = s = new State();
            }
            if (Time.frameCount >= s.releaseFrame)
            {
                // The release keeps the frame it was due in, so if the action is first read in a
                // later frame, GetButtonUp does not report it.
                int frame = s.releaseFrame;
                s.releaseFrame = int.MaxValue;
                Change(s, 0, frame);
            }
            return s;
        }

        bool Held(int a) => S(a).value != 0;

        float HeldFor(int a) => Held(a) ? Time.unscaledTime - S(a).downTime : 0;

        bool Up(int a) => S(a).upFrame == Time.frameCount;

        bool DoubleSecond(int a) => S(a).downTime - S(a).prevDownTime <= DoublePressSpeed;

        public float GetAxis(int actionId) => S(actionId).value;

        public Vector2 GetAxis2DRaw(int xActionId, int yActionId) => new Vector2(GetAxis(xActionId), GetAxis(yActionId));

        public bool GetButton(int actionId) => Held(actionId);

        public bool GetButtonDown(int actionId) => Held(actionId) && S(actionId).downFrame == Time.frameCount;

        public bool GetButtonDown(string actionName) => GetButtonDown(ReInput.mapping.GetAction(actionName)?.id ?? -1);

        public bool GetButtonUp(int actionId) => Up(actionId);

        public bool GetNegativeButtonDown(int actionId) => S(actionId).value < 0 && S(actionId).negDownFrame == Time.frameCount;

        public double GetButtonTimePressed(int actionId) => HeldFor(actionId);

        public bool GetButtonTimedPress(int actionId, float time) => Held(actionId) && HeldFor(actionId) >= time;

        /// <summary>
        /// This fires on the frame the hold crosses the time. Held 0.26 s with 0.016 s frames, 0.26
        /// − 0.016 = 0.244 &lt; 0.25, so a short press fires; one frame later it does not.
        /// </summary>
        public bool GetButtonTimedPressDown(int actionId, float time) => GetButtonTimedPress(actionId, time)
            && (S(actionId).downFrame == Time.frameCount || HeldFor(actionId) - Time.unscaledDeltaTime < time);

        public bool GetButtonTimedPressUp(int actionId, float time) => Up(actionId) && S(actionId).upTime - S(actionId).downTime >= time;

        public bool GetButtonShortPress(int actionId) => GetButtonTimedPress(actionId, ShortPressTime);

        public bool GetButtonShortPressDown(int actionId) => GetButtonTimedPressDown(actionId, ShortPressTime);

        public bool GetButtonShortPressUp(int actionId) => GetButtonTimedPressUp(actionId, ShortPressTime);

        public bool GetButtonLongPressDown(int actionId) => GetButtonTimedPressDown(actionId, LongPressTime);

        public bool GetButtonLongPressUp(int actionId) => GetButtonTimedPressUp(actionId, LongPressTime);

        public bool GetButtonDoublePressDown(int actionId) => GetButtonDown(actionId) && DoubleSecond(actionId);

        public bool GetButtonDoublePressUp(int actionId) => Up(actionId) && DoubleSecond(actionId);

        public class ControllerHelper
        {
            public MapHelper maps { get; } = new MapHelper();

            public Keyboard Keyboard => ReInput.controllers.Keyboard;

            public IList<Joystick> Joysticks => ReInput.controllers.Joysticks;

            public int joystickCount => Joysticks.Count;

            public Controller GetLastActiveController() => ReInput.controllers.GetLastActiveController();
        }

        public class MapHelper
        {
            readonly List<ControllerMap> _maps = new List<ControllerMap>();
            readonly Dictionary<string, InputBehavior> _behaviors = new Dictionary<string, InputBehavior>();

            public IEnumerable<ControllerMap> GetAllMaps() => _maps;

            public void SetAllMapsEnabled(bool state) => _maps.ForEach(m => m.enabled = state);

            public void SetMapsEnabled(bool state, int categoryId) => _maps.Where(m => m.categoryId == categoryId).ToList().ForEach(m => m.enabled = state);

            public void LoadDefaultMaps(ControllerType controllerType)
            {
                _maps.RemoveAll(m => m.controllerType == controllerType);
                var c = ReInput.controllers.GetController(controllerType);
                if (c != null)
                {
                    _maps.AddRange(ReInput.mapping.DefaultMaps.Where(m => m.controllerType == controllerType).Select(m => m.Copy(c)));
                }
            }

            public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
            {
                foreach (var m in _maps)
                {
                    if (m.controller == controller && (m.enabled || !skipDisabledMaps))
                    {
                        var aem = m.AllMaps.Find(a => a.actionId == actionId);
                        if (aem != null)
                        {
                            return aem;
                        }
                    }
                }
                return null;
            }

            public InputBehavior GetInputBehavior(string name)
            {
                if (!_behaviors.TryGetValue(name, out var b))
                {
                    _behaviors[name] = b = new InputBehavior { name = name };
                }
                return b;
            }
        }
    }

    public class InputBehavior
    {
        public string name;
        public float mouseXYAxisSensitivity = 1, joystickAxisSensitivity = 1;
    }
}
