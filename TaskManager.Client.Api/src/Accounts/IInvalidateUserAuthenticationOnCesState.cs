/*
 * Contract for invalidating the authentication of one user, identified by id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Accounts
{
    public interface IInvalidateUserAuthenticationOnCesState
    {
        void Invalidate(Id<User> userId);
    }
}
