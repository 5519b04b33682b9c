using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Local.Api.Infrastructure.DI;

public static class EventsTypesRegistryBuilderOptionsExtensions
{
    /// <summary>
    /// Domain events without an EventName attribute are named from their namespace and version
    /// suffix, e.g. TaskManager.Domain.Issues.Events.CommentAddedV1 as Issues.CommentAdded.v1.
    /// </summary>
    public static void RegisterDomainEventsFromDomainAssemblies(this EventsTypesRegistryBuilder.BuilderOptions options)
    {
        options.EventNameConventions = [new PingDomainEventNamesConvention()];
    }
}
