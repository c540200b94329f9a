// Stand-in for the legacy UnityEngine.Input manager and KeyCode: reads the key and mouse state a host sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static readonly bool[] mouseButtons = new bool[3];

        /// <summary>Pointer position in screen pixels, origin at the bottom-left.</summary>
        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// Unlike Unity, which reads the devices each frame, the state here changes only through
        /// SetKey and SetMouseButton, so a key or button stays down until the host releases it.
        /// </summary>
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetMouseButton(int button) => button >= 0 && button < mouseButtons.Length && mouseButtons[button];

        // ---- host side ----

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

        public static void SetMouseButton(int button, bool down) => mouseButtons[button] = down;

        public static void SetMousePosition(Vector3 position) => mousePosition = position;
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308
    }
}
