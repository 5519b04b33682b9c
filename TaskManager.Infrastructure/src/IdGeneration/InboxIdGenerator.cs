/*
 * Derives a user's inbox id from the user id plus ':inbox', so repeated calls for one user give
 * the same id.
 */
using TaskManager.Common;
using TaskManager.Domain.Inbox;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration;

public class InboxIdGenerator : IGenerateInboxId
{
    public Id<Inbox> GenerateForUserId(Id<User> userId)
    {
        return $"{userId}:inbox";
    }
}
