/*
 * Adds fetching a user's inbox by owner user id to the event-sourced Inbox repository.
 */
using TaskManager.Common;
using TaskManager.Domain.Inbox;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Inbox;
public interface IInboxRepository
  : IEventSourcedEntityRepository<Domain.Inbox.Inbox>
{
  Domain.Inbox.Inbox GetForUser(Id<User> ownerUserId);
}
