// Stand-in for UnityEngine.Input and UnityEngine.Cursor: keys, mouse and axes hold the state the host sets; pressed/released edges are taken at each frame start (NextFrame).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Previous = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static string s_Typed = "";

        // Host side: the state of the devices, read by the game from the next frame on.
        public static void SetKey(KeyCode key, bool held) { if (held) s_Held.Add(key); else s_Held.Remove(key); }
        public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void Type(string text) => s_Typed += text;

        // Called by the frame loop at each frame start: keys pressed or released since the last frame become this frame's edges.
        public static void NextFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (KeyCode k in s_Held) if (!s_Previous.Contains(k)) s_Down.Add(k);
            foreach (KeyCode k in s_Previous) if (!s_Held.Contains(k)) s_Up.Add(k);
            s_Previous.Clear();
            s_Previous.UnionWith(s_Held);
            inputString = s_Typed;
            s_Typed = "";
        }

        public static Vector3 mousePosition { get; private set; }
        public static string inputString { get; private set; } = "";
        public static bool anyKey => s_Previous.Count > 0;
        public static bool anyKeyDown => s_Down.Count > 0;

        public static bool GetKey(KeyCode key) => s_Previous.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetKey(string name) => GetKey(ToKeyCode(name));
        public static bool GetKeyDown(string name) => GetKeyDown(ToKeyCode(name));
        public static bool GetKeyUp(string name) => GetKeyUp(ToKeyCode(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        // The engine's key names: "a", "1", "[1]" for the keypad, "space", "left shift", "f1"...
        static KeyCode ToKeyCode(string name)
        {
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            if (name.Length == 3 && name[0] == '[' && char.IsDigit(name[1]) && name[2] == ']') return KeyCode.Keypad0 + (name[1] - '0');
            if (Enum.TryParse(name.Replace(" ", ""), true, out KeyCode key) && !char.IsDigit(name[0])) return key;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
