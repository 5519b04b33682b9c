/*
 * Loads every language recorded for one user, with the time it was last used, and projects each
 * view row into a DTO. No ordering is applied, and a user with no rows gets an empty list.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Users.Dto;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.ReadModel.Users;

public class UserKnownLanguagesQuery(string userId) : IAsyncQuery<IReadOnlyCollection<UserKnownLanguage>>
{
    public async Task<IReadOnlyCollection<UserKnownLanguage>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // The Select runs inside the query, so only the Language and LastUsed columns are read
        // from the view.
        return await context.View<UsersKnownLanguagesView>()
            .Where(x => x.UserId == userId)
            .Select(x => new UserKnownLanguage
            {
                Language = x.Language,
                LastUsed = x.LastUsed
            })
            .ToListAsync();
    }
}
