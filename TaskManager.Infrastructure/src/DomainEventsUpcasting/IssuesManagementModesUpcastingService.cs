using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.IssuesManagementModes.Events;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

/// <summary>
/// Upcasts management-mode creation events to V2, which adds a mode value.
/// </summary>
public class IssuesManagementModesUpcastingService : EventsUpcastingService<IssuesManagementMode>
{
    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator) =>
        @event switch
        {
            IssuesManagementModeCreatedV1 created => Upcast(created),
            _ => null
        };

    /// <summary>
    /// V1 recorded no mode, so every old record is given ManagementMode.Advanced as its default when
    /// it is replayed.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssuesManagementModeCreatedV1 managementModeCreated) =>
        new List<IEvent>
        {
            new IssuesManagementModeCreatedV2(
                managementModeCreated.Id,
                managementModeCreated.UserId,
                ManagementMode.Advanced,
                managementModeCreated
            )
        };
}
