/*
 * Declares a generator that produces a user engagement identifier from a user identifier.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.UsersEngagement {
    public interface IGenerateUserEngagementId : IGenerateEntityIdentifier {
        Id<UserEngagement> GenerateForUser(Id<User> user);
    }
}
