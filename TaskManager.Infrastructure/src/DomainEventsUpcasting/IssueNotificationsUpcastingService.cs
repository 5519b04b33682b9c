/*
 * Rewrites stored issue-notification events of older versions into their newest shapes as they are
 * read back. Created V1 and V2 become CreatedV3, archived V1 and V2 become ArchivedV3, and
 * ChangingEventProcessedV1 becomes V2. The overridden Upcast picks a private overload by runtime
 * type, and each overload returns a one-element list. Change ids in the old versioned format go
 * through the shared static regex, which drops the version part; ids that do not match are kept
 * unchanged.
 */
using System.Text.RegularExpressions;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.IssueNotifications.Events;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public class IssueNotificationsUpcastingService : EventsUpcastingService<IssueNotifications>
{
    /// <summary>
    /// Returns null for any type not listed, including events already in their newest version; each
    /// listed case yields exactly one replacement event.
    /// </summary>
    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator) =>
        @event switch
        {
            IssueNotificationsCreatedV1 created => Upcast(created),
            IssueNotificationsCreatedV2 created => Upcast(created),
            IssueNotificationsArchivedV1 archived => Upcast(archived),
            IssueNotificationsArchivedV2 archived => Upcast(archived),
            IssueNotificationsChangingEventProcessedV1 processed => Upcast(processed),
            _ => null
        };

    /// <summary>
    /// Fields map one to one onto V3, and the source event itself goes in as the last constructor
    /// argument.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueNotificationsCreatedV1 issueNotificationsCreated) =>
        new List<IEvent>
        {
            new IssueNotificationsCreatedV3(
                issueNotificationsCreated.Id,
                issueNotificationsCreated.IssueId,
                issueNotificationsCreated.OwnerUserId,
                issueNotificationsCreated.Lock,
                issueNotificationsCreated
            )
        };

    /// <summary>
    /// Identical to the V1 overload; only the input type differs.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueNotificationsCreatedV2 issueNotificationsCreated) =>
        new List<IEvent>
        {
            new IssueNotificationsCreatedV3(
                issueNotificationsCreated.Id,
                issueNotificationsCreated.IssueId,
                issueNotificationsCreated.OwnerUserId,
                issueNotificationsCreated.Lock,
                issueNotificationsCreated
            )
        };

    private IReadOnlyCollection<IEvent> Upcast(IssueNotificationsArchivedV1 issueNotificationsArchived)
    {
        // A set, so old ids that differ only in version collapse into one entry: "XV1.5.c" and
        // "XV2.5.c" both become "X.5.c" and are stored once.
        var changingIds = new HashSet<string>();

        foreach (var changingId in issueNotificationsArchived.ProcessedIssueChanges)
        {
            // Example: "IssueCreatedV1.42.abc" gives eventName "IssueCreated", eventId "42" and
            // correlationId "abc", which rebuild to "IssueCreated.42.abc"; an id without the
            // V<digits>.<digits>. shape is kept as is.
            var match = _oldChangeIdRegex.Match(changingId);
            var id = match.Success
                ? $"{match.Groups["eventName"].Value}.{match.Groups["eventId"].Value}.{match.Groups["correlationId"].Value}"
                : changingId;
            changingIds.Add(id);
        }

        // Only the processed change ids are rewritten; all other archived state is copied
        // unchanged.
        return new List<IEvent>
        {
            new IssueNotificationsArchivedV3(
                issueNotificationsArchived.Id,
                issueNotificationsArchived.Version,
                issueNotificationsArchived.IssueId,
                issueNotificationsArchived.OwnerUserId,
                issueNotificationsArchived.ProjectLock,
                issueNotificationsArchived.AlreadyDisposedLocks,
                issueNotificationsArchived.RecentNotificationId,
                issueNotificationsArchived.CurrentNotifications,
                issueNotificationsArchived.NotSeenNotifications,
                changingIds,
                issueNotificationsArchived
            )
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(IssueNotificationsArchivedV2 issueNotificationsArchived)
    {
        // Same id rewrite and duplicate collapsing as the ArchivedV1 overload.
        var changingIds = new HashSet<string>();

        foreach (var changingId in issueNotificationsArchived.ProcessedIssueChanges)
        {
            var match = _oldChangeIdRegex.Match(changingId);
            var id = match.Success
                ? $"{match.Groups["eventName"].Value}.{match.Groups["eventId"].Value}.{match.Groups["correlationId"].Value}"
                : changingId;
            changingIds.Add(id);
        }

        return new List<IEvent>
        {
            new IssueNotificationsArchivedV3(
                issueNotificationsArchived.Id,
                issueNotificationsArchived.Version,
                issueNotificationsArchived.IssueId,
                issueNotificationsArchived.OwnerUserId,
                issueNotificationsArchived.ProjectLock,
                issueNotificationsArchived.AlreadyDisposedLocks,
                issueNotificationsArchived.RecentNotificationId,
                issueNotificationsArchived.CurrentNotifications,
                issueNotificationsArchived.NotSeenNotifications,
                changingIds,
                issueNotificationsArchived
            )
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(IssueNotificationsChangingEventProcessedV1 issueNotificationsChangingEventProcessed)
    {
        // A single id gets the same rewrite as the archived sets, with no deduplication.
        var match = _oldChangeIdRegex.Match(issueNotificationsChangingEventProcessed.ChangeId);
        var changeId = match.Success
            ? $"{match.Groups["eventName"].Value}.{match.Groups["eventId"].Value}.{match.Groups["correlationId"].Value}"
            : issueNotificationsChangingEventProcessed.ChangeId;

        return new List<IEvent>
        {
            new IssueNotificationsChangingEventProcessedV2(
                issueNotificationsChangingEventProcessed.Id,
                changeId,
                issueNotificationsChangingEventProcessed
            )
        };
    }

    /// <summary>
    /// The lazy eventName ends at the first V, digits, dot, digits, dot sequence, so
    /// "VoteCastV3.1.c" splits after "VoteCast". The eventVersion group is captured but never used
    /// in the rebuilt id.
    /// </summary>
    static readonly Regex _oldChangeIdRegex = new(
        @"^(?<eventName>.+?)V(?<eventVersion>\d+)\.(?<eventId>\d+)\.(?<correlationId>.*)$",
        RegexOptions.Compiled
    );
}
