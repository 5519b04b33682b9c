/*
 * Gives the minimal and maximal event id bounds for a version id.
 */
namespace TaskManager.EventSourcing.Events
{
    public interface IDefineDomainEventIdsRangeForVersion
    {
        long MinimalEventId(int versionId);

        long MaximalEventId(int versionId);
    }
}
