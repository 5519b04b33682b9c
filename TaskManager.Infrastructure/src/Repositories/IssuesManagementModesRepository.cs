/*
 * Loads a user's issues management mode, with the entity id produced from the user id alone by the
 * generator. The synchronous and the transactional lookups both return the base result without
 * building a default. A user with no stored mode therefore gets whatever the base load returns for
 * an unknown id.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Application.IssuesManagementModes;
using TaskManager.Common;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssuesManagementModesRepository : EventSourcedEntityRepository<IssuesManagementMode>, IIssuesManagementModesRepository
{
  private readonly IGenerateIssuesManagementModeId _issuesManagementModeIdGenerator;

  public IssuesManagementModesRepository(
    IGenerateIssuesManagementModeId issuesManagementModeIdGenerator,
    IMapEventStream<IssuesManagementMode> mapper,
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IEventsStream<IssuesManagementMode> eventsStream,
    IUpcastEvents<IssuesManagementMode> eventsUpcaster,
    ILoggerFactory loggerFactory) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
    _issuesManagementModeIdGenerator = issuesManagementModeIdGenerator;
  }

  public IssuesManagementMode GetByUserId(Id<User> userId)
  {
    // GenerateForUser takes only the user id, so the mode is keyed per user and nothing else
    // narrows the lookup.
    return GetById(_issuesManagementModeIdGenerator.GenerateForUser(userId));
  }

  public Task<IssuesManagementMode> GetByUserIdAsync(System.Data.IDbTransaction transaction, Id<User> userId)
  {
    // The task is returned unawaited, so the transaction must remain open until the caller has
    // awaited it.
    return GetByIdAsync(transaction, _issuesManagementModeIdGenerator.GenerateForUser(userId));
  }
}
