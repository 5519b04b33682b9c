/*
 * Declares a generator that produces the user removal requests identifier for a given user.
 */
using TaskManager.Common;
using TaskManager.Domain.UserRemovals;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.UserRemovals {
    public interface IGenerateUserRemovalRequestsId {
        Id<UserRemovalRequests> GenerateForUser(Id<User> userId);
    }
}
