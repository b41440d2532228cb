// Stand-in for Unity's PlayerPrefs, written for this project: the strings the game saves, kept in
// playerprefs.txt in Application.persistentDataPath, one "key<TAB>value" a line with backslash,
// tab and line breaks escaped.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Read from the file on first use; Save writes it.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> mValues;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (null == mValues)
                {
                    mValues = new Dictionary<string, string>();
                    foreach (string line in File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0])
                    {
                        string[] parts = line.Split('\t');
                        mValues[Unescape(parts[0])] = Unescape(parts[1]);
                    }
                }
                return mValues;
            }
        }

        public static void SetString(string key, string value) => Values[key] = value;

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        /// <summary>
        /// Values reach playerprefs.txt only when Save is called, and never when the game quits,
        /// unlike Unity, which also writes preferences to disk when the application quits.
        /// </summary>
        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(kv => Escape(kv.Key) + "\t" + Escape(kv.Value)));
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if ('\\' == c && i + 1 < s.Length)
                {
                    c = s[++i];
                    c = 't' == c ? '\t' : 'n' == c ? '\n' : 'r' == c ? '\r' : c;
                }
                b.Append(c);
            }
            return b.ToString();
        }
    }
}
