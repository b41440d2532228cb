// Stand-in for Unity's phone pieces (Screen, ScreenCapture, TouchScreenKeyboard, the Android Java
// bridge), written for this project: a 1280 x 720 screen, blank screenshots, a keyboard the player
// types into, and Java calls that are recorded rather than made.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1280;

        public static int height => 720;
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// As Unity writes a capture after its frame is drawn: at the start of the next frame,
        /// writes an empty file of that name into the data folder and prints "screenshot: FILE".
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(Application.persistentDataPath, filename);
            Engine.Post(() =>
            {
                File.WriteAllBytes(path, new byte[0]);
                Engine.Print("screenshot: " + filename);
            });
        }
    }

    /// <summary>
    /// Open keyboards wait until the player types (FinishOpen).
    /// </summary>
    public class TouchScreenKeyboard
    {
        private static readonly List<TouchScreenKeyboard> mOpen = new List<TouchScreenKeyboard>();

        public string text { get; private set; }

        public bool done { get; private set; }

        public static TouchScreenKeyboard Open(string text)
        {
            var keyboard = new TouchScreenKeyboard { text = text };
            mOpen.Add(keyboard);
            return keyboard;
        }

        /// <summary>
        /// The most recently opened keyboard that is not done gets text and is done; false when
        /// none is open.
        /// </summary>
        public static bool FinishOpen(string text)
        {
            if (0 == mOpen.Count)
            {
                return false;
            }
            TouchScreenKeyboard keyboard = mOpen[mOpen.Count - 1];
            mOpen.Remove(keyboard);
            keyboard.text = text;
            keyboard.done = true;
            return true;
        }
    }

    /// <summary>
    /// A Java object that records the calls made on it as "method=arg,arg". Calling
    /// startActivity prints "share: " and the calls recorded on the intent given.
    /// </summary>
    public class AndroidJavaObject
    {
        private readonly string mName;
        private readonly List<string> mCalls = new List<string>();

        public AndroidJavaObject(string className)
        {
            mName = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Record<object>(methodName, args);
            if ("startActivity" == methodName)
            {
                Engine.Print("share: " + string.Join(" ", ((AndroidJavaObject)args[0]).mCalls));
            }
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Record<T>(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Record<T>(methodName, args);
        }

        /// <summary>
        /// A string field gives its Android value ("ACTION_SEND": "android.intent.action.SEND");
        /// an object field a new object named after it.
        /// </summary>
        public T GetStatic<T>(string fieldName)
        {
            int split = fieldName.IndexOf('_');
            string value = split < 0 ? fieldName : "android.intent." + fieldName.Substring(0, split).ToLowerInvariant() + "." + fieldName.Substring(split + 1);
            return (T)(typeof(T) == typeof(string) ? value : (object)new AndroidJavaObject(fieldName));
        }

        public override string ToString()
        {
            return mName;
        }

        /// <summary>
        /// Records the call; an object result is a new object named after the arguments.
        /// </summary>
        private T Record<T>(string methodName, object[] args)
        {
            mCalls.Add(0 == args.Length ? methodName : methodName + "=" + string.Join(",", args));
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(string.Join(",", args)) : default;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
