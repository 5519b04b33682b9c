using Lucene.Net.Analysis.Miscellaneous;
using TaskManager.Common.Text;

namespace TaskManager.Infrastructure;

/// <summary>
/// Folds text to ASCII with Lucene's ASCII folding, the one the full-text indexes apply.
/// </summary>
public class ASCIIFoldingService : IAsciiFolding
{
    public string FoldToAscii(string text)
    {
        var input = text.ToCharArray();
        // One character folds to at most four.
        var output = new char[input.Length * 4];
        var length = ASCIIFoldingFilter.FoldToASCII(input, 0, output, 0, input.Length);
        return new string(output, 0, length);
    }
}
