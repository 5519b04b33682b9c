/*
 * Holds notification state per user and per issue, keyed by an id generated from the user id and
 * the issue id. The two GetForIssue overloads only read. GetOrCreateForIssue reads inside a
 * transaction and, on a null result, builds a new IssueNotifications from the issue through the
 * Create factory. Callers that need an object for a pair seen for the first time should use
 * GetOrCreateForIssue.
 */
using System.Data;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Application.IssueNotifications;
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssueNotificationsRepository : EventSourcedEntityRepository<IssueNotifications>, IIssueNotificationsRepository
{
  private readonly IGenerateIssueNotificationsId _issueNotificationsIds;

  public IssueNotificationsRepository(
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<IssueNotifications> mapper,
    IEventsStream<IssueNotifications> eventsStream,
    IUpcastEvents<IssueNotifications> eventsUpcaster,
    IGenerateIssueNotificationsId issueNotificationsIds,
    ILoggerFactory loggerFactory) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
    _issueNotificationsIds = issueNotificationsIds;
  }

  public IssueNotifications GetForIssue(Id<User> userId, Id<Issue> issueId)
  {
    return GetById(_issueNotificationsIds.GenerateForIssue(userId, issueId));
  }

  public async Task<IssueNotifications> GetForIssue(IDbTransaction transaction, Id<User> userId, Id<Issue> issueId)
  {
    // The load is awaited and returned as is, so a null from the base repository reaches the
    // caller unchanged.
    return await GetByIdAsync(transaction, _issueNotificationsIds.GenerateForIssue(userId, issueId));
  }

  public async Task<IssueNotifications> GetOrCreateForIssue(IDbTransaction transaction, Id<User> userId, IIssue issue)
  {
    // The full IIssue is taken, not just its id, because the Create fallback needs the issue
    // itself as well as issue.Id and the user id.
    var issueNotificationsId = _issueNotificationsIds.GenerateForIssue(userId, issue.Id);
    // Create runs only when the load yields null. If a stored IssueNotifications exists, it is
    // returned instead of a new one.
    return await GetByIdAsync(transaction, issueNotificationsId) ??
      IssueNotifications.Create(issueNotificationsId, issue.Id, userId, issue);
  }
}
