/*
 * Project visibility repository that only wires its dependencies into the base event-sourced
 * repository. The event stream, the event-id and correlation-id applicators and the upcaster go to
 * the base, and the base provides the loading behind IProjectVisibilityRepository.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.Projects;
using TaskManager.Domain.Projects;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class ProjectVisibilityRepository : EventSourcedEntityRepository<ProjectVisibility>, IProjectVisibilityRepository
{
  public ProjectVisibilityRepository(
    IEventsStream<ProjectVisibility> eventsStream,
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<ProjectVisibility> mapper,
    IUpcastEvents<ProjectVisibility> eventsUpcaster,
    ILoggerFactory loggerFactory) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
  }
}
