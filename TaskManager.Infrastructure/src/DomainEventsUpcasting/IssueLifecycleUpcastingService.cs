/*
 * Upgrades stored issue lifecycle events to their newest versions as they are replayed. The
 * overridden Upcast matches the concrete old event type and hands it to a private overload, which
 * builds exactly one newer event in a fresh list. Each overload copies the old Id and payload and
 * fills in the fields the old shape lacked: mostly an expiry time, and also a null lock and a due
 * date turned into the project's own DateOnly. The old event goes along as sourceEvent. No state
 * is kept between calls, so each event is upgraded on its own, in any order.
 */
using System.Collections.Generic;
using TaskManager.Common.Types;
using DateOnly = TaskManager.Common.Types.DateOnly;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssueLifecycles.Events;
using TaskManager.Domain.IssueLifecycles.IssueLifecycleCreated;
using TaskManager.Domain.IssueLifecycles.IssueLifecycleStageChanged;
using TaskManager.Domain.IssueLifecycles.IssueLifecycleStageChangedAutomatically;
using TaskManager.Domain.IssueLifecycles.IssueLifecycleStageChangedByDueDate;
using TaskManager.Domain.IssueLifecycles.IssueMovedToAnytimeStage;
using TaskManager.Domain.IssueLifecycles.IssueMovedToSoonStage;
using TaskManager.Domain.IssueLifecycles.IssueMovedToTodayStage;
using TaskManager.Domain.IssueLifecycles.IssueMovedToTomorrowStage;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

