/*
 * Base capability for adding attachments. The edit and comment capabilities extend it.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanAddAttachment
{
    public Id<User> UserId { get; }
}
