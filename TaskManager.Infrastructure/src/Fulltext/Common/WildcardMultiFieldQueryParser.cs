/*
 * Multi-field query parser that lowercases and accent-folds wildcard terms before building the
 * wildcard query, since the classic parser does not pass wildcard terms through the analyzer.
 */
using Lucene.Net.Search;
using Lucene.Net.Analysis;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Util;
using System.Collections.Generic;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using System.IO;
using Lucene.Net.Analysis.TokenAttributes;

namespace TaskManager.Infrastructure.Fulltext.Common;

public class WildcardMultiFieldQueryParser : MultiFieldQueryParser
{
    private LuceneVersion _matchVersion;

    public WildcardMultiFieldQueryParser(LuceneVersion matchVersion, string[] fields, Analyzer analyzer, IDictionary<string, float> boosts)
        : base(matchVersion, fields, analyzer, boosts)
    {
        _matchVersion = matchVersion;
    }

    public WildcardMultiFieldQueryParser(LuceneVersion matchVersion, string[] fields, Analyzer analyzer)
        : base(matchVersion, fields, analyzer)
    {
        _matchVersion = matchVersion;
        // Only this constructor switches the default operator to AND, so all unqualified terms
        // must match; the boosts constructor keeps the base default.
        this.DefaultOperator = Operator.AND;
    }

    protected override Query GetWildcardQuery(string field, string termStr)
    {
        string queryStr = termStr;
        TokenStream tokenStream = null;
        try
        {
            // KeywordTokenizer emits the whole term as one token, so wildcard characters survive:
            // "Żółw*" becomes "żółw*" and then "zolw*".
            tokenStream = new KeywordTokenizer(new StringReader(queryStr));
            tokenStream = new LowerCaseFilter(_matchVersion, tokenStream);
            tokenStream = new ASCIIFoldingFilter(tokenStream);
            var termAtt = tokenStream.AddAttribute<ICharTermAttribute>();
            tokenStream.Reset();
            while (tokenStream.IncrementToken())
            {
                queryStr = termAtt.ToString();
            }
        }
        catch (IOException)
        {
        }
        finally
        {
            IOUtils.DisposeWhileHandlingException(tokenStream);
        }
        // queryStr still holds the original term if an IOException stopped tokenizing before a
        // token was read.
        return base.GetWildcardQuery(field, queryStr);
    }
}
