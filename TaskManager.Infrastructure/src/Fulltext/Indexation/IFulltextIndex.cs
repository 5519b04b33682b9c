/*
 * Describes a full-text index by its name and the Lucene Analyzer used for its text.
 */
using Lucene.Net.Analysis;

namespace TaskManager.Infrastructure.Fulltext.Indexation;

public interface IFulltextIndex
{
    string Name { get; }

    Analyzer Analyzer { get; }
}
