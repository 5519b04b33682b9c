/*
 * Finds one converted-collaborator notification that has not been dismissed, together with that
 * collaborator's display name and removed flag.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Collaborators;

public class CurrentConvertedCollaboratorNotificationsQuery :IAsyncQuery<ConvertedCollaboratorNotificationData>
{
    public Task<ConvertedCollaboratorNotificationData> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // The inner join drops notifications with no matching collaborator entry. Ordering by
        // owner id and then collaborator id, compared as strings, keeps the picked row stable, and
        // null comes back when no notification is left.
        return context.View<CollaboratorConvertedNotificationView>()
            .Join(context.View<CollaboratorViewItem>(), n => n.CollaboratorId, c => c.CollaboratorId,
                (n, c) => new
                {
                    n,
                    c
                })
            .Where(h => h.n.DismissedAt == null)
            .Select(x => new ConvertedCollaboratorNotificationData()
            {
                CollaboratorId = x.n.CollaboratorId.ToString(),
                OwnerUserId = x.n.OwnerUserId.ToString(),
                DisplayName = x.c.DisplayName,
                IsRemoved = x.c.IsRemoved
            })
            .OrderBy(x => x.OwnerUserId)
            .ThenBy(x => x.CollaboratorId)
            .Take(1)
            .FirstOrDefaultAsync();
    }
}
