/*
 * Tears down the contacts full-text indexer tied to a given UserProfile.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Contacts;

public interface IDestroyContactsFulltextIndexer
{
    void DestroyForUser(UserProfile profile);
}
