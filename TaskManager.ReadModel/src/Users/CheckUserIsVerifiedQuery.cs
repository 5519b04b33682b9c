/*
 * True when any collaborator row for the user is flagged verified; no rows, or only unverified
 * ones, gives false.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.ReadModel.Users;

public class CheckUserIsVerifiedQuery : IAsyncQuery<bool>
{
    private readonly string _userId;

    public CheckUserIsVerifiedQuery(string userId)
    {
        _userId = userId;
    }

    /// <summary>
    /// The AnyAsync task is returned directly rather than awaited, since nothing follows it.
    /// </summary>
    public Task<bool> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        return context.View<CollaboratorViewItem>().AnyAsync(x => x.UserId == _userId && x.IsVerified);
    }
}
