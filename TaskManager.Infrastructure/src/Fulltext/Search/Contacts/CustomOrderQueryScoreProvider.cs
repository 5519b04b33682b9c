using Lucene.Net.Index;
using Lucene.Net.Queries;

namespace TaskManager.Infrastructure.Fulltext.Search.Contacts
{
	public class CustomOrderQueryScoreProvider : CustomScoreProvider
	{
		private readonly AtomicReaderContext _context;

		public CustomOrderQueryScoreProvider(AtomicReaderContext context)
			: base(context)
		{
			_context = context;
		}

		public override float CustomScore(
			int doc,
			float subQueryScore,
			float[] valSrcScores)
		{
			// Counts the distinct terms in this document's displayName.grams term vector, so that
			// field must store term vectors.
			TermsEnum termsWithFrequency = _context.Reader.GetTermVector(doc, "displayName.grams").GetIterator(null);

			var count = 0;
			while (termsWithFrequency.Next() != null)
			{
				count++;
			}

			// For example, a score of 0.5 with 10 distinct grams gives 5, and with 20 gives 2.5,
			// so documents with fewer grams rank higher.
			return 100 * subQueryScore / count;
		}
	}
}
