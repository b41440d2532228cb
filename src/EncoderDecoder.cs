/*
 * Wraps XOREncoderDecoder with a fixed key built once in the static constructor and adds typed
 * helpers on top. Ints and floats go through their string form, and lists are joined with ";"
 * before encoding. Every decoder takes or supplies a fallback, so a string that decodes to empty
 * yields the default or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public static class EncoderDecoder {

    private static string password;

    static EncoderDecoder()
    {
        password = "KEY_";
        password = password + "PLACEHOLDER";
    }

    public static string Encode(string data)
    {
        return XOREncoderDecoder.Encode(data, password);
    }

    public static string Decode(string data, string defaultValue)
    {
        string decoded = XOREncoderDecoder.Decode(data, password);
        if (string.IsNullOrEmpty(decoded))
        {
            return defaultValue;
        }

        return decoded;
    }

    public static string EncodeInt(int value)
    {
        return Encode(value.ToString());
    }

    /// <summary>
    /// A decoded value that is missing or not an integer, such as "12.5", returns defaultValue.
    /// </summary>
    public static int DecodeInt(string encodedValue, int defaultValue)
    {
        string decoded = Decode(encodedValue, string.Empty);
        int result = defaultValue;

        if (int.TryParse(decoded, out result))
        {
            return result;
        }

        return defaultValue;
    }

    public static string EncodeFloat(float value)
    {
        // InvariantCulture keeps the decimal separator as "." so DecodeFloat, which parses with
        // the same culture, reads the value back on any device locale.
        return Encode(value.ToString(CultureInfo.InvariantCulture));
    }

    public static float DecodeFloat(string encodedValue, float defaultValue)
    {
        string decoded = Decode(encodedValue, string.Empty);
        float result = defaultValue;

        if (float.TryParse(decoded, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, 
            CultureInfo.InvariantCulture, out result))
        {
            return result;
        }

        return defaultValue;
    }

    public static string EncodeListInt(List<int> values)
    {
        List<string> list = new List<string>();
        foreach (int v in values)
        {
            list.Add(v.ToString());
        }

        string combined = string.Join(";", list.ToArray());
        return Encode(combined);
    }

    public static List<int> DecodeListInt(string encodedValue)
    {
        string decoded = Decode(encodedValue, string.Empty);
        // Empty pieces are dropped and unparsable pieces skipped, so "3;;x;5" decodes to [3, 5].
        string[] split = decoded.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        List<int> result = new List<int>();

        foreach (string s in split)
        {
            int i = 0;
            if (Int32.TryParse(s, out i))
            {
                result.Add(i);
            }
        }

        return result;
    }

    /// <summary>
    /// Items are not escaped: a string containing ";" comes back as separate items on decode, and
    /// empty strings are lost.
    /// </summary>
    public static string EncodeListString(List<string> values)
    {
        string combined = string.Join(";", values.ToArray());
        return Encode(combined);
    }

    public static List<string> DecodeListString(string encodedValue)
    {
        string decoded = Decode(encodedValue, string.Empty);
        string[] split = decoded.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

        return new List<string>(split);
    }
}
