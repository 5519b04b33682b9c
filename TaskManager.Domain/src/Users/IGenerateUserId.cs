using TaskManager.Common;

namespace TaskManager.Domain.Users;

/// <summary>
/// Gives the id of a new User; callers ask for the next one and use it as is.
/// </summary>
public interface IGenerateUserId : IGenerateEntityIdentifier
{
    public Id<User> GenerateNext();
}
