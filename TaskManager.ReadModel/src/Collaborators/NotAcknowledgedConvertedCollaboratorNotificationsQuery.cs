/*
 * Looks up a pending notification that a collaborator was converted, and returns it only when it
 * is neither dismissed nor seen. Notifications are joined with collaborator rows to get the
 * display name and removal state.
 */
using Microsoft.EntityFrameworkCore;

using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Collaborators;

public class NotAcknowledgedConvertedCollaboratorNotificationsQuery : IAsyncQuery<ConvertedCollaboratorNotificationData>
{
    public async Task<ConvertedCollaboratorNotificationData?> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        var notification = await context.View<CollaboratorConvertedNotificationView>()
            .Join(
                context.View<CollaboratorViewItem>(),
                n => n.CollaboratorId,
                c => c.CollaboratorId,
                (n, c) => new
                {
                    n,
                    c
                })
            .Where(x => x.n.DismissedAt == null)
            .Select(x => new
            {
                x.n.CollaboratorId,
                x.n.OwnerUserId,
                x.n.SeenAt,
                x.c.DisplayName,
                x.c.IsRemoved,
            })
            .OrderBy(x => x.OwnerUserId)
            .ThenBy(x => x.CollaboratorId)
            .Take(1)
            .FirstOrDefaultAsync();

        // Only the first undismissed notification, ordered by owner and then by collaborator, is
        // checked. If it was already seen, null is returned even when a later notification is
        // unseen.
        if (notification is null || notification.SeenAt.HasValue)
        {
            return null;
        }

        // Both ids are turned into strings with ToString for the returned data.
        return new ConvertedCollaboratorNotificationData
        {
            CollaboratorId = notification.CollaboratorId.ToString(),
            OwnerUserId = notification.OwnerUserId.ToString(),
            DisplayName = notification.DisplayName,
            IsRemoved = notification.IsRemoved
        };
    }
}
