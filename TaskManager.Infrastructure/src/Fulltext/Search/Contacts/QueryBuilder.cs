/*
 * Builds prefix, span-term and term queries on a field after normalising the query text with
 * QueryAnalyzer. The query then matches indexed terms that were lowercased and ASCII-folded.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Search.Spans;
using Lucene.Net.Util;

namespace TaskManager.Infrastructure.Fulltext.Search.Contacts
{
	public class QueryBuilder
	{
		private readonly Analyzer _analyzer;

		public QueryBuilder(LuceneVersion version)
		{
			_analyzer = new QueryAnalyzer(version);
		}

		/// <summary>
		/// Only the first token is used, which with the keyword tokenizer is the whole normalised
		/// text. If the stream yields no token, the raw text is returned unchanged.
		/// </summary>
		private string GetAnalyzedQueryText(string field, string queryText)
		{
			using (TokenStream stream = _analyzer.GetTokenStream(field, queryText))
			{
				var term = stream.AddAttribute<ICharTermAttribute>();
				stream.Reset();
				if (stream.IncrementToken())
				{
					return term.ToString();
				}

				return queryText;
			}
		}

		/// <summary>
		/// Matches any term in the field that starts with the normalised text; for example, "ABC"
		/// becomes the prefix "abc".
		/// </summary>
		public PrefixQuery BuildPrefixQuery(string field, string queryText)
		{
			string analyzedQueryText = GetAnalyzedQueryText(field, queryText);

			return new PrefixQuery(new Term(field, analyzedQueryText));
		}

		public SpanTermQuery BuildSpanTermQuery(string field, string queryText)
		{
			string analyzedQueryText = GetAnalyzedQueryText(field, queryText);

			return new SpanTermQuery(new Term(field, analyzedQueryText));
		}

		/// <summary>
		/// Matches only terms exactly equal to the normalised text.
		/// </summary>
		public TermQuery BuildTermQuery(string field, string queryText)
		{
			string analyzedQueryText = GetAnalyzedQueryText(field, queryText);

			return new TermQuery(new Term(field, analyzedQueryText));
		}
	}
}
