/*
 * Builds an issue indexer for one UserProfile, either a regular one or an index rebuilder; both
 * results are IDisposable.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Issues;

public interface ICreateIssueFulltextIndexer
{
    IIssuesFulltextIndexer CreateForUser(UserProfile profile);

    IIssuesFulltextIndexer CreateIndexRebuilderForUser(UserProfile profile);
}
