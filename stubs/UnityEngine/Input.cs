// Stand-in for part of the game engine (UnityEngine): input devices as a state that the host sets
// (Set* members are the host's side: the keyboard, mouse and joysticks).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), prevKeys = new HashSet<KeyCode>();
        static readonly HashSet<string> buttons = new HashSet<string>(), prevButtons = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static string[] joysticks = new string[0];

        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; set; }

        public static string inputString { get; set; } = "";

        public static bool mousePresent => true;

        /// <summary>
        /// Fixed to 0 in this stub; Unity counts the touches on the screen.
        /// </summary>
        public static int touchCount => 0;

        // host side

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                keys.Add(key);
            }
            else
            {
                keys.Remove(key);
            }
        }

        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);

        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static void SetButton(string buttonName, bool down)
        {
            if (down)
            {
                buttons.Add(buttonName);
            }
            else
            {
                buttons.Remove(buttonName);
            }
        }

        public static void SetJoystickNames(params string[] names) => joysticks = names ?? new string[0];

        internal static void EndFrame()
        {
            prevKeys.Clear();
            prevKeys.UnionWith(keys);
            prevButtons.Clear();
            prevButtons.UnionWith(buttons);
            mouseScrollDelta = Vector2.zero;
            inputString = "";
        }

        internal static void Reset()
        {
            keys.Clear();
            ResetInputAxes();
            joysticks = new string[0];
            mousePosition = Vector3.zero;
        }

        // engine side

        public static bool GetKey(KeyCode key) => keys.Contains(key);

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !prevKeys.Contains(key);

        public static bool GetKeyUp(KeyCode key) => !keys.Contains(key) && prevKeys.Contains(key);

        public static bool GetKey(string name) => GetKey(ToKeyCode(name));

        public static bool GetKeyDown(string name) => GetKeyDown(ToKeyCode(name));

        public static bool GetKeyUp(string name) => GetKeyUp(ToKeyCode(name));

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>
        /// A button name that was never set gives false here, unlike Unity, which throws an
        /// ArgumentException for a button not set up in the Input Manager.
        /// </summary>
        public static bool GetButton(string buttonName) => buttons.Contains(buttonName);

        public static bool GetButtonDown(string buttonName) => buttons.Contains(buttonName) && !prevButtons.Contains(buttonName);

        public static bool GetButtonUp(string buttonName) => !buttons.Contains(buttonName) && prevButtons.Contains(buttonName);

        public static bool anyKey => keys.Count > 0 || buttons.Count > 0;

        public static bool anyKeyDown => keys.Any(k => !prevKeys.Contains(k)) || buttons.Any(b => !prevButtons.Contains(b));

        /// <summary>
        /// Gives the raw value in this stub; Unity smooths keyboard axes with the sensitivity and
        /// gravity from the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        /// <summary>
        /// An axis name that was not set and is not one of the three below gives 0 here; Unity
        /// throws an ArgumentException for an axis not set up.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            if (axes.TryGetValue(axisName, out float v))
            {
                return v;
            }
            switch (axisName)
            {
                case "Horizontal":
                    return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1f : 0f);
                case "Vertical":
                    return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1f : 0f) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1f : 0f);
                case "Mouse ScrollWheel":
                    return mouseScrollDelta.y * 0.1f;
            }
            return 0f;
        }

        public static string[] GetJoystickNames() => (string[])joysticks.Clone();

        public static void ResetInputAxes()
        {
            axes.Clear();
            buttons.Clear();
            prevButtons.Clear();
            prevKeys.Clear();
            prevKeys.UnionWith(keys);
            mouseScrollDelta = Vector2.zero;
            inputString = "";
        }

        // engine key names: "a", "1", "space", "left shift", "up", "[1]", "f1", "mouse 0", "joystick button 0", "joystick 1 button 0"
        static KeyCode ToKeyCode(string name)
        {
            string n = (name ?? "").Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z')
            {
                return KeyCode.A + (n[0] - 'a');
            }
            if (n.Length == 1 && char.IsDigit(n[0]))
            {
                return KeyCode.Alpha0 + (n[0] - '0');
            }
            if (n.Length == 3 && n[0] == '[' && char.IsDigit(n[1]))
            {
                return KeyCode.Keypad0 + (n[1] - '0');
            }
            string[] w = n.Split(' ');
            if (w.Length == 2 && w[0] == "mouse")
            {
                return KeyCode.Mouse0 + int.Parse(w[1]);
            }
            if (w.Length == 3 && w[0] == "joystick")
            {
                return KeyCode.JoystickButton0 + int.Parse(w[2]);
            }
            if (w.Length == 4 && w[0] == "joystick")
            {
                return KeyCode.JoystickButton0 + 20 * int.Parse(w[1]) + int.Parse(w[3]);
            }
            switch (n)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.KeypadEnter;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left cmd": return KeyCode.LeftCommand;
                case "right cmd": return KeyCode.RightCommand;
                case "page up": return KeyCode.PageUp;
                case "page down": return KeyCode.PageDown;
            }
            string joined = string.Concat(w.Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p.Substring(1)));
            if (Enum.TryParse(joined, out KeyCode k))
            {
                return k;
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
