/*
 * Loads the help requests of an issue, keyed by an id derived from the issue alone, and builds a
 * new IssueHelpRequests when the load gives null. Two overloads follow the same path: one reads
 * without a transaction, the other reads inside the caller's database transaction.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Common;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssueHelpRequestsRepository : EventSourcedEntityRepository<IssueHelpRequests>, IIssueHelpRequestsRepository
{
  private readonly IGenerateIssueHelpRequestId _helpRequestsIds;

  public IssueHelpRequestsRepository
  (
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IEventsStream<IssueHelpRequests> eventsStream,
    IUpcastEvents<IssueHelpRequests> eventsUpcaster,
    IGenerateIssueHelpRequestId helpRequestsIds,
    ILoggerFactory loggerFactory
  ) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
    _helpRequestsIds = helpRequestsIds;
  }

  public IssueHelpRequests GetForIssue(Id<Issue> issueId)
  {
    // The derived id is used both for the read and for the fallback instance, so the caller gets
    // the same id either way.
    var id = _helpRequestsIds.GenerateForIssue(issueId);
    return GetById(id) ?? new IssueHelpRequests(id, issueId);
  }

  public IssueHelpRequests GetForIssue(System.Data.IDbTransaction dbTransaction, Id<Issue> issueId)
  {
    var id = _helpRequestsIds.GenerateForIssue(issueId);
    // This overload keeps a synchronous signature by reading Result of the asynchronous load. The
    // null fallback matches the overload above.
    return GetByIdAsync(dbTransaction, id).Result ?? new IssueHelpRequests(id, issueId);
  }
}
