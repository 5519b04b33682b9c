namespace TaskManager.Common.Extensions.String;

public static class PluralizeExtension
{
    /// <summary>
    /// English plural of a singular noun by the regular rules: Cycle gives Cycles, ProjectVisibility
    /// gives ProjectVisibilities, Inbox gives Inboxes. A word that is already plural is not detected.
    /// </summary>
    public static string Pluralize(this string word)
    {
        if (string.IsNullOrEmpty(word))
            return word;

        if (word.Length > 1 && word.EndsWith('y') && !"aeiouAEIOU".Contains(word[^2]))
            return word[..^1] + "ies";

        if (word.EndsWith('s') || word.EndsWith('x') || word.EndsWith('z') || word.EndsWith("ch") || word.EndsWith("sh"))
            return word + "es";

        return word + "s";
    }
}
