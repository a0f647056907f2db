// Stand-in for the engine's input (UnityEngine.Input and KeyCode with the engine's numbers): the
// host presses and releases keys and holds axes; a press or release shows for exactly one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new(), down = new(), up = new();
        static readonly List<(KeyCode key, bool press)> queue = new();
        static readonly Dictionary<string, float> axes = new();

        /// <summary>Host: a key goes down (press) or up at the start of the next frame, one change
        /// per key a frame.</summary>
        public static void Queue(KeyCode key, bool press) { lock (queue) queue.Add((key, press)); }
        public static void SetAxis(string axis, float value) { lock (axes) axes[axis] = value; }

        internal static void BeginFrame()
        {
            down.Clear(); up.Clear();
            lock (queue)
            {
                var changed = new HashSet<KeyCode>();
                for (int i = 0; i < queue.Count; i++)
                {
                    var (key, press) = queue[i];
                    if (!changed.Add(key)) continue;
                    queue.RemoveAt(i--);
                    if (press && held.Add(key)) down.Add(key);
                    if (!press && held.Remove(key)) up.Add(key);
                }
            }
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis the host never set gives 0 in this stub, while Unity throws an ArgumentException
        /// for an axis that is not set up in the Input Manager.
        /// </summary>
        public static float GetAxisRaw(string axis) { lock (axes) return axes.TryGetValue(axis, out var v) ? v : 0; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }
}
