// Stand-in for Rewired's ReInput: players, actions, categories and controllers kept in memory; no device but UnityEngine.Input is read.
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
        Joystick
    }

    public enum InputActionType
    {
        Axis,
        Button
    }

    public enum AxisRange
    {
        Full,
        Positive,
        Negative
    }

    public enum Pole
    {
        Positive,
        Negative
    }

    /// <summary>
    /// Only Update exists in this stub; Rewired also has FixedUpdate and OnGUI.
    /// </summary>
    public enum UpdateLoopType
    {
        Update
    }

    public enum InputActionEventType
    {
        ButtonJustPressed,
        ButtonPressed,
        ButtonJustReleased,
        AxisActiveOrJustInactive
    }

    public enum AxisCoordinateMode
    {
        Absolute,
        Relative
    }

    public abstract class Controller
    {
        public abstract class Extension
        {
        }

        public readonly ControllerType type;
        public readonly int id;
        public readonly string name;

        protected Controller(ControllerType type, int id, string name)
        {
            this.type = type;
            this.id = id;
            this.name = name;
        }
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(ControllerType.Keyboard, 0, "Keyboard")
        {
        }
    }

    public sealed class Mouse : Controller
    {
        internal Mouse() : base(ControllerType.Mouse, 0, "Mouse")
        {
        }
    }

    // A gamepad the host names as the source of its input.
    public sealed class Joystick : Controller
    {
        public Joystick(int id, string name) : base(ControllerType.Joystick, id, name)
        {
        }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
    }

    public class ControllerAssignmentChangedEventArgs : EventArgs
    {
        public Controller controller;
    }

    public class InputAction
    {
        public readonly int id;
        public readonly string name;
        public InputActionType type { get; internal set; } = InputActionType.Button;

        internal InputAction(int id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }

    public static class ReInput
    {
        public class PlayerHelper
        {
            public readonly List<Player> AllPlayers = new List<Player>();

            // The input configuration is not loaded, so a player exists once the game names it; it gets back the maps saved by userDataStore.
            public Player GetPlayer(string name)
            {
                // An unknown name makes a new player in this stub, unlike Rewired, which gives
                // null for a name its configuration lacks.
                Player player = AllPlayers.Find(p => p.name == name);
                if (player == null)
                {
                    AllPlayers.Add(player = new Player(AllPlayers.Count, name));
                    userDataStore.Load(player);
                }
                return player;
            }
        }

        public class ControllerHelper
        {
            public readonly Keyboard Keyboard = new Keyboard();
            public readonly Mouse Mouse = new Mouse();
            Controller _lastActive;
            Action<Controller> _lastActiveChanged;

            /// <summary>
            /// Only the keyboard and mouse are searched here, so asking for a Joystick always gives
            /// null; Rewired also finds its joysticks.
            /// </summary>
            public T GetController<T>(int controllerId) where T : Controller
            {
                return new Controller[] { Keyboard, Mouse }.OfType<T>().FirstOrDefault(c => c.id == controllerId);
            }

            public void AddLastActiveControllerChangedDelegate(Action<Controller> callback)
            {
                _lastActiveChanged += callback;
            }

            public void RemoveLastActiveControllerChangedDelegate(Action<Controller> callback)
            {
                _lastActiveChanged -= callback;
            }

            internal void SetLastActive(Controller controller)
            {
                if (controller != _lastActive)
                {
                    _lastActive = controller;
                    _lastActiveChanged?.Invoke(controller);
                }
            }
        }

        // Actions and categories are made when the game first names them; ids are their order.
        public class MappingHelper
        {
            readonly List<InputAction> _actions = new List<InputAction>();
            public readonly List<string> ActionCategories = new List<string>();

            /// <summary>
            /// An unknown name adds a new action in this stub, unlike Rewired, which gives null for
            /// a name its configuration lacks.
            /// </summary>
            public InputAction GetAction(string name)
            {
                InputAction action = _actions.Find(a => a.name == name);
                if (action == null)
                {
                    _actions.Add(action = new InputAction(_actions.Count, name));
                }
                return action;
            }

            public InputAction GetAction(int actionId)
            {
                return actionId >= 0 && actionId < _actions.Count ? _actions[actionId] : null;
            }

            // Without a configuration the default map of a category is empty.
            public ControllerMap GetControllerMapInstance(Controller controller, int categoryId, int layoutId)
            {
                return new ControllerMap(controller.type, controller.id, categoryId);
            }

            internal int CategoryId(string name)
            {
                if (!ActionCategories.Contains(name))
                {
                    ActionCategories.Add(name);
                }
                return ActionCategories.IndexOf(name);
            }
        }

        // Keeps each player's maps in PlayerPrefs: "type,controllerId,category" then ";element,range,contribution,action" per element map, maps joined by '|'.
        public class UserDataStore
        {
            public void Save()
            {
                foreach (Player player in players.AllPlayers)
                {
                    PlayerPrefs.SetString("RewiredMaps_" + player.name, string.Join("|", player.controllers.maps.AllMaps.Select(m =>
                        $"{(int)m.controllerType},{m.controllerId},{mapping.ActionCategories[m.categoryId]}" + string.Concat(m.AllMaps.Select(e =>
                            $";{e.elementIdentifierId},{(int)e.axisRange},{(int)e.axisContribution},{e.action.name}")))));
                }
                PlayerPrefs.Save();
            }

            internal void Load(Player player)
            {
                foreach (string map in PlayerPrefs.GetString("RewiredMaps_" + player.name, "").Split('|', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] elements = map.Split(';'), head = elements[0].Split(',', 3);
                    ControllerMap controllerMap = player.controllers.maps.GetFirstMapInCategory((ControllerType)int.Parse(head[0]), int.Parse(head[1]), head[2]);
                    foreach (string element in elements.Skip(1))
                    {
                        string[] f = element.Split(',', 4);
                        controllerMap.CreateElementMap(new ElementAssignment(int.Parse(f[0]), (AxisRange)int.Parse(f[1]), mapping.GetAction(f[3]).id, (Pole)int.Parse(f[2])));
                    }
                }
            }
        }

        public static bool isReady { get; private set; }
        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();
        public static readonly MappingHelper mapping = new MappingHelper();
        public static readonly UserDataStore userDataStore = new UserDataStore();

        public static event Action InitializedEvent;
        /// <summary>
        /// Nothing in this stub raises these connection events, unlike Rewired, which raises them
        /// when a joystick connects or disconnects.
        /// </summary>
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        // A new start of the game (host and tests): each player is made again when next named, with the maps saved for it.
        public static void Reset()
        {
            players.AllPlayers.Clear();
        }

        // The host calls this once per frame, after the engine's frame: the first call finishes initialising;
        // each call sends the players' input events of the frame, closes their button edges and lets listening input mappers poll the keys.
        public static void Tick()
        {
            if (!isReady)
            {
                isReady = true;
                InitializedEvent?.Invoke();
            }
            foreach (Player player in players.AllPlayers.ToArray())
            {
                player.EndFrame();
            }
            InputMapper.PollAll();
        }
    }
}
