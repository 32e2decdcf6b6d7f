// Stand-in for the Rewired input library: a player, answering buttons and axes by action id from its enabled maps.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        sealed class ButtonTiming
        {
            public bool pressed;
            public float since;
        }

        readonly Dictionary<int, ButtonTiming> timings = new Dictionary<int, ButtonTiming>();

        internal Player()
        {
            controllers = new ControllerHelper();
        }

        public ControllerHelper controllers { get; private set; }

        public bool GetButton(int actionId)
        {
            Observe();
            return Bindings(actionId).Any(Pressed);
        }

        public bool GetButtonDown(int actionId)
        {
            Observe();
            return Bindings(actionId).Any(e => Changed(e, true));
        }

        public bool GetButtonUp(int actionId)
        {
            Observe();
            return Bindings(actionId).Any(e => Changed(e, false));
        }

        /// <summary>Keys and buttons add +1 or -1 by their contribution (held together they cancel); an axis gives its value; the larger of the two wins.</summary>
        public float GetAxis(int actionId)
        {
            Observe();
            float buttons = 0f;
            float axis = 0f;
            foreach (ActionElementMap e in Bindings(actionId))
            {
                float value = Value(e);
                if (IsAxis(e))
                {
                    if (Mathf.Abs(value) > Mathf.Abs(axis))
                    {
                        axis = value;
                    }
                }
                else
                {
                    buttons += value;
                }
            }
            buttons = Mathf.Clamp(buttons, -1f, 1f);
            return Mathf.Abs(axis) > Mathf.Abs(buttons) ? axis : buttons;
        }

        /// <summary>How long the action has been held, or 0 when it is not.</summary>
        public float GetButtonTimePressed(int actionId)
        {
            Observe();
            ButtonTiming timing = Timing(actionId);
            return timing.pressed ? ReInput.time.unscaledTime - timing.since : 0f;
        }

        /// <summary>How long since the action was released (or since the start if never pressed), or 0 while held.</summary>
        public float GetButtonTimeUnpressed(int actionId)
        {
            Observe();
            ButtonTiming timing = Timing(actionId);
            return timing.pressed ? 0f : ReInput.time.unscaledTime - timing.since;
        }

        ButtonTiming Timing(int actionId)
        {
            ButtonTiming timing;
            if (!timings.TryGetValue(actionId, out timing))
            {
                timing = new ButtonTiming();
                timings[actionId] = timing;
            }
            return timing;
        }

        /// <summary>
        /// Press timing is noted whenever the player is asked anything: an action whose pressed state
        /// differs from the one noted last changed now.
        /// </summary>
        void Observe()
        {
            var pressed = new HashSet<int>();
            foreach (ActionElementMap e in controllers.maps.EnabledBindings())
            {
                Timing(e.actionId);
                if (Pressed(e))
                {
                    pressed.Add(e.actionId);
                }
            }
            float now = ReInput.time.unscaledTime;
            foreach (KeyValuePair<int, ButtonTiming> pair in timings)
            {
                bool isPressed = pressed.Contains(pair.Key);
                if (pair.Value.pressed != isPressed)
                {
                    pair.Value.pressed = isPressed;
                    pair.Value.since = now;
                }
            }
        }

        IEnumerable<ActionElementMap> Bindings(int actionId)
        {
            return controllers.maps.EnabledBindings().Where(e => e.actionId == actionId);
        }

        static bool IsAxis(ActionElementMap e)
        {
            return e.keyCode == KeyCode.None && e.elementType == ControllerElementType.Axis;
        }

        bool Pressed(ActionElementMap e)
        {
            return IsAxis(e) ? Mathf.Abs(Raw(e)) > Joystick.ButtonThreshold : Raw(e) > 0f;
        }

        float Value(ActionElementMap e)
        {
            return e.axisContribution == Pole.Negative ? -Raw(e) : Raw(e);
        }

        /// <summary>The element's own reading: 0 or 1 for a key or button, the axis value for an axis.</summary>
        float Raw(ActionElementMap e)
        {
            if (e.keyCode != KeyCode.None)
            {
                return Input.GetKey(e.keyCode) ? 1f : 0f;
            }
            bool axis = e.elementType == ControllerElementType.Axis;
            switch (e.controllerMap.controllerType)
            {
                case ControllerType.Mouse:
                    return axis ? controllers.Mouse.GetAxis(e.elementIndex) : (Input.GetMouseButton(e.elementIndex) ? 1f : 0f);
                case ControllerType.Joystick:
                    float best = 0f;
                    foreach (Joystick joystick in controllers.joysticks)
                    {
                        float value = axis ? joystick.GetAxis(e.elementIndex) : (joystick.GetButton(e.elementIndex) ? 1f : 0f);
                        if (Mathf.Abs(value) > Mathf.Abs(best))
                        {
                            best = value;
                        }
                    }
                    return best;
                default:
                    return 0f;
            }
        }

        /// <summary>Whether the element was pressed (down) or released (up) in this frame; mouse axes have no press.</summary>
        bool Changed(ActionElementMap e, bool down)
        {
            if (e.keyCode != KeyCode.None)
            {
                return down ? Input.GetKeyDown(e.keyCode) : Input.GetKeyUp(e.keyCode);
            }
            bool axis = e.elementType == ControllerElementType.Axis;
            switch (e.controllerMap.controllerType)
            {
                case ControllerType.Mouse:
                    if (axis)
                    {
                        return false;
                    }
                    return down ? Input.GetMouseButtonDown(e.elementIndex) : Input.GetMouseButtonUp(e.elementIndex);
                case ControllerType.Joystick:
                    foreach (Joystick joystick in controllers.joysticks)
                    {
                        bool changed = axis ? joystick.AxisCrossed(e.elementIndex, down)
                            : (down ? joystick.GetButtonDown(e.elementIndex) : joystick.GetButtonUp(e.elementIndex));
                        if (changed)
                        {
                            return true;
                        }
                    }
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>The player's controllers: the shared keyboard and mouse, the joysticks given to it, and its maps.</summary>
        public sealed class ControllerHelper
        {
            internal readonly List<Joystick> joysticks = new List<Joystick>();

            internal ControllerHelper()
            {
                maps = new MapHelper(this);
            }

            public MapHelper maps { get; private set; }
            public int joystickCount { get { return joysticks.Count; } }
            public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }
            public Keyboard Keyboard { get { return ReInput.controllers.Keyboard; } }
            public Mouse Mouse { get { return ReInput.controllers.Mouse; } }

            /// <summary>Host: connects a joystick to this player.</summary>
            public void AddJoystick(Joystick joystick)
            {
                if (!joysticks.Contains(joystick))
                {
                    joysticks.Add(joystick);
                }
            }

            /// <summary>The keyboard and mouse are always there, joysticks once added; there are no custom controllers.</summary>
            internal bool Has(ControllerType type)
            {
                switch (type)
                {
                    case ControllerType.Keyboard:
                    case ControllerType.Mouse:
                        return true;
                    case ControllerType.Joystick:
                        return joysticks.Count > 0;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// The player's controller maps. Maps whose controller type the player has take part,
            /// keyboard first, then mouse, then joystick, each in the order added.
            /// </summary>
            public sealed class MapHelper
            {
                readonly ControllerHelper owner;
                readonly List<ControllerMap> maps = new List<ControllerMap>();
                readonly List<ControllerMap> defaults = new List<ControllerMap>();

                internal MapHelper(ControllerHelper owner)
                {
                    this.owner = owner;
                }

                /// <summary>Host: adds a map in use and keeps a copy of it as a default of its controller type.</summary>
                public void AddDefaultMap(ControllerMap map)
                {
                    defaults.Add(map.Copy());
                    maps.Add(map);
                }

                /// <summary>Host: adds a map in use that is not a default (as a saved rebinding would be).</summary>
                public void AddMap(ControllerMap map)
                {
                    maps.Add(map);
                }

                /// <summary>A copy of the list, so maps can be reloaded while going through it.</summary>
                public IEnumerable<ControllerMap> GetAllMaps()
                {
                    return Present().ToArray();
                }

                /// <summary>Replaces every map of the controller type with fresh copies of its defaults.</summary>
                public void LoadDefaultMaps(ControllerType controllerType)
                {
                    maps.RemoveAll(m => m.controllerType == controllerType);
                    maps.AddRange(defaults.Where(m => m.controllerType == controllerType).Select(m => m.Copy()));
                }

                public void SetMapsEnabled(bool state, int categoryId)
                {
                    foreach (ControllerMap map in maps)
                    {
                        if (map.categoryId == categoryId)
                        {
                            map.enabled = state;
                        }
                    }
                }

                public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps)
                {
                    return First(Present().Where(m => m.controllerType == controllerType), actionId, skipDisabledMaps);
                }

                public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps)
                {
                    return First(Present(), actionId, skipDisabledMaps);
                }

                static ActionElementMap First(IEnumerable<ControllerMap> candidates, int actionId, bool skipDisabledMaps)
                {
                    return candidates.Where(m => m.enabled || !skipDisabledMaps).SelectMany(m => m.AllMaps).FirstOrDefault(e => e.actionId == actionId);
                }

                IEnumerable<ControllerMap> Present()
                {
                    return maps.Where(m => owner.Has(m.controllerType)).OrderBy(m => (int)m.controllerType);
                }

                internal IEnumerable<ActionElementMap> EnabledBindings()
                {
                    return Present().Where(m => m.enabled).SelectMany(m => m.AllMaps);
                }
            }
        }
    }
}