/// <summary>
/// Rewrites stored issue lifecycle events into their current versions as they are read back, so the
/// aggregate only has to handle the newest event shapes.
/// </summary>
public class IssueLifecycleUpcastingService : EventsUpcastingService<IssueLifecycle>
{
    /// <summary>
    /// Events not matched here fall through to null, which leaves them unchanged; every branch
    /// returns exactly one replacement event.
    /// </summary>
    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator)
    {
        // Each V1 and V2 creation event is mapped straight to IssueLifecycleCreatedV3 without a
        // step through an intermediate version, so adding a newer version means updating every
        // creation branch. A type with no case here, including every current version, reaches the
        // discard and returns null.
        return @event switch
        {
            IssueLifecycleStageChangedV1 issueLifecycleStageChanged => Upcast(issueLifecycleStageChanged),
            IssueLifecycleStageChangedAutomaticallyV1 issueLifecycleStageChangedAutomatically => Upcast(issueLifecycleStageChangedAutomatically),
            IssueLifecycleStageChangedByDueDateV1 issueLifecycleStageChangedByDueDateV1 => Upcast(issueLifecycleStageChangedByDueDateV1),
            IssueLifecycleCreatedV1 lifecycleCreated => Upcast(lifecycleCreated),
            IssueLifecycleCreatedV2 lifecycleCreated => Upcast(lifecycleCreated),
            IssueLifecycleStageRefreshedV1 stageRefreshedV1 => Upcast(stageRefreshedV1),
            IssueMovedToAnytimeStageV1 movedToAnytimeStageV1 => Upcast(movedToAnytimeStageV1),
            IssueMovedToSoonStageV1 movedToSoonStageV1 => Upcast(movedToSoonStageV1),
            IssueMovedToTodayStageV1 movedToTodayStageV1 => Upcast(movedToTodayStageV1),
            IssueMovedToTomorrowStageV1 movedToTomorrowStageV1 => Upcast(movedToTomorrowStageV1),
            IssueLifecycleArchivedV1 issueLifecycleArchivedV1 => Upcast(issueLifecycleArchivedV1),
            _ => null
        };
    }

    /// <summary>
    /// A manual stage change and the automatic and due-date variants below all become the same
    /// IssueLifecycleStageChangedV2, so the distinction is lost after upcasting.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueLifecycleStageChangedV1 issueLifecycleStageChanged)
    {
        // The DateOnly used for issueDueDate is the alias from TaskManager.Common.Types, not
        // System.DateOnly. expireAt keeps the time of day: a change at 10:30 on the 5th expires at
        // 10:30 on the 6th, because AddDays shifts only the date.
        return new List<IEvent>
        {
            new IssueLifecycleStageChangedV2(
                id: issueLifecycleStageChanged.Id,
                issueId: issueLifecycleStageChanged.IssueId,
                editorId: issueLifecycleStageChanged.EditorId,
                stage: issueLifecycleStageChanged.Stage,
                changedAt: issueLifecycleStageChanged.ChangedAt,
                issueDueDate: DateOnly.ExtractFromDatetime(issueLifecycleStageChanged.IssueDueDate),
                expireAt: issueLifecycleStageChanged.ChangedAt.AddDays(1),
                sourceEvent: (IDomainEvent)issueLifecycleStageChanged
            )
        };
    }

    /// <summary>
    /// Same mapping as the manual stage change. EditorId is copied as is, so the upcast event
    /// cannot tell an automatic change from one made by that editor.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueLifecycleStageChangedAutomaticallyV1 sourceEvent)
    {
        // The expiry again counts one day from ChangedAt. A change at 23:00 expires at 23:00 the
        // next day, not at midnight.
        return new List<IEvent>
        {
            new IssueLifecycleStageChangedV2(
                id: sourceEvent.Id,
                issueId: sourceEvent.IssueId,
                editorId: sourceEvent.EditorId,
                stage: sourceEvent.Stage,
                changedAt: sourceEvent.ChangedAt,
                issueDueDate: DateOnly.ExtractFromDatetime(sourceEvent.IssueDueDate),
                expireAt: sourceEvent.ChangedAt.AddDays(1),
                sourceEvent: sourceEvent
            )
        };
    }
    
    /// <summary>
    /// Same mapping for the due-date variant. IssueDueDate goes through
    /// DateOnly.ExtractFromDatetime like the other two stage-change overloads, so all three give V2
    /// the same due-date type.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueLifecycleStageChangedByDueDateV1 sourceEvent)
    {
        // Only ChangedAt decides expireAt, even though this variant is tied to a due date. The due
        // date is stored but plays no part in the expiry.
        return new List<IEvent>
        {
            new IssueLifecycleStageChangedV2(
                id: sourceEvent.Id,
                issueId: sourceEvent.IssueId,
                editorId: sourceEvent.EditorId,
                stage: sourceEvent.Stage,
                changedAt: sourceEvent.ChangedAt,
                issueDueDate: DateOnly.ExtractFromDatetime(sourceEvent.IssueDueDate),
                expireAt: sourceEvent.ChangedAt.AddDays(1),
                sourceEvent: sourceEvent
            )
        };
    }

    /// <summary>
    /// V1 creation events had no management mode, so they get ManagementMode.Advanced, the default.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueLifecycleCreatedV1 lifecycleCreated)
    {
        // @lock is null because V1 carries no lock value to copy. Code that reads the lock of a
        // replayed lifecycle must allow for null.
        return new List<IEvent>
        {
            new IssueLifecycleCreatedV3(
                id: lifecycleCreated.Id,
                issueId: lifecycleCreated.IssueId,
                ownerId: lifecycleCreated.OwnerId,
                stage: lifecycleCreated.Stage,
                mode: ManagementMode.Advanced,
                @lock: null,
                sourceEvent: lifecycleCreated
            )
        };
    }

    /// <summary>
    /// V2 already has a management mode, so the stored Mode is kept rather than replaced by the
    /// default. Only the lock is added.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueLifecycleCreatedV2 lifecycleCreated)
    {
        // A V2 event that stored a lock-free lifecycle and a V1 event both end with @lock null.
        // After upcasting, nothing shows which version they came from except sourceEvent.
        return new List<IEvent>
        {
            new IssueLifecycleCreatedV3(
                id: lifecycleCreated.Id,
                issueId: lifecycleCreated.IssueId,
                ownerId: lifecycleCreated.OwnerId,
                stage: lifecycleCreated.Stage,
                mode: lifecycleCreated.Mode,
                @lock: null,
                sourceEvent: lifecycleCreated
            )
        };
    }

    /// <summary>
    /// The refresh gets the same one-day expiry rule, counted from the refresh time.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueLifecycleStageRefreshedV1 stageRefreshedV1)
    {
        // A refresh at 08:15 on the 3rd expires at 08:15 on the 4th. The V1 event has no stage, so
        // none is added.
        return new List<IEvent>
        {
            new IssueLifecycleStageRefreshedV2(
                id: stageRefreshedV1.Id,
                issueId: stageRefreshedV1.IssueId,
                editorId: stageRefreshedV1.EditorId,
                refreshedAt: stageRefreshedV1.RefreshedAt,
                expireAt: stageRefreshedV1.RefreshedAt.AddDays(1),
                sourceEvent: stageRefreshedV1
            )
        };
    }
    
    /// <summary>
    /// The four day-stage moves share one rule: expiry is set to one day after the move.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueMovedToAnytimeStageV1 movedToAnytimeStageV1)
    {
        // The Anytime move carries no stage field. The stage is implied by the event type, and
        // only the move time and expiry are kept.
        return new List<IEvent>
        {
            new IssueMovedToAnytimeStageV2(
                id: movedToAnytimeStageV1.Id,
                issueId: movedToAnytimeStageV1.IssueId,
                editorId: movedToAnytimeStageV1.EditorId,
                movedAt: movedToAnytimeStageV1.MovedAt,
                expireAt: movedToAnytimeStageV1.MovedAt.AddDays(1),
                sourceEvent: movedToAnytimeStageV1
            )
        };
    }
    
    /// <summary>
    /// Soon move: same shape and one-day expiry as the Anytime move. Only the event type differs.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueMovedToSoonStageV1 movedToSoonStageV1)
    {
        // A move at 12:00 on the 1st gives expireAt 12:00 on the 2nd.
        return new List<IEvent>
        {
            new IssueMovedToSoonStageV2(
                id: movedToSoonStageV1.Id,
                issueId: movedToSoonStageV1.IssueId,
                editorId: movedToSoonStageV1.EditorId,
                movedAt: movedToSoonStageV1.MovedAt,
                expireAt: movedToSoonStageV1.MovedAt.AddDays(1),
                sourceEvent: movedToSoonStageV1
            )
        };
    }
    
    /// <summary>
    /// Today move: same mapping as the other day-stage moves, with the expiry counted from MovedAt.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueMovedToTodayStageV1 movedToTodayStageV1)
    {
        // The expiry follows MovedAt, not the calendar day it names, so a late-evening move stays
        // unexpired until that time on the next day.
        return new List<IEvent>
        {
            new IssueMovedToTodayStageV2(
                id: movedToTodayStageV1.Id,
                issueId: movedToTodayStageV1.IssueId,
                editorId: movedToTodayStageV1.EditorId,
                movedAt: movedToTodayStageV1.MovedAt,
                expireAt: movedToTodayStageV1.MovedAt.AddDays(1),
                sourceEvent: movedToTodayStageV1
            )
        };
    }
    
    /// <summary>
    /// Tomorrow move: same mapping and one-day expiry as the other three moves.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueMovedToTomorrowStageV1 movedToTomorrowStageV1)
    {
        // expireAt is MovedAt plus one day, here and in the three overloads above, so a change to
        // this rule has to be made in all four.
        return new List<IEvent>
        {
            new IssueMovedToTomorrowStageV2(
                id: movedToTomorrowStageV1.Id,
                issueId: movedToTomorrowStageV1.IssueId,
                editorId: movedToTomorrowStageV1.EditorId,
                movedAt: movedToTomorrowStageV1.MovedAt,
                expireAt: movedToTomorrowStageV1.MovedAt.AddDays(1),
                sourceEvent: movedToTomorrowStageV1
            )
        };
    }
    
    /// <summary>
    /// Unlike the other events, the archive expiry reuses the date the issue entered its current
    /// stage instead of adding a day.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueLifecycleArchivedV1 issueLifecycleArchivedV1)
    {
        // Unlike the other upcasts, the archive event keeps its Version and the full lifecycle
        // state: mode, lock, last due date and already disposed locks. expireAt equals
        // MovedToCurrentStageDate exactly, so an issue moved to its stage on the 10th has expireAt
        // on the 10th.
        return new List<IEvent>
        {
            new IssueLifecycleArchivedV2(
                id: issueLifecycleArchivedV1.Id,
                version: issueLifecycleArchivedV1.Version,
                issueId: issueLifecycleArchivedV1.IssueId,
                ownerId: issueLifecycleArchivedV1.OwnerId,
                stage: issueLifecycleArchivedV1.Stage,
                mode: issueLifecycleArchivedV1.Mode,
                @lock: issueLifecycleArchivedV1.Lock,
                movedToCurrentStageDate: issueLifecycleArchivedV1.MovedToCurrentStageDate,
                lastIssueDueDate: issueLifecycleArchivedV1.LastIssueDueDate,
                alreadyDisposedLocks: issueLifecycleArchivedV1.AlreadyDisposedLocks,
                expireAt: issueLifecycleArchivedV1.MovedToCurrentStageDate,
                sourceEvent: issueLifecycleArchivedV1
            )
        };
    }
}
