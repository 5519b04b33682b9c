/*
 * Capability carrying the id of a user who may change project belonging.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanManageProjectBelonging
{
    public Id<User> UserId { get; }
}
