/*
 * Declares asynchronous user lookups: users by email, whether a verified account exists for an
 * email, and alias availability, which is the only call that accepts cancellation. It also
 * declares setting the current user's alias.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.ReadModel.Users;

namespace TaskManager.Infrastructure.Users;

public interface IPublicUsersCatalog
{
    Task<IEnumerable<UserData>> GetByEmail(string email);
    Task<bool> VerifiedAccountExistWithEmail(string email);
    Task<AliasAvailability> CheckIsAliasAvailable(string alias, CancellationToken cancellationToken);
    Task SetCurrentUserAlias(string modelAlias);
}
