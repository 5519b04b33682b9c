/*
 * Builds a wildcard query over issue title and description, giving each word of the user's text
 * its own leading and trailing wildcard.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Util;
using TaskManager.Infrastructure.Fulltext.Common;
using TaskManager.ReadModel.Issues;
using Version = Lucene.Net.Util.LuceneVersion;

namespace TaskManager.Infrastructure.Fulltext.Search.Issues
{
    public class IssueFulltextQueryParser : IParseFullTextQuery<IssuesFulltextQuery>
    {
        public Query Parse(IssuesFulltextQuery fulltextQuery)
        {
            var version = Version.LUCENE_48;
            var asciiFoldingAnalyzer = new ASCIIFoldingAnalyzer(version);

            var fields = new[]
            {
                "title",
                "description"
            };

            // Example: "  fix   login " is cleaned to "fix login", wrapped as "*fix login*" and
            // expanded to "*fix* *login*". Escaping comes first because it leaves spaces alone but
            // would escape the added '*'.
            var text = CleanQueryText(fulltextQuery.QueryText);

            text = "*" + QueryParserBase.Escape(text) + "*";
            text = text.Replace(" ", "* *");

            // Unlike the contacts parser, no DefaultOperator is set here.
            QueryParserBase parser = new WildcardMultiFieldQueryParser(
                version, fields, asciiFoldingAnalyzer)
            {
                AllowLeadingWildcard = true,
                Locale = CultureInfo.InvariantCulture
            };

            return parser.Parse(text);
        }

        private static string CleanQueryText(string queryText)
        {
            var text = (queryText ?? "").Trim();
            return Regex.Replace(text, @"\s+", " ");
        }
    }
}
