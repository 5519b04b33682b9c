/*
 * Builds an IContactsFulltextIndexer for one UserProfile, either a regular one or an index
 * rebuilder; both results must be disposed.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Contacts;

public interface ICreateContactsFulltextIndexer
{
    IContactsFulltextIndexer CreateForUser(UserProfile profile);

    IContactsFulltextIndexer CreateIndexRebuilderForUser(UserProfile profile);
}
