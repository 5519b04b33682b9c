/*
 * Declares TryRefresh for a user's access token, with and without a CancellationToken. Both
 * overloads asynchronously return a token string.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Auth;

public interface IRefreshUserAccessToken
{
    Task<string> TryRefresh(Id<User> userId, string accessTokenToRefresh);

    Task<string> TryRefresh(Id<User> userId, string accessTokenToRefresh, CancellationToken cancellationToken);
}
