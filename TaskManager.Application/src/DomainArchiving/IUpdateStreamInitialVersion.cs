/*
 * Declares setting the initial version of an event stream identified by a string id.
 */
namespace TaskManager.Application.DomainArchiving;
public interface IUpdateStreamInitialVersion
{
  void UpdateInitialVersion(string streamId, long version);
}
