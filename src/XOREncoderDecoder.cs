using System;
using System.Text;

/// <summary>
/// XORs text with a password and stores the result as Base64, so it is safe to keep as text.
/// </summary>
public static class XOREncoderDecoder
{
    public static string Encode(string text, string password)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(Xor(text ?? string.Empty, password)));
    }

    /// <summary>
    /// Empty or malformed input gives an empty string, so the caller's defaults hold.
    /// </summary>
    public static string Decode(string data, string password)
    {
        if (string.IsNullOrEmpty(data))
        {
            return string.Empty;
        }

        try
        {
            return Xor(Encoding.UTF8.GetString(Convert.FromBase64String(data)), password);
        }
        catch (FormatException)
        {
            return string.Empty;
        }
    }

    private static string Xor(string text, string password)
    {
        var result = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            result.Append((char)(text[i] ^ password[i % password.Length]));
        }

        return result.ToString();
    }
}
