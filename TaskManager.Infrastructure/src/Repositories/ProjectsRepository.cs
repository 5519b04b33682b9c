/*
 * Project repository with no members beyond its constructor. The event stream, the two applicators
 * and the upcaster are forwarded to the base event-sourced repository, which supplies the
 * behaviour behind IProjectsRepository.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.Projects;
using TaskManager.Domain.Projects;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class ProjectsRepository : EventSourcedEntityRepository<Project>, IProjectsRepository
{
  public ProjectsRepository(
    IEventsStream<Project> eventsStream,
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<Project> mapper,
    IUpcastEvents<Project> eventsUpcaster,
    ILoggerFactory loggerFactory) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
  }
}
