/*
 * Builds an uppercase abbreviation from a display name. Parentheses are dropped and the text is
 * split on spaces. The result is the first letters of the first two words, or the first two
 * letters of a lone word. It is then passed through the injected folding service and upper-cased.
 */
using System.Linq;
using TaskManager.Common.Text;

namespace TaskManager.Domain;


public class ShortNameBuilderService : IBuildShortName
{
    private readonly IAsciiFolding _asciiFolding;
    public ShortNameBuilderService(IAsciiFolding asciiFolding)
    {
        _asciiFolding = asciiFolding;
    }
    
    public string? Build(string displayName)
    {
        if (string.IsNullOrEmpty(displayName)) return null;

        string? result = null;

        var words = displayName.Trim()
            .Replace("(", "")
            .Replace(")", "")
            .Split(new string[] { " " },System.StringSplitOptions.RemoveEmptyEntries)
            .Where(x => x.Length > 0)
            .ToArray();
        
        if (words.Count() > 1)
        {
            // For example, "Ann (Lee) Cole" gives AL, and any words after the second are ignored.
            result = $"{words[0][0]}{words[1][0]}";
        }
        else if (words.Length == 1 && words[0].Length > 0)
        {
            var word = words[0];

            result = word.Length == 1 
                ? word 
                : word.Substring(0, 2);
        }

        // Null here means the name held only spaces or parentheses, so such names yield null just
        // like null or empty input.
        if (result != null)
        {
            result = _asciiFolding.FoldToAscii(result).ToUpper();
        }
        return result;
    }
}
