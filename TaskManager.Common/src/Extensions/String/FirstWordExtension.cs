namespace TaskManager.Common.Extensions.String;

public static class FirstWordExtension
{
    /// <summary>
    /// Get first word from string
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static string GetFirstWord(this string input)
    {
        // Null, empty or whitespace input is returned as given.
        if (string.IsNullOrWhiteSpace(input))
            return input;

        var trimmed = input.Trim();
        var spaceIndex = trimmed.IndexOf(' ');

        // Only a space splits words, so tabs or newlines do not.
        if (spaceIndex != -1)
            return trimmed[..spaceIndex];

        // With no space the untrimmed input is returned, surrounding whitespace included.
        return input;
    }
}
