/*
 * Treats null, an empty string and the "<unknown>" marker as an unspecified identifier, for raw
 * strings and IIdentityEntity values alike. IsSpecified is the exact negation, so "<system>"
 * counts as specified.
 */
namespace TaskManager.Common;

public static class Id
{
    public const string Unknown = "<unknown>";
    public const string System = "<system>";

    public static bool IsUnspecified(in IIdentityEntity id)
    {
        return string.IsNullOrEmpty(id?.Value) || id.Value == Unknown;
    }

    public static bool IsUnspecified(string? id)
    {
        return string.IsNullOrEmpty(id) || id == Unknown;
    }

    public static bool IsSpecified(in IIdentityEntity id)
    {
        return !string.IsNullOrEmpty(id?.Value) && id.Value != Unknown;
    }

    public static bool IsSpecified(string id)
    {
        return !string.IsNullOrEmpty(id) && id != Unknown;
    }
}
