/*
 * Derives the id of a user's inbox from that user's id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Inbox;

public interface IGenerateInboxId
{
    public Id<Inbox> GenerateForUserId(Id<User> userId);
}
