/*
 * Tears down the issue full-text indexer tied to a given UserProfile.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Issues;

public interface IDestroyIssueFulltextIndexer
{
    void DestroyForUser(UserProfile profile);
}
