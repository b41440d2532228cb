// Stand-in for Unity's PlayerPrefs, written for this project: typed values kept in
// playerprefs.txt in Application.persistentDataPath, one "type<TAB>key<TAB>value" a line with
// backslash, tab and line breaks escaped.
using System.Collections.Generic;
using System.Globalization;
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
        private static Dictionary<string, object> mValues;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (null == mValues)
                {
                    mValues = new Dictionary<string, object>();
                    foreach (string line in File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0])
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length < 3)
                        {
                            continue;
                        }
                        string value = Unescape(parts[2]);
                        mValues[Unescape(parts[1])] = "i" == parts[0] ? int.Parse(value, CultureInfo.InvariantCulture)
                            : "f" == parts[0] ? float.Parse(value, CultureInfo.InvariantCulture) : (object)value;
                    }
                }
                return mValues;
            }
        }

        public static void SetString(string key, string value) => Values[key] = value;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0)
        {
            return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(kv => (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Escape(kv.Key)
                + "\t" + Escape(System.Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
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
