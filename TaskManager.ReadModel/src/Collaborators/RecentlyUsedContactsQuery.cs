/*
 * Builds a list of at most _maxItemsCount recently used contacts for the current user, newest
 * first. Assignee entries from GetCollaborators and requester entries from GetRequesters are
 * merged. They are then cut down to one entry per user id that keeps that user's latest date. The
 * result is combined with workgroup entries from GetWorkgroups and trimmed to the limit. Entries
 * with a null date sort after all dated ones, because descending order puts null last.
 */
using TaskManager.ReadModel.Contacts;
using TaskManager.ReadModel.Collaborators.Views;
using Microsoft.EntityFrameworkCore;

namespace TaskManager.ReadModel.Collaborators;

public class RecentlyUsedContactsQuery : MostPopularContactsQuery
{
    public RecentlyUsedContactsQuery(
        string currentUserId, 
        int maxItemsCount)
        : base(currentUserId, maxItemsCount)
    {
    }

    public override async Task<IReadOnlyList<IContact>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        var assignees = await GetCollaborators(context);
        var requesters = await GetRequesters(context);

        // Every key must be a CollaboratorContact, or the cast throws. Sorting newest first is
        // what lets the First call below pick each user's latest entry.
        var assigneesAndRequesters = assignees.Union(requesters)
                                              .Select(x => (Contact: x.Key, ContactId: ((CollaboratorContact)x.Key).Contact.UserId, x.Value))
                                              .OrderByDescending(x => x.Value);

        var collaboratorsIds = assigneesAndRequesters.Select(x => x.ContactId).Distinct();

        // Example: a user seen as assignee at t1 and as requester at a later t2 keeps only the t2
        // entry. Distinct ids give distinct contact keys, so ToDictionary meets no duplicate here.
        IDictionary<IContact, DateTime?> collaborators = 
            collaboratorsIds
                    .Select(id => assigneesAndRequesters.First(c => id == c.ContactId))
                    .ToDictionary(x => x.Contact, y => y.Value);

        IDictionary<IContact, DateTime?> workgroups = await GetWorkgroups(context);

        // Workgroups join the deduplicated collaborators only now, so the final limit counts both
        // kinds together.
        return collaborators.Union(workgroups)
                            .OrderByDescending(x => x.Value)
                            .Take(_maxItemsCount)
                            .Select(x => x.Key).ToList();
    }

    async Task<IDictionary<IContact, DateTime?>> GetRequesters(IMaterializedViewsReadContext context)
    {
        // Rows for the current user are skipped, and only the newest _maxItemsCount rows are read.
        // A UserId repeated within those rows would make ToDictionaryAsync throw.
        var collaboratorsUsersIdsWithDate = 
            await context.View<RequesterPopularityRankView>()
                    .Where(x => x.UserId != _currentUserId)
                    .OrderByDescending(x => x.LastUsageDate)
                    .Take(_maxItemsCount)
                    .ToDictionaryAsync(x => x.UserId, v => v.LastUsageDate);

        var collaboratorsUsersIds = collaboratorsUsersIdsWithDate.Select(x => x.Key).ToArray();

        // Removed, converted and virtual collaborators are dropped here, so fewer than
        // _maxItemsCount requesters can come back.
        var data =
                await CollaboratorDto.Query(context.View<CollaboratorViewItem>(), context.View<Users.Views.UsersAliasesView>())
                        .Where(collaborator => !collaborator.IsRemoved && collaboratorsUsersIds.Contains(collaborator.UserId) 
                                            && collaborator.IsConverted == false && collaborator.IsVirtualUser == false)
                        .Select(collaborator => CollaboratorDto.MapToContact(collaborator))
                        .ToListAsync();

        // The join gives each mapped contact its LastUsageDate again, matched by user id.
        return data.Join(collaboratorsUsersIdsWithDate.Select(x => (UserId: x.Key, Date: x.Value)), 
                         item => item.Contact.UserId, 
                         id => id.UserId,
                         (data, id) => (Contact: data, id.Date))
                   .ToDictionary(r => r.Contact as IContact, r => r.Date);
    }
}
