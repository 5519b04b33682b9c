/*
 * Describes the single "issues" index, analyzed with the accent-folding, lowercasing analyzer and
 * its default stop words at Lucene 4.8 compatibility.
 */
using TaskManager.Infrastructure.Fulltext.Common;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Issues;

public class IssueDetailsIndexBuilder : IBuildIndexes<IssueDetailsView>
{
    public IEnumerable<IFulltextIndex> Build()
    {
        var analyzer = new ASCIIFoldingAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);

        yield return new FulltextIndex("issues", analyzer);
    }
}
