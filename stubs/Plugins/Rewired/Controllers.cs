// Stand-in for the Rewired input library: controllers (keyboard, mouse, joysticks) and their axes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom
    }

    public abstract class Controller
    {
        /// <summary>What GetLastTimeAnyButtonPressed gives before any press: long ago, so never recent.</summary>
        internal const float Never = float.NegativeInfinity;

        /// <summary>The unscaled time at which a button of this controller was last down.</summary>
        public abstract float GetLastTimeAnyButtonPressed();

        public sealed class Axis
        {
            readonly Func<float> source;
            internal float current;

            internal Axis(Func<float> source)
            {
                this.source = source;
            }

            public float value { get { return source != null ? source() : current; } }
        }
    }

    public abstract class ControllerWithAxes : Controller
    {
        readonly List<Axis> axes;

        internal ControllerWithAxes(IEnumerable<Axis> axes)
        {
            this.axes = axes.ToList();
        }

        public IList<Axis> Axes { get { return axes.AsReadOnly(); } }

        /// <summary>An index the controller does not have reads 0.</summary>
        public float GetAxis(int index)
        {
            return index >= 0 && index < axes.Count ? axes[index].value : 0f;
        }
    }

    /// <summary>Reads the engine's key state; every KeyCode below Mouse0 is a keyboard key.</summary>
    public sealed class Keyboard : Controller
    {
        static readonly KeyCode[] Keys = ((KeyCode[])Enum.GetValues(typeof(KeyCode))).Where(k => k != KeyCode.None && k < KeyCode.Mouse0).ToArray();
        float lastPressed = Never;

        /// <summary>Looked at on each call: a key held or pressed now moves the time to now.</summary>
        public override float GetLastTimeAnyButtonPressed()
        {
            foreach (KeyCode key in Keys)
            {
                if (Input.GetKey(key) || Input.GetKeyDown(key))
                {
                    lastPressed = ReInput.time.unscaledTime;
                    break;
                }
            }
            return lastPressed;
        }
    }

    /// <summary>Axes 0, 1 and 2 are the engine's "Mouse X", "Mouse Y" and "Mouse ScrollWheel"; buttons are KeyCode.Mouse0 on.</summary>
    public sealed class Mouse : ControllerWithAxes
    {
        internal const int ButtonCount = 7;
        float lastPressed = Never;

        internal Mouse() : base(new[]
        {
            new Axis(() => Input.GetAxis("Mouse X")),
            new Axis(() => Input.GetAxis("Mouse Y")),
            new Axis(() => Input.GetAxis("Mouse ScrollWheel"))
        })
        {
        }

        public Vector2 screenPosition
        {
            get
            {
                Vector3 position = Input.mousePosition;
                return new Vector2(position.x, position.y);
            }
        }

        /// <summary>Looked at on each call: a button held or pressed now moves the time to now.</summary>
        public override float GetLastTimeAnyButtonPressed()
        {
            for (int i = 0; i < ButtonCount; i++)
            {
                if (Input.GetMouseButton(i) || Input.GetMouseButtonDown(i))
                {
                    lastPressed = ReInput.time.unscaledTime;
                    break;
                }
            }
            return lastPressed;
        }
    }

    /// <summary>
    /// A joystick whose axes and buttons the host sets (SetAxisValue, SetButtonValue). A change made
    /// between frames reads as a press or release through the next frame.
    /// </summary>
    public sealed class Joystick : ControllerWithAxes
    {
        /// <summary>An axis bound to a button action counts as pressed beyond this value.</summary>
        internal const float ButtonThreshold = 0.5f;

        readonly bool[] buttons;
        readonly bool[] previousButtons;
        readonly int[] buttonChangeFrame;
        readonly float[] previousAxes;
        readonly int[] axisChangeFrame;
        float lastPressed = Never;

        public Joystick(int axisCount, int buttonCount, bool supportsVibration)
            : base(Enumerable.Range(0, axisCount).Select(i => new Axis(null)))
        {
            buttons = new bool[buttonCount];
            previousButtons = new bool[buttonCount];
            buttonChangeFrame = Enumerable.Repeat(-1, buttonCount).ToArray();
            previousAxes = new float[axisCount];
            axisChangeFrame = Enumerable.Repeat(-1, axisCount).ToArray();
            this.supportsVibration = supportsVibration;
        }

        public bool supportsVibration { get; private set; }
        public float vibrationLeftMotor { get; private set; }
        public float vibrationRightMotor { get; private set; }

        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
            if (!supportsVibration)
            {
                return;
            }
            vibrationLeftMotor = Mathf.Clamp01(leftMotorLevel);
            vibrationRightMotor = Mathf.Clamp01(rightMotorLevel);
        }

        public void StopVibration()
        {
            vibrationLeftMotor = 0f;
            vibrationRightMotor = 0f;
        }

        /// <summary>Host: moves an axis, from -1 to 1.</summary>
        public void SetAxisValue(int index, float value)
        {
            Axis axis = Axes[index];
            previousAxes[index] = axis.current;
            axis.current = Mathf.Clamp(value, -1f, 1f);
            axisChangeFrame[index] = Time.frameCount + 1;
        }

        /// <summary>Host: presses or releases a button.</summary>
        public void SetButtonValue(int index, bool pressed)
        {
            previousButtons[index] = buttons[index];
            buttons[index] = pressed;
            buttonChangeFrame[index] = Time.frameCount + 1;
            if (pressed || previousButtons[index])
            {
                lastPressed = ReInput.time.unscaledTime;
            }
        }

        public override float GetLastTimeAnyButtonPressed()
        {
            if (buttons.Any(b => b))
            {
                lastPressed = ReInput.time.unscaledTime;
            }
            return lastPressed;
        }

        internal bool GetButton(int index)
        {
            return index >= 0 && index < buttons.Length && buttons[index];
        }

        internal bool GetButtonDown(int index)
        {
            return GetButton(index) && !previousButtons[index] && Recent(buttonChangeFrame[index]);
        }

        internal bool GetButtonUp(int index)
        {
            return index >= 0 && index < buttons.Length && !buttons[index] && previousButtons[index] && Recent(buttonChangeFrame[index]);
        }

        /// <summary>Whether the axis went past the button threshold (down) or back within it (up) in this frame.</summary>
        internal bool AxisCrossed(int index, bool down)
        {
            if (index < 0 || index >= previousAxes.Length || !Recent(axisChangeFrame[index]))
            {
                return false;
            }
            bool now = Mathf.Abs(GetAxis(index)) > ButtonThreshold;
            bool before = Mathf.Abs(previousAxes[index]) > ButtonThreshold;
            return down ? now && !before : !now && before;
        }

        static bool Recent(int frame)
        {
            return Time.frameCount <= frame;
        }
    }
}
