/*
 * Gives access to an issue's lifecycle per owning user. The id comes from the owner id and the
 * issue id together. Both the plain lookup and the lookup inside a database transaction return the
 * base repository's result unchanged, with no default instance. A caller must therefore handle a
 * lifecycle that has no stored events yet.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Common;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssueLifecyclesRepository : EventSourcedEntityRepository<IssueLifecycle>, IIssueLifecyclesRepository
{
  private readonly IGenerateIssueLifecycleId _lifecycleIds;

  public IssueLifecyclesRepository
  (
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<IssueLifecycle> mapper,
    IEventsStream<IssueLifecycle> eventsStream,
    IUpcastEvents<IssueLifecycle> eventsUpcaster,
    IGenerateIssueLifecycleId lifecycleIds,
    ILoggerFactory loggerFactory) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
    _lifecycleIds = lifecycleIds;
  }

  public IssueLifecycle GetForIssue(Id<User> ownerUserId, Id<Issue> issueId)
  {
    // The owner id is an input to the lifecycle id, alongside the issue id.
    var id = _lifecycleIds.GenerateForIssue(ownerUserId, issueId);
    return GetById(id);
  }

  public Task<IssueLifecycle> GetForIssueAsync(System.Data.IDbTransaction transaction, Id<User> ownerUserId, Id<Issue> issueId)
  {
    var id = _lifecycleIds.GenerateForIssue(ownerUserId, issueId);
    // The base task is returned without awaiting it. The transaction passed in must stay open
    // until the caller has awaited the result.
    return GetByIdAsync(transaction, id);
  }
}
