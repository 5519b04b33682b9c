/*
 * Loads the per-user seen log of an issue's activity stream, or builds a new one when none is
 * stored. The log id comes from the seen-log id generator, which is given the issue and the owner.
 * GetById, inherited from the event-sourced base repository, looks that id up. The stream id
 * generator is consulted only when a new log has to be built.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.IssueActivities;
using TaskManager.Common;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class ActivityStreamSeenLogRepository : EventSourcedEntityRepository<IssueActivityStreamSeenLog>,
    IActivityStreamSeenLogRepository
{
    private readonly IGenerateIssueActivityStreamId _activityStreamIdGenerator;
    private readonly IGenerateIssueActivityStreamSeenLogId _activityStreamSeenLogIdGenerator;

    /// <inheritdoc />
    public ActivityStreamSeenLogRepository(IApplyEventId eventIdApplicator,
        IApplyCorrelationId correlationIdApplicator, IEventsStream<IssueActivityStreamSeenLog> eventsStream,
        IUpcastEvents<IssueActivityStreamSeenLog> eventsUpcaster, ILoggerFactory loggerFactory,
        IGenerateIssueActivityStreamId activityStreamIdGenerator,
        IGenerateIssueActivityStreamSeenLogId activityStreamSeenLogIdGenerator) : base(eventIdApplicator,
        correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
    {
        _activityStreamIdGenerator = activityStreamIdGenerator;
        _activityStreamSeenLogIdGenerator = activityStreamSeenLogIdGenerator;
    }

    /// <summary>
    /// Callers receive either the stored log or a new in-memory one, so they always get a non-null
    /// log to work with.
    /// </summary>
    public IssueActivityStreamSeenLog GetForIssue(Id<Issue> issueId, Id<User> ownerUserId)
    {
        var logId = _activityStreamSeenLogIdGenerator.GenerateForIssue(issueId, ownerUserId);
        var log = GetById(logId);

        // GetById yields null when nothing is stored under the id. A fresh log is then built with
        // that same log id, a stream id taken from the issue alone, and the owner. It is returned
        // without being persisted here.
        if (log == null)
        {
            var streamId = _activityStreamIdGenerator.GenerateForIssue(issueId);
            log = new IssueActivityStreamSeenLog(logId, streamId, ownerUserId);
        }

        return log;
    }
}
