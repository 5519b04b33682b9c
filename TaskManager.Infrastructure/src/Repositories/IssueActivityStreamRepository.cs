/*
 * Loads the activity stream of an issue, creating a new one when nothing is stored for it. The
 * stream id is not passed in. The injected generator derives it from the issue id, so every call
 * for the same issue looks up the id the generator returns for that issue. The event stream, the
 * upcaster and the event-id and correlation-id applicators all go to the base repository.
 */
using System.Data;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.IssueActivities;
using TaskManager.Common;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssueActivityStreamRepository : EventSourcedEntityRepository<IssueActivityStream>, IIssueActivityStreamRepository
{
  private readonly IGenerateIssueActivityStreamId _activityStreamIdGenerator;

  public IssueActivityStreamRepository
  (
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IEventsStream<IssueActivityStream> eventsStream,
    IUpcastEvents<IssueActivityStream> eventsUpcaster,
    ILoggerFactory loggerFactory,
    IGenerateIssueActivityStreamId activityStreamIdGenerator
  ) : base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
    _activityStreamIdGenerator = activityStreamIdGenerator;
  }

  public IssueActivityStream GetForIssue(Id<Issue> issueId)
  {
    // A null from GetById means nothing was stored under this id. The fallback stream is built
    // with this same derived id and the issue id, so the id does not change whether or not events
    // existed.
    var activityStreamId = _activityStreamIdGenerator.GenerateForIssue(issueId);
    return GetById(activityStreamId) ?? new IssueActivityStream(activityStreamId, issueId);
  }

  public async Task<IssueActivityStream> GetByIssueId(IDbTransaction transaction, Id<Issue> issueId)
  {
    // Same lookup and fallback as GetForIssue, but the read runs through the caller's database
    // transaction.
    var activityStreamId = _activityStreamIdGenerator.GenerateForIssue(issueId);
    return await GetByIdAsync(transaction, activityStreamId) ?? new IssueActivityStream(activityStreamId, issueId);
  }
}
