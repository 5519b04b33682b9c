/*
 * Carries one pending destruction request: its queue row id and target user.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Profiles.Disposal;

public class UserProfileDestructionRequest
{
    public int RequestId { get; set; }
    public Id<User> UserId { get; set; }
}
