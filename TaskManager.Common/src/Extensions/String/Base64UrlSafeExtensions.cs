using System.Text;

namespace TaskManager.Common.Extensions.String;

public static class Base64UrlSafeExtensions
{
    /// <summary>
    /// Turns a Base64 string into its URL-safe form: '+' becomes '-', '/' becomes '_' and the
    /// '=' padding is dropped.
    /// </summary>
    public static string ToBase64UrlSafeString(this string base64)
    {
        return base64.TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    /// <summary>
    /// Decodes a URL-safe Base64 string, with or without padding, to text in the given encoding.
    /// </summary>
    public static string FromBase64UrlSafeString(this string base64UrlSafe, Encoding encoding)
    {
        var base64 = base64UrlSafe.Replace('-', '+').Replace('_', '/');
        base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');

        return encoding.GetString(Convert.FromBase64String(base64));
    }
}
