/*
 * Turns a contact search text into a Lucene query over display names and email addresses. The text
 * is trimmed, lowercased and escaped, then fed to two branches joined with SHOULD. The first is a
 * wildcard search on displayName, email and additionalEmails, limited to non-removed contacts and
 * ranked by where the text appears in the display name. The second is an email match limited to
 * removed contacts. Neither branch is required, so a document must match at least one, and their
 * isRemoved terms ("False" versus "True") keep the two branches apart.
 */
using System.Globalization;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.QueryParsers.Analyzing;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Search.Spans;
using Lucene.Net.Index;
using Lucene.Net.Util;
using TaskManager.Infrastructure.Fulltext.Common;
using TaskManager.ReadModel.Contacts;
using Version = Lucene.Net.Util.LuceneVersion;

namespace TaskManager.Infrastructure.Fulltext.Search.Contacts
{
    public class ContactsFulltextQueryParser : IParseFullTextQuery<ContactsFulltextQuery>
    {
        private const Version LUCENE_VERSION = Version.LUCENE_48;
        /// <summary>
        /// Passing null to string.Trim removes all leading and trailing white space.
        /// </summary>
        private const char[] TrimAllWhitespaces = null;

        public ContactsFulltextQueryParser()
        {
        }

        public Query Parse(ContactsFulltextQuery fulltextQuery)
        {
            var version = Version.LUCENE_48;
            var asciiFoldingAnalyzer = new ASCIIFoldingAnalyzer(version);

            // Email fields use the URL/email analyzer so an address is kept as one token; every
            // other field falls back to the ASCII-folding analyzer.
            var perFieldAnalyzers = new System.Collections.Generic.Dictionary<string, Analyzer>
            {
                { "email", new UAX29URLEmailAnalyzer(version) },
                { "additionalEmails", new UAX29URLEmailAnalyzer(version) }
            };

            using var analyzer = new PerFieldAnalyzerWrapper(asciiFoldingAnalyzer, perFieldAnalyzers);

            var fields = new[]
            {
                "displayName",
                "email",
                "additionalEmails"
            };

            // With AND, every whitespace-separated part of the text is required. Leading wildcards
            // must be allowed because the text is wrapped in '*' below.
            QueryParserBase parser = new WildcardMultiFieldQueryParser(
                version, fields, analyzer)
            {
                AllowLeadingWildcard = true,
                DefaultOperator = Operator.AND,
                Locale = CultureInfo.InvariantCulture
            };

            // Example: "  John Smith " becomes "john smith", is unchanged by escaping, and is
            // parsed as "*john smith*". Only the outer ends get wildcards, not each word.
            var text = CleanQueryText(fulltextQuery.QueryText);
            text = QueryParserBase.Escape(text);
            var parsedText = "*" + text + "*";

            var query = parser.Parse(parsedText);

            // The escaped text without wildcards is also what the display-name ranking and the
            // removed-collaborator email match receive.
            var displayNameScoringQuery = GetDisplayNameScoringQuery(query, text);

            var removedCollaboratorSearchQuery = BuildRemovedCollaboratorByEmailQuery(text);

            // Match either a regular contact (per scoring query) or a removed
            // collaborator whose email matches the query text.
            var contactsSearchQuery = new BooleanQuery
            {
                { displayNameScoringQuery, Occur.SHOULD },
                { removedCollaboratorSearchQuery, Occur.SHOULD }
            };

            return contactsSearchQuery;
        }

        /// <summary>
        /// Matches removed contacts whose email field matches the text analyzed as an email. The
        /// text arrives escaped but without the surrounding wildcards.
        /// </summary>
        private static Query BuildRemovedCollaboratorByEmailQuery(string email)
        {
            var version = Version.LUCENE_48;
            using var emailAnalyzer = new UAX29URLEmailAnalyzer(version);

            QueryParserBase parser = new AnalyzingQueryParser(version, "email", emailAnalyzer)
            {
                Locale = CultureInfo.InvariantCulture
            };

            var emailQuery = parser.Parse(email);

            var booleanQuery = new BooleanQuery
            {
                { emailQuery, Occur.MUST },
                { new TermQuery(new Term("isRemoved", true.ToString())), Occur.MUST }
            };

            return booleanQuery;
        }

        /// <summary>
        /// Null becomes the empty string before trimming and lowercasing.
        /// </summary>
        private static string CleanQueryText(string queryText)
        {
            var text = (queryText ?? "").Trim(TrimAllWhitespaces);

            return text.ToLowerInvariant();
        }

        /// <summary>
        /// Combines the main wildcard query with a required isRemoved=False term. It then adds
        /// optional clauses that only raise the score of documents that already match both.
        /// </summary>
        private Query GetDisplayNameScoringQuery(Query mainQuery, string queryText)
        {
            var booleanQuery = new BooleanQuery();

            booleanQuery.Add(new TermQuery(new Term("isRemoved", false.ToString())), Occur.MUST);
            booleanQuery.Add(new BooleanClause(mainQuery, Occur.MUST));

            var queryBuilder = new QueryBuilder(Version.LUCENE_48);

            var prefixSpanQuery = new SpanMultiTermQueryWrapper<PrefixQuery>(
                queryBuilder.BuildPrefixQuery("displayName", queryText));

            var termSpanQuery = queryBuilder.BuildSpanTermQuery("displayName", queryText);

            // SpanFirstQuery(q, i) matches when the span ends within the first i positions, so the
            // five clauses reward earlier matches. A term at position 0 satisfies all five, one at
            // position 3 satisfies only i = 4 and 5, and one at position 5 or later satisfies
            // none. Exact-term clauses carry boost 10, so a whole-word match outweighs a prefix
            // match at the same place.
            for (int i = 1; i <= 5; i++)
            {
                var prefixSpanFirstQuery = new SpanFirstQuery(prefixSpanQuery, i);
                booleanQuery.Add(new BooleanClause(prefixSpanFirstQuery, Occur.SHOULD));

                var termSpanFirstQuery = new SpanFirstQuery(termSpanQuery, i) { Boost = 10 };
                booleanQuery.Add(new BooleanClause(termSpanFirstQuery, Occur.SHOULD));
            }

            // The clause on the grams field is scored through CustomOrderQuery instead of the
            // default similarity score.
            var termGramQuery = new CustomOrderQuery(
                queryBuilder.BuildTermQuery("displayName.grams", queryText));

            booleanQuery.Add(new BooleanClause(termGramQuery, Occur.SHOULD));

            return booleanQuery;
        }
    }
}
