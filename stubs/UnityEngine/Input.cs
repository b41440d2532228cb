// Stand-in for Unity's Input, written for this project: keys held by the player (edges per
// frame) and a settable acceleration.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Print, LeftShift,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    /// <summary>
    /// Key states change only at the start of a frame: SetKeyHeld applies from the next one.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> mWanted = new HashSet<KeyCode>();
        private static HashSet<KeyCode> mHeld = new HashSet<KeyCode>();
        private static HashSet<KeyCode> mHeldBefore = new HashSet<KeyCode>();

        public static Vector3 acceleration { get; set; }

        public static void SetKeyHeld(KeyCode key, bool held)
        {
            if (held)
            {
                mWanted.Add(key);
            }
            else
            {
                mWanted.Remove(key);
            }
        }

        public static bool GetKey(KeyCode key)
        {
            return mHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return mHeld.Contains(key) && !mHeldBefore.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !mHeld.Contains(key) && mHeldBefore.Contains(key);
        }

        internal static void NextFrame()
        {
            mHeldBefore = mHeld;
            mHeld = new HashSet<KeyCode>(mWanted);
        }
    }
}
