// Stand-in for the Rewired input library: controller maps and their bindings (action element maps).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>Which way a binding moves its action's axis.</summary>
    public enum Pole
    {
        Positive,
        Negative
    }

    public enum ControllerElementType
    {
        Axis,
        Button
    }

    /// <summary>A set of bindings for one controller type, in a category that can be switched on and off.</summary>
    public sealed class ControllerMap
    {
        readonly List<ActionElementMap> elementMaps;

        public ControllerMap(ControllerType controllerType, int categoryId, bool enabled, params ActionElementMap[] elementMaps)
        {
            this.controllerType = controllerType;
            this.categoryId = categoryId;
            this.enabled = enabled;
            this.elementMaps = elementMaps.ToList();
            foreach (ActionElementMap map in this.elementMaps)
            {
                map.controllerMap = this;
            }
        }

        public ControllerType controllerType { get; private set; }
        public int categoryId { get; private set; }
        public bool enabled { get; set; }
        public IList<ActionElementMap> AllMaps { get { return elementMaps.AsReadOnly(); } }

        internal ControllerMap Copy()
        {
            return new ControllerMap(controllerType, categoryId, enabled, elementMaps.Select(m => m.Copy()).ToArray());
        }
    }

    /// <summary>
    /// One binding: an action id and the element that drives it, either a key or mouse button
    /// (a KeyCode, read with Input.GetKey) or an element of the map's controller by index (mouse
    /// axes 0 "Mouse X", 1 "Mouse Y", 2 "Mouse ScrollWheel" and mouse buttons; joystick axes and buttons).
    /// </summary>
    public sealed class ActionElementMap
    {
        public ActionElementMap(int actionId, string elementIdentifierName, KeyCode keyCode, Pole axisContribution = Pole.Positive)
        {
            this.actionId = actionId;
            this.elementIdentifierName = elementIdentifierName;
            this.keyCode = keyCode;
            elementType = ControllerElementType.Button;
            elementIndex = -1;
            this.axisContribution = axisContribution;
        }

        public ActionElementMap(int actionId, string elementIdentifierName, ControllerElementType elementType, int elementIndex, Pole axisContribution = Pole.Positive)
        {
            this.actionId = actionId;
            this.elementIdentifierName = elementIdentifierName;
            keyCode = KeyCode.None;
            this.elementType = elementType;
            this.elementIndex = elementIndex;
            this.axisContribution = axisContribution;
        }

        public int actionId { get; private set; }
        public string elementIdentifierName { get; private set; }
        public KeyCode keyCode { get; private set; }
        public ControllerElementType elementType { get; private set; }
        public int elementIndex { get; private set; }
        public Pole axisContribution { get; private set; }
        public ControllerMap controllerMap { get; internal set; }

        internal ActionElementMap Copy()
        {
            return keyCode != KeyCode.None
                ? new ActionElementMap(actionId, elementIdentifierName, keyCode, axisContribution)
                : new ActionElementMap(actionId, elementIdentifierName, elementType, elementIndex, axisContribution);
        }
    }
}
