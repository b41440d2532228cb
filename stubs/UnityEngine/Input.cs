// Stand-in for Unity's Input, written for this project: keys held by the player (edges per
// frame) and a settable acceleration.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape, Print, UpArrow, DownArrow, RightArrow, LeftArrow, A, H, N, Z, F1,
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
