/*
 * Declares removing a stream's archived events, given the archived version and the archiving event
 * id.
 */
namespace TaskManager.Application.DomainArchiving;
public interface IRemoveArchivedEvents
{
  void RemoveArchivedEvents(string streamId, int archivedVersion, long archivingEventId);
}
