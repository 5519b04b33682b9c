/*
 * Breaks a field into every substring of 1 to 100 characters, then lowercases them and folds
 * accents, so "Éva" yields grams such as "e", "ev" and "eva" and a partial name can match.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.NGram;
using Lucene.Net.Util;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Contacts;

public class NGramAnalyzer : Analyzer
{
    private readonly LuceneVersion _version;

    public NGramAnalyzer(LuceneVersion version)
    {
        _version = version;
    }

    protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
    {
        var source = new NGramTokenizer(_version, reader, 1, 100);
        TokenStream filter = new LowerCaseFilter(_version, source);
        filter = new ASCIIFoldingFilter(filter);
        return new TokenStreamComponents(source, filter);
    }
}
