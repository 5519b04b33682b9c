/*
 * Runs a full-text contact search for one user and turns the hits into loaded collaborator and
 * workgroup contacts. ExecuteAsync sends the trimmed text, paging and filter flags to the searcher
 * and splits the returned hits by type. It then loads collaborators and workgroups from the
 * materialized views and passes the combined list to OrderBySequence together with the hit ids in
 * search order. The page index in the result is the one requested, and the total is the searcher's
 * total.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.Fulltext;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Extensions.Enumerable;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Contacts.Fulltext;
using TaskManager.ReadModel.Users.Views;
using TaskManager.ReadModel.Workgroups;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.ReadModel.Contacts
{
    public class ContactsFulltextSearchQuery : IAsyncQuery<ContactsSearchResult>
    {
        private readonly string _query;
        private readonly string _currentUserId;
        private readonly int _pageIndex;
        private readonly int _pageSize;
        private readonly bool _onlyRealUsers;
        /// <summary>
        /// Unlike the other settings this can be changed after construction; it starts false and is
        /// read into the searcher query only when ExecuteAsync runs.
        /// </summary>
        public bool OnlyCollaborators { get; set; }

        public ContactsFulltextSearchQuery(
            string query,
            string currentUserId,
            int pageIndex,
            int pageSize,
            bool onlyRealUsers)
        {
            // Null becomes an empty string and surrounding whitespace is trimmed, so a null or
            // blank query takes the early empty result in ExecuteAsync.
            _query = (query ?? "").Trim();
            _currentUserId = currentUserId;
            _pageIndex = pageIndex;
            _pageSize = pageSize;
            _onlyRealUsers = onlyRealUsers;
            OnlyCollaborators = false;
        }

        public async Task<ContactsSearchResult> ExecuteAsync(
            IMaterializedViewsReadContext context,
            IFulltextSearcher<IContact, ContactsFulltextQuery> fulltextSearcher)
        {
            // Blank text skips the searcher entirely and returns page 0 with no results, whatever
            // page was requested.
            if (string.IsNullOrWhiteSpace(_query))
            {
                return new ContactsSearchResult()
                {
                    PageIndex = 0,
                    TotalItems = 0,
                    Results = Enumerable.Empty<IContact>()
                };
            }

            var fulltextResult = await fulltextSearcher.QueryAsync<DocumentIdWithType>(
                new ContactsFulltextQuery(_query, _pageIndex, _pageSize, _onlyRealUsers, OnlyCollaborators));

            // Hits whose type is neither "collaborator" nor "workgroup" are dropped; both id
            // sequences are deferred and evaluated when the loaders use them.
            var collaboratorsIds = fulltextResult.Hits.Where(x => x.DocumentId.Type == "collaborator")
                .Select(x => x.DocumentId.Id);
            var workgroupsIds = fulltextResult.Hits.Where(x => x.DocumentId.Type == "workgroup")
                .Select(x => x.DocumentId.Id);

            var collaboratorResults = new List<IContact>(await GetCollaboratorContacts(context, collaboratorsIds));
            collaboratorResults.AddRange(GetWorkgroupContacts(context, workgroupsIds));
            // The key for each contact is its collaborator or workgroup id; a contact of any other
            // type is keyed by the empty string.
            var result = collaboratorResults.OrderBySequence(
                fulltextResult.Hits.Select(x => x.DocumentId.Id), 
                c => c is CollaboratorContact collaboratorContact
                    ? collaboratorContact.Contact.CollaboratorId
                    : c is WorkgroupContact workgroupContact ? workgroupContact.Contact.WorkgroupId : string.Empty);

            // TotalItems comes from the searcher, so it can exceed the loaded results, for example
            // when the searching user's own collaborator hit is filtered out below.
            return new ContactsSearchResult()
            {
                PageIndex = _pageIndex,
                Results = result,
                TotalItems = fulltextResult.TotalHits
            };
        }

        private async Task<IEnumerable<CollaboratorContact>> GetCollaboratorContacts(
            IMaterializedViewsReadContext context, IEnumerable<string> collaboratorsIds)
        {
            // Keeps only the hit ids and drops any collaborator whose UserId is the current
            // user's; ToListAsync runs the filter and the mapping to contacts as one query.
            return await CollaboratorDto.Query(
                    context.View<CollaboratorViewItem>(),
                    context.View<UsersAliasesView>())
                .Where(collaborator => collaboratorsIds.Contains(collaborator.CollaboratorId) &&
                                       collaborator.UserId != _currentUserId)
                .Select(collaborator => CollaboratorDto.MapToContact(collaborator)).ToListAsync();
        }

        private IEnumerable<WorkgroupContact> GetWorkgroupContacts(
            IMaterializedViewsReadContext context, IEnumerable<string> workgroupsIds)
        {
            // ToList runs the view query first, and the mapping to WorkgroupContact then happens
            // in memory.
            return context.View<WorkgroupView>().Where(x => workgroupsIds.Contains(x.WorkgroupId)).ToList()
                .Select(WorkgroupDataMapper.MapToContact);
        }
    }
}
