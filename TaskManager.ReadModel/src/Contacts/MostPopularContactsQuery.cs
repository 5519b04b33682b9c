/*
 * Returns the contacts a user used most recently, mixing collaborators and workgroups.
 * ExecuteAsync checks the limit, then GetCollaborators and GetWorkgroups each take up to that many
 * rows from their popularity view by latest usage date, load the matching contacts and pair each
 * with its date. The two maps are merged, sorted by date descending and cut to the limit. Derived
 * types can override ExecuteAsync and reuse the protected fields and helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Users.Views;
using TaskManager.ReadModel.Workgroups;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.ReadModel.Contacts
{
    public class MostPopularContactsQuery : IAsyncQuery<IReadOnlyList<IContact>>
    {
        protected readonly string _currentUserId;
        protected readonly int _maxItemsCount;

        public MostPopularContactsQuery(string currentUserId, int maxItemsCount)
        {
            _currentUserId = currentUserId;
            _maxItemsCount = maxItemsCount;
        }

        public virtual async Task<IReadOnlyList<IContact>> ExecuteAsync(IMaterializedViewsReadContext context)
        {
            // The limit is checked against the range 1 to 20, with InvalidObjectState as the
            // failure type, before any view is queried.
            Assert.ArgumentBetween<InvalidObjectState>(_maxItemsCount, 1, 20, "MaxItemsCount outside allowed range.");
            var collaborators = await GetCollaborators(context);
            var workgroups = await GetWorkgroups(context);

            // With a limit of 5, up to 5 collaborators and 5 workgroups are loaded, so up to 10
            // candidates are sorted and 5 kept; a null date sorts below every real date, so those
            // contacts come last.
            return collaborators.Union(workgroups).OrderByDescending(x => x.Value).Take(_maxItemsCount).Select(x => x.Key).ToList();
        }

        protected async Task<IDictionary<IContact, DateTime?>> GetCollaborators(
            IMaterializedViewsReadContext context)
        {
            // The current user is filtered out before Take, so their own row never takes a slot;
            // ToDictionaryAsync throws if the taken rows repeat a UserId.
            var collaboratorsUsersIdsWithDate = await context.View<CollaboratorPopularityRankView>()
                .Where(x => x.UserId != _currentUserId)
                .OrderByDescending(x => x.LastUsageDate)
                .Take(_maxItemsCount).ToDictionaryAsync(x => x.UserId, v => v.LastUsageDate);
            var collaboratorsUsersIds = collaboratorsUsersIdsWithDate.Select(x => x.Key).ToArray();

            // Removed and converted collaborators are filtered out, so fewer contacts than taken
            // rows can come back; the join then attaches each contact's last usage date by user
            // id.
            return (await CollaboratorDto.Query(
                    context.View<CollaboratorViewItem>(),
                    context.View<UsersAliasesView>())
                .Where(collaborator => collaborator.IsRemoved == false && collaborator.IsConverted == false && collaboratorsUsersIds.Contains(collaborator.UserId))
                .Select(collaborator => CollaboratorDto.MapToContact(collaborator)).ToListAsync())
                .Join(collaboratorsUsersIdsWithDate.Select(x => (userId: x.Key, x.Value)), 
                    item => item.Contact.UserId, 
                    id => id.userId, 
                    (data, id) => (data, id.Value))
                .ToDictionary(r => (IContact) r.data, r => r.Value);
        }

        protected async Task<IDictionary<IContact, DateTime?>> GetWorkgroups(IMaterializedViewsReadContext context)
        {
            // Unlike the collaborator query, this one has no current-user filter.
            var workgroupsIdsWithDate = await context.View<WorkgroupPopularityRankView>()
                .OrderByDescending(x => x.LastUsageDate)
                .Take(_maxItemsCount).ToDictionaryAsync(x => x.WorkgroupId, v => v.LastUsageDate);
            var workgroupsIds = workgroupsIdsWithDate.Select(x => x.Key).ToArray();

            // The view rows are loaded first and mapped to contacts in memory, then joined to
            // their usage dates by workgroup id, which drops ranked ids missing from the view.
            return (await context.View<WorkgroupView>().Where(x => workgroupsIds.Contains(x.WorkgroupId))
                .ToListAsync()).Select(WorkgroupDataMapper.MapToContact)
                .Join(workgroupsIdsWithDate.Select(x => (workgroupId: x.Key, x.Value)), 
                    item => item.Contact.WorkgroupId, 
                    id => id.workgroupId, 
                    (data, id) => (data, id.Value))
                .ToDictionary(r => (IContact) r.data, r => r.Value);
        }
    }
}
