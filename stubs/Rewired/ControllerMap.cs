// Stand-in for Rewired's controller maps: the element-to-action bindings the game assigns and remaps, kept in memory.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class ControllerMap
    {
        public ControllerType controllerType { get; internal set; }
        public int controllerId { get; internal set; }
        public readonly int categoryId;
        public bool enabled = true;
        readonly List<ActionElementMap> _elementMaps = new List<ActionElementMap>();

        internal ControllerMap(ControllerType controllerType, int controllerId, int categoryId)
        {
            this.controllerType = controllerType;
            this.controllerId = controllerId;
            this.categoryId = categoryId;
        }

        public IList<ActionElementMap> AllMaps => _elementMaps;

        /// <summary>
        /// This always succeeds without checking the element or action, unlike Rewired, whose
        /// version returns false when it cannot make the map.
        /// </summary>
        public bool CreateElementMap(ElementAssignment assignment)
        {
            _elementMaps.Add(new ActionElementMap(this, assignment));
            return true;
        }

        public bool DeleteElementMap(int elementMapId)
        {
            return _elementMaps.RemoveAll(e => e.id == elementMapId) > 0;
        }
    }

    public class ActionElementMap
    {
        static int _nextId;
        public readonly int id = _nextId++;
        public readonly ControllerMap controllerMap;
        public readonly int actionId;
        public readonly AxisRange axisRange;
        public readonly Pole axisContribution;
        public int elementIdentifierId { get; internal set; }

        internal ActionElementMap(ControllerMap controllerMap, ElementAssignment assignment)
        {
            this.controllerMap = controllerMap;
            elementIdentifierId = assignment.elementIdentifierId;
            actionId = assignment.actionId;
            axisRange = assignment.axisRange;
            axisContribution = assignment.axisContribution;
        }

        public InputAction action => ReInput.mapping.GetAction(actionId);

        // Keyboard keys and mouse buttons are identified by their KeyCode.
        public string elementIdentifierName => controllerMap.controllerType == ControllerType.Joystick ? "Element " + elementIdentifierId : ((KeyCode)elementIdentifierId).ToString();
    }

    public struct ElementAssignment
    {
        public int elementIdentifierId;
        public AxisRange axisRange;
        public int actionId;
        public Pole axisContribution;

        public ElementAssignment(int elementIdentifierId, AxisRange axisRange, int actionId, Pole axisContribution)
        {
            this.elementIdentifierId = elementIdentifierId;
            this.axisRange = axisRange;
            this.actionId = actionId;
            this.axisContribution = axisContribution;
        }

        public InputAction action => ReInput.mapping.GetAction(actionId);
    }

    public struct ControllerPollingInfo
    {
        public readonly KeyCode keyboardKey;

        internal ControllerPollingInfo(KeyCode keyboardKey)
        {
            this.keyboardKey = keyboardKey;
        }
    }
}
