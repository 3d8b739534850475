// Stand-in for the Unity engine (not Unity itself): keys, mouse and time, as the host gives them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, A, B, D, E, F, G, H, I, L, O, Q, R, S, W, Minus, Equals,
        Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, UpArrow, DownArrow, LeftArrow, RightArrow
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
        static bool[] buttons = new bool[3], buttonsBefore = new bool[3];
        static float scroll;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && before.Contains(key);
        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonDown(int button) => buttons[button] && !buttonsBefore[button];
        public static bool GetMouseButtonUp(int button) => !buttons[button] && buttonsBefore[button];

        /// <summary>Horizontal (A/D, arrows) and Vertical (W/S, arrows) at -1, 0 or 1, and the wheel.</summary>
        public static float GetAxis(string axis)
        {
            switch (axis)
            {
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
                case "Mouse ScrollWheel": return scroll;
                default: return 0;
            }
        }

        static float Axis(KeyCode key, KeyCode arrow) => GetKey(key) || GetKey(arrow) ? 1 : 0;

        // The host's side: what is held, where the pointer is, and the wheel for the next frame.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key); else held.Remove(key);
        }
        public static void SetMouseButton(int button, bool down) => buttons[button] = down;
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetScroll(float amount) => scroll = amount;

        internal static void EndFrame()
        {
            before = new HashSet<KeyCode>(held);
            buttonsBefore = (bool[])buttons.Clone();
            scroll = 0;
        }

        internal static void Reset()
        {
            held.Clear();
            buttons = new bool[3];
            EndFrame();
        }
    }

    public static class Time
    {
        /// <summary>A fixed sixtieth of a second a frame.</summary>
        public static float deltaTime => 1f / 60f;
    }
}
