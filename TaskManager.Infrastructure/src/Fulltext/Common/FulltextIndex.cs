/*
 * Pairs an index name with the analyzer used for it; IndexDirectoryFactory uses the name as the
 * index's folder under the user's fulltext path.
 */
using Lucene.Net.Analysis;
using TaskManager.Infrastructure.Fulltext.Indexation;

namespace TaskManager.Infrastructure.Fulltext.Common;

public class FulltextIndex : IFulltextIndex
{
    public FulltextIndex(string name, Analyzer analyzer)
    {
        Name = name;
        Analyzer = analyzer;
    }

    public string Name { get; }
    public Analyzer Analyzer { get; }
}
