/*
 * Edit capability. It extends attachment adding, so any editor can also attach.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanEditIssue : ICanAddAttachment
{
    public Id<User> UserId { get; }
}
