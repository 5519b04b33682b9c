/*
 * Declares a factory that creates a conflicted push operations counter for one given user.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

public interface ICreateConflictedPushOperationsCounter
{
    ICountConflictedPushOperations Create(Id<User> userId);
}
