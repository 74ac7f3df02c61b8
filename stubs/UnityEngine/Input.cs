// Stand-in for Unity's Input and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        P = 112,
        S = 115
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        // A pressed key reads as down until the end of the current (or, between frames, the next) frame.
        public static void PressKey(KeyCode key)
        {
            lock (down)
            {
                down.Add(key);
            }
        }

        public static void EndFrame()
        {
            lock (down)
            {
                down.Clear();
            }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (down)
            {
                return down.Contains(key);
            }
        }

        // There is no pointer, so no button is held.
        public static bool GetMouseButton(int button)
        {
            return false;
        }
    }
}
