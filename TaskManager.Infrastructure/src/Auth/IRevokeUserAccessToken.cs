using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Auth;

public interface IRevokeUserAccessToken
{
    /// <summary>
    /// Revokes one access token for one user; cancellable.
    /// </summary>
    Task Revoke(Id<User> userId, string accessToken, CancellationToken cancellationToken);
}

/// <summary>
/// Unknown is the first member, so it is the default value.
/// </summary>
public enum RegistrationError
{
    Unknown,
    TooWeakPassword,
    InvalidPassword,
    EmailAlreadyTaken,
    /// <summary>
    /// The name the sign-up answer gives an address that is already taken.
    /// </summary>
    UserExists = EmailAlreadyTaken,
    InvalidEmail,
    UserCreationNotAllowed
}
