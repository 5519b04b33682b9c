/*
 * Declares queueing removal of archived events for a stream, with its owner, archived version and
 * event id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
namespace TaskManager.Application.DomainArchiving;
public interface IEnqueueArchivedEventsRemoval
{
  void Enqueue(Id<User> ownerUserId, string streamId, int archivedVersion, long eventId);
}
