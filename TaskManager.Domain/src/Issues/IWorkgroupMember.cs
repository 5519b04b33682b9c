/*
 * Pairs a user id with the id of that user's workgroup.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Domain.Issues;

public interface IWorkgroupMember
{
    Id<Workgroup> WorkgroupId { get; }
    Id<User> UserId { get; }
}
