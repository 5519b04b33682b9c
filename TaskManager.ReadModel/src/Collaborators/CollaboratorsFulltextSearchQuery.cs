/*
 * Reuses the contact fulltext search, restricted to collaborators, and reshapes its page into a
 * CollaboratorsSearchResult; the page index and total count are copied unchanged from the contact
 * search.
 */
using TaskManager.Common.Fulltext;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Contacts;

namespace TaskManager.ReadModel.Collaborators;

public class CollaboratorsFulltextSearchQuery : IAsyncQuery<CollaboratorsSearchResult>
{
    private readonly ContactsFulltextSearchQuery _contactsQuery;

    public CollaboratorsFulltextSearchQuery(string query, string currentUserId, int pageIndex, int pageSize, bool onlyRealUsers)
    {
        this._contactsQuery = new ContactsFulltextSearchQuery(query, currentUserId, pageIndex, pageSize, onlyRealUsers)
        {
            OnlyCollaborators = true
        };
    }

    public async Task<CollaboratorsSearchResult> ExecuteAsync(IMaterializedViewsReadContext context, IFulltextSearcher<IContact, ContactsFulltextQuery> fulltextSearcher)
    {
        var searchResult = await this._contactsQuery.ExecuteAsync(context, fulltextSearcher);

        // Only results that are CollaboratorContact are kept, unwrapped to their Contact; any
        // other contact type or a null Contact is dropped, so Results can hold fewer items than
        // the page size.
        return new CollaboratorsSearchResult
        {
            PageIndex = searchResult.PageIndex,
            TotalItems = searchResult.TotalItems,
            Results = searchResult.Results.Select(x => (x as CollaboratorContact)?.Contact).Where(x => x != null)
        };
    }
}
