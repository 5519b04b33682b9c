/*
 * Reads the list assignation that a user has for an issue, keyed by an id generated from the user
 * id and the issue id. The synchronous and the transactional overloads derive the id the same way.
 * Both pass the base repository's result through without a fallback, so no assignation object is
 * created here.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssueListsAssignationRepository : EventSourcedEntityRepository<IssueListsAssignation>, IIssueListsAssignationRepository
{
  private readonly IGenerateIssueListsAssignationId _issueListsAssignationIds;

  public IssueListsAssignationRepository
  (
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<IssueListsAssignation> mapper,
    IEventsStream<IssueListsAssignation> eventsStream,
    IUpcastEvents<IssueListsAssignation> eventsUpcaster,
    IGenerateIssueListsAssignationId issueListsAssignationIds,
    ILoggerFactory loggerFactory
  ) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
    _issueListsAssignationIds = issueListsAssignationIds;
  }

  public IssueListsAssignation GetForIssue(Id<User> userId, Id<Issue> issueId)
  {
    // Id generation and lookup happen in one expression. With no ?? default, a pair with no stored
    // events yields whatever GetById returns for an unknown id.
    return GetById(_issueListsAssignationIds.GenerateForIssue(userId, issueId));
  }

  public Task<IssueListsAssignation> GetForIssueAsync(System.Data.IDbTransaction transaction, Id<User> userId, Id<Issue> issueId)
  {
    // The base task is handed back unawaited, so the caller's transaction has to outlive the point
    // where the task is awaited.
    return GetByIdAsync(transaction, _issueListsAssignationIds.GenerateForIssue(userId, issueId));
  }
}
