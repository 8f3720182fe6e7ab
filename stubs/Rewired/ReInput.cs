// Stand-in for Rewired's ReInput (Guavaman Enterprises): one Player (id 0) that exists from the start,
// the keyboard, mouse and joysticks, and the action/map tables. Host API:
//   ReInput.controllers.SetLastActiveController(ControllerType)   the controller the user last touched
//     (starts as the keyboard; a joystick is added on first use); raises the change delegates.
//   ReInput.mapping.Actions / ActionCategories / MapCategories / DefaultMaps   lists the host may fill.
// Feeding input: see Player.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    /// <summary>
    /// Holds all input state in three static helpers: PlayerHelper finds players by id,
    /// ControllerHelper calls each registered callback when the last active controller changes, and
    /// MappingHelper searches the lists the host fills by id, name or type, giving null when
    /// nothing matches. GetControllerMapInstance copies the first default map whose controller
    /// type, category and layout all match. Choosing the keyboard before anything else raises no
    /// callback, because it already counts as active.
    /// </summary>
    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();

        public class PlayerHelper
        {
            public IList<Player> Players { get; } = new List<Player> { new Player(0, "Player0") };

            public int allPlayerCount => Players.Count;

            public Player GetPlayer(int playerId) => Players.FirstOrDefault(p => p.id == playerId);
        }

        public class ControllerHelper
        {
            readonly List<Action<Controller>> _lastActiveChanged = new List<Action<Controller>>();
            Controller _lastActive;

            public Keyboard Keyboard { get; } = new Keyboard();
            public Mouse Mouse { get; } = new Mouse();
            public IList<Joystick> Joysticks { get; } = new List<Joystick>();

            public Controller GetLastActiveController() => _lastActive ?? Keyboard;

            public void AddLastActiveControllerChangedDelegate(Action<Controller> callback) => _lastActiveChanged.Add(callback);

            public void ClearLastActiveControllerChangedDelegates() => _lastActiveChanged.Clear();

            public Controller GetController(ControllerType type) => type == ControllerType.Keyboard ? Keyboard
                : type == ControllerType.Mouse ? Mouse : type == ControllerType.Joystick ? Joysticks.FirstOrDefault() : null;

            public void SetLastActiveController(ControllerType type)
            {
                if (type == ControllerType.Joystick && Joysticks.Count == 0)
                {
                    Joysticks.Add(new Joystick());
                }
                var c = GetController(type);
                if (c != GetLastActiveController())
                {
                    _lastActive = c;
                    _lastActiveChanged.ToList().ForEach(d => d(c));
                }
            }
        }

        public class MappingHelper
        {
            public List<InputAction> Actions { get; } = new List<InputAction>();
            public List<InputCategory> ActionCategories { get; } = new List<InputCategory>();
            public List<InputMapCategory> MapCategories { get; } = new List<InputMapCategory>();
            public List<ControllerMap> DefaultMaps { get; } = new List<ControllerMap>();

            public InputAction GetAction(string name) => Actions.FirstOrDefault(a => a.name == name);

            public InputMapCategory GetMapCategory(int mapCategoryId) => MapCategories.FirstOrDefault(c => c.id == mapCategoryId);

            public InputCategory GetActionCategory(string name) => ActionCategories.FirstOrDefault(c => c.name == name);

            public IEnumerable<InputAction> ActionsInCategory(int categoryId) => Actions.Where(a => a.categoryId == categoryId);

            public ControllerMap GetControllerMapInstance(Controller controller, int categoryId, int layoutId) =>
                DefaultMaps.FirstOrDefault(m => m.controllerType == controller.type && m.categoryId == categoryId && m.layoutId == layoutId)?.Copy(controller);
        }
    }

    public class InputAction
    {
        public int id, categoryId;
        public string name;
    }

    public class InputCategory
    {
        public int id;
        public string name;
    }

    public class InputMapCategory
    {
        public int id;
        public string name;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ActionIdPropertyAttribute : Attribute
    {
        public ActionIdPropertyAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}
