/*
 * Loads the pings of one issue, keyed by an id derived from the issue alone. When the load gives
 * null, it falls back to a new IssuePings built with that id and the issue id. Only a
 * non-transactional lookup is offered.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.IssuesPings;
using TaskManager.Common;
using TaskManager.Domain.IssuePings;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssuePingsRepository : EventSourcedEntityRepository<IssuePings>, IIssuePingsRepository
{
  private readonly IGenerateIssuePingsId _issuePingsIds;

  public IssuePingsRepository(
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<IssuePings> mapper,
    IEventsStream<IssuePings> eventsStream,
    IUpcastEvents<IssuePings> eventsUpcaster,
    IGenerateIssuePingsId issuePingsIds,
    ILoggerFactory loggerFactory) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
    _issuePingsIds = issuePingsIds;
  }

  public IssuePings GetForIssue(Id<Issue> issueId)
  {
    var id = _issuePingsIds.GenerateForIssue(issueId);
    // The fallback uses the same id the load used, so callers see one consistent id whether or not
    // events were stored.
    return GetById(id) ?? new IssuePings(id, issueId);
  }
}
