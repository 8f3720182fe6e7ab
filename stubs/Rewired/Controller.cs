// Stand-in for Rewired's controllers and controller maps (Guavaman Enterprises): plain holders of the
// controller identity and of the action-to-element bindings the game looks up.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Copy gives a new map for another controller with its own list, but the same ActionElementMap
    /// objects, so editing a binding in one map changes it in every copy.
    /// </summary>
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20
    }

    public class Controller
    {
        protected Controller(ControllerType type, string name)
        {
            this.type = type;
            this.name = name;
        }

        public ControllerType type { get; }
        public string name { get; }
        public Guid hardwareTypeGuid { get; set; }
    }

    public class Keyboard : Controller
    {
        public Keyboard() : base(ControllerType.Keyboard, "Keyboard") { }
    }

    public class Mouse : Controller
    {
        public Mouse() : base(ControllerType.Mouse, "Mouse") { }
    }

    public class Joystick : Controller
    {
        public Joystick() : base(ControllerType.Joystick, "Joystick") { }
    }

    public class ControllerMap
    {
        public ControllerType controllerType;
        public Controller controller;
        public int categoryId, layoutId;
        public bool enabled = true;
        public List<ActionElementMap> AllMaps = new List<ActionElementMap>();

        public bool ContainsAction(string actionName) =>
            AllMaps.Any(a => a.actionId == ReInput.mapping.GetAction(actionName)?.id);

        public ControllerMap Copy(Controller c) => new ControllerMap
        {
            controllerType = controllerType,
            controller = c,
            categoryId = categoryId,
            layoutId = layoutId,
            enabled = enabled,
            AllMaps = new List<ActionElementMap>(AllMaps)
        };
    }

    public class ActionElementMap
    {
        public int actionId, elementIdentifierId;
        public KeyCode keyCode;
    }
}
