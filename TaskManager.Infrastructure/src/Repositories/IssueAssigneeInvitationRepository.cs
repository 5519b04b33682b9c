/*
 * Repository for issue assignee invitations that declares no members of its own. The constructor
 * only forwards the event-id and correlation-id applicators, the event stream and the upcaster to
 * EventSourcedEntityRepository, which provides every lookup this class offers.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssueAssigneeInvitationRepository : EventSourcedEntityRepository<IssueAssigneeInvitation>, IIssueAssigneeInvitationRepository
{
  public IssueAssigneeInvitationRepository(
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IEventsStream<IssueAssigneeInvitation> eventsStream,
    IMapEventStream<IssueAssigneeInvitation> mapper,
    IUpcastEvents<IssueAssigneeInvitation> eventsUpcaster,
    ILoggerFactory loggerFactory) : base (eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
  }
}
