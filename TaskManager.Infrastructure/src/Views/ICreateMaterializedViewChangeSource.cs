/*
 * Declares a factory of view change sources. It can return a builder for event-based sources, a
 * source built from one event, or an external change source.
 */
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Views;

public interface ICreateMaterializedViewChangeSource
{
    IBuildEventBasedChangeSource CreateEventBasedChangeSourceBuilder();
    IMaterializedViewChangeSource CreateEventBasedChangeSource(IEvent @event);
    IMaterializedViewChangeSource CreateExternalChangeSource();
}
