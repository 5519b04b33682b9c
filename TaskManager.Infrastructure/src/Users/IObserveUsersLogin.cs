using System.Threading;
using TaskManager.Application;

namespace TaskManager.Infrastructure.Users;

/// <summary>
/// Observer allowing awaiting user having successfully logged in.
/// </summary>
public interface IObserveUsersLogin
{
    /// <summary>
    /// A wait handle lets callers block until a login that is not yet initialized happens.
    /// </summary>
    WaitHandle NotInitializedUserLoggedInSignal { get; }

    /// <summary>
    /// Called with the logged-in user's profile.
    /// </summary>
    void Notify(UserProfile profile);
}
