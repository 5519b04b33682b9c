/*
 * Parses a width-by-height size from text and holds it as two integers that only the constructor
 * sets.
 */
using System.Text.RegularExpressions;

namespace TaskManager.Application.Attachments;

public class ImageSize
{
    /// <summary>
    /// The pattern is not anchored, so the first match anywhere counts: "thumb_200x150.png" yields
    /// width 200 and height 150.
    /// </summary>
    private static readonly Regex ImageSizeRegex = new("(\\d+)x(\\d+)");

    public int Width { get; private set; }

    public int Height { get; private set; }

    public ImageSize(int width, int height)
    {
        Width = width;
        Height = height;
    }

    public static bool TryParse(string input, out ImageSize imageSize)
    {
        if (input == null)
        {
            imageSize = null;
            return false;
        }
        var match = ImageSizeRegex.Match(input);
        if (!match.Success)
        {
            imageSize = null;
            return false;
        }
        // Digit runs too long for int, such as "99999999999x1", fail here and return false instead
        // of throwing.
        if (!int.TryParse(match.Groups[1].Value, out var width) || !int.TryParse(match.Groups[2].Value, out var height))
        {
            imageSize = null;
            return false;
        }
        imageSize = new ImageSize(width, height);
        return true;
    }
}
