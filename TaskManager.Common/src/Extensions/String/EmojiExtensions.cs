/*
 * Decides whether a string begins with an emoji. It takes the first text element (grapheme
 * cluster) of the string and tests that element's first code point against three fixed numeric
 * ranges.
 */
using System.Globalization;

namespace TaskManager.Common.Extensions.String;

public static class EmojiExtensions
{
    /// <summary>
    /// Checks whether target line begins with an emoji from the supported Unicode ranges
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static bool StartsWithEmoji(this string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        // Text elements keep a surrogate pair or a combining sequence together, so the first
        // element holds the whole leading character.
        TextElementEnumerator enumerator = System.Globalization.StringInfo.GetTextElementEnumerator(text);
        if (!enumerator.MoveNext())
        {
            return false;
        }
        var firstComposedChar = enumerator.GetTextElement();
        var length = firstComposedChar.Length;
        if (length == 0)
        {
            return false;
        }

        //check https://stackoverflow.com/a/24287188
        int utf32Char = char.ConvertToUtf32(firstComposedChar, 0);

        // Only the element's first code point is tested. For example, 127744 falls in the first
        // range and returns true, and 65 misses all three and returns false.
        if ((utf32Char >= 127744 && utf32Char <= 129535)
            || (utf32Char >= 9728 && utf32Char <= 10175)
            || (utf32Char >= 126976 && utf32Char <= 127743))
        {
            return true;
        }

        return false;
    }
}
