/*
 * Immutable set of parameters handed to the contacts full-text searcher: the search text, page
 * index and size, and two filter flags. The constructor fixes every value, and the properties
 * expose them through getters only.
 */
using TaskManager.Common.Fulltext;

namespace TaskManager.ReadModel.Contacts
{
    public class ContactsFulltextQuery : IFulltextQuery
    {
        public ContactsFulltextQuery(
            string queryText, 
            int pageIndex,
            int pageSize,
            bool onlyRealUsers,
            bool onlyCollaborators)
        {
            QueryText = queryText;
            PageIndex = pageIndex;
            PageSize = pageSize;
            OnlyRealUsers = onlyRealUsers;
            OnlyCollaborators = onlyCollaborators;
        }

        public string QueryText { get; }
        public int PageIndex { get; }
        public int PageSize { get; }
        public bool OnlyRealUsers { get; }
        public bool OnlyCollaborators { get; }
    }
}
