/*
 * Describes the single "contacts" index and how each field is analyzed. Most fields use the
 * folding, stop-word analyzer, the two email fields keep addresses whole, and displayName.grams is
 * split into n-grams. The keys must match the field names the document transformers write.
 */
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Standard;
using TaskManager.Infrastructure.Fulltext.Common;
using TaskManager.ReadModel.Contacts;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Contacts;

public class ContactsIndexBuilder : IBuildIndexes<IContact>
{
    public IEnumerable<IFulltextIndex> Build()
    {
        var version = Lucene.Net.Util.LuceneVersion.LUCENE_48;

        var analyzer = new PerFieldAnalyzerWrapper(new ASCIIFoldingAnalyzer(version),
            new Dictionary<string, Lucene.Net.Analysis.Analyzer>
            {
                { "email", new UAX29URLEmailAnalyzer(version) },
                {"additionalEmails", new UAX29URLEmailAnalyzer(version)},
                {"displayName.grams", new NGramAnalyzer(version)}
            });

        yield return new FulltextIndex("contacts", analyzer);
    }
}
