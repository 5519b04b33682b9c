/*
 * Tells whether the email confirmation reminder has been dismissed for the current user.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Collaborators;

public class EmailConfirmationReminderQuery : IAsyncQuery<CollaboratorEmailConfirmationReminderData>
{
    private readonly string _currentUserId;

    public EmailConfirmationReminderQuery(string currentUserId)
    {
        this._currentUserId = currentUserId;
    }

    public async Task<CollaboratorEmailConfirmationReminderData> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        var view = await context.View<EmailConfirmationReminderView>()
            .FirstOrDefaultAsync(x => x.OwnerUserId == this._currentUserId);

        var result = new CollaboratorEmailConfirmationReminderData();

        // Any reminder view row for this owner counts as dismissed; with no row, IsDismissed keeps
        // whatever value a new CollaboratorEmailConfirmationReminderData starts with.
        if (view != null)
        {
            result.IsDismissed = true;
        }

        return result;
    }

}
