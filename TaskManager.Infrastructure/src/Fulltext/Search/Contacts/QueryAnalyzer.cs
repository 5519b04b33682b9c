/*
 * Analyzer for query input that keeps the whole text as one token, lowercases it and folds
 * accented characters to ASCII.
 */
using System.IO;

using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Support;
using Lucene.Net.Util;

namespace TaskManager.Infrastructure.Fulltext.Search.Contacts
{
	public class QueryAnalyzer : Analyzer
	{
		private readonly LuceneVersion _version;

		public QueryAnalyzer(LuceneVersion version)
		{
			_version = version;
		}

		protected override TokenStreamComponents CreateComponents(
			string fieldName,
			TextReader reader)
		{
			// KeywordTokenizer does not split on spaces, so "Café Crème" becomes the single token
			// "cafe creme".
			var tokenizer = new KeywordTokenizer(reader);
			TokenStream tokenFilters = new LowerCaseFilter(_version, tokenizer);
			tokenFilters = new ASCIIFoldingFilter(tokenFilters);

			return new TokenStreamComponents(tokenizer, tokenFilters);
		}
	}
}
