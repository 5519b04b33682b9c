/*
 * Projects issue, due-date and lifecycle-stage domain events into one IssuesLifecycleMonitorView
 * per issue. Each handler finds the view through IssuesLifecycleMonitorViews.By.ViewId with the
 * issue's id and hands the writer a lambda that copies fields from the event. Creation and
 * archiving events start the view, due-date and cycle events rewrite only DueDate, and stage
 * events rewrite the stage and its two timestamps, so each event type touches only its own subset
 * of fields. IssueListsAssignationsObserver writes CurrentList into the same view, which is why
 * the start handlers only default that field instead of overwriting it.
 */
using TaskManager.Application;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.Domain.Issues.Events;
using TaskManager.Common.Types;
using TaskManager.Domain.Issues.Events.DueDateSet;
using TaskManager.Domain.Issues.Events.DueDateRemoved;
using TaskManager.Domain.Issues.Events.IssueCycleSet;
using TaskManager.Domain.Issues.Events.IssueRepeated;
using TaskManager.Domain.Cycles.Events.CycleRepetitionOccured;
using TaskManager.Domain.IssueLifecycles.IssueMovedToSoonStage;
using TaskManager.Domain.IssueLifecycles.IssueMovedToTomorrowStage;
using TaskManager.Domain.IssueLifecycles.IssueMovedToTodayStage;
using TaskManager.Domain.IssueLifecycles.IssueMovedToAnytimeStage;
using TaskManager.Domain.IssueLifecycles.IssueLifecycleStageChanged;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssueLifecycles.Events;
using TaskManager.Domain.Issues.Events.IssueDeleted;
using IssueLifecycleStage = TaskManager.ReadModel.Issues.Views.IssueLifecycleStage;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueLifecycleMonitorEventsObserver : UserDomainEventsObserver<IssueLifecycleMonitorEventsObserver>
{
    /// <summary>
    /// Every handler calls Initialize, Update, SetSingle or Remove on this writer with a view spec,
    /// a mutator and the event, and the mutator receives that same event as e.
    /// </summary>
    readonly MaterializedViewProjectionWriter<IssuesLifecycleMonitorView> _writer;

    public IssueLifecycleMonitorEventsObserver(
        MaterializedViewProjectionWriter<IssuesLifecycleMonitorView> writer,
        UserProfile userProfile)
        : base(userProfile)
    {
        _writer = writer;
    }

    public void When(IssueArchivedV5 issueArchived)
    {
        _writer.Initialize(
            IssuesLifecycleMonitorViews.By.ViewId(issueArchived.Id),
            (view, e) =>
            {
                // Archiving resets the stage to None and carries over the event's due date,
                // converted with ToDateTime, or null when the event has none.
                view.LifecycleStage = IssueLifecycleStage.None;
                view.IssueId = e.Id;
                view.DueDate = e.DueDate?.ToDateTime();
                // ??= keeps a list name already stored on the view, such as one written by
                // IssueListsAssignationsObserver, and writes an empty string only when the field
                // is null, so CurrentList is not left null.
                view.CurrentList ??= string.Empty;
            },
            issueArchived);
    }

    /// <summary>
    /// Reverting the archive event deletes the whole view rather than restoring the field values it
    /// had before.
    /// </summary>
    public void Revert(IssueArchivedV5 issueArchived)
    {
        _writer.Remove(IssuesLifecycleMonitorViews.By.ViewId(issueArchived.Id), issueArchived);
    }

    public void When(IssueCreatedV3 issueCreated)
    {
        _writer.Initialize(
            IssuesLifecycleMonitorViews.By.ViewId(issueCreated.Id),
            (view, e) =>
            {
                // Unlike the archive handler, creation leaves DueDate untouched.
                view.LifecycleStage = IssueLifecycleStage.None;
                view.IssueId = e.Id;
                view.CurrentList ??= string.Empty;
            },
            issueCreated);
    }

    public void Revert(IssueCreatedV3 issueCreated)
    {
        _writer.Remove(IssuesLifecycleMonitorViews.By.ViewId(issueCreated.Id), issueCreated);
    }

    public void When(DueDateSetV1 dueDateSet)
    {
        _writer.Update(
            IssuesLifecycleMonitorViews.By.ViewId(dueDateSet.IssueId),
            (view, e) =>
            {
                view.DueDate = e.DueDate;
            },
            dueDateSet);
    }

    public void When(DueDateRemovedV1 dueDateRemoved)
    {
        _writer.Update(
            IssuesLifecycleMonitorViews.By.ViewId(dueDateRemoved.IssueId),
            (view, e) =>
            {
                // Clears only the due date; the stage fields keep their values.
                view.DueDate = null;
            },
            dueDateRemoved);
    }

    /// <summary>
    /// Setting a cycle replaces DueDate with the date carried on the cycle event.
    /// </summary>
    public void When(IssueCycleSetV2 cycleSet)
    {
        _writer.Update(
            IssuesLifecycleMonitorViews.By.ViewId(cycleSet.IssueId),
            (view, e) =>
            {
                view.DueDate = e.DueDate;
            },
            cycleSet);
    }

    public void When(IssueRepeatedV3 issueRepeated)
    {
        _writer.Update(
            IssuesLifecycleMonitorViews.By.ViewId(issueRepeated.IssueId),
            (view, e) =>
            {
                view.DueDate = e.DueDate;
            },
            issueRepeated);
    }

    /// <summary>
    /// V1 and V2 of the repetition event are handled the same way: each replaces DueDate with the
    /// event's DueDate.
    /// </summary>
    public void When(CycleRepetitionOccuredV1 repetition)
    {
        _writer.Update(
            IssuesLifecycleMonitorViews.By.ViewId(repetition.IssueId),
            (view, e) =>
            {
                view.DueDate = e.DueDate;
            },
            repetition);
    }

    public void When(CycleRepetitionOccuredV2 repetition)
    {
        _writer.Update(
            IssuesLifecycleMonitorViews.By.ViewId(repetition.IssueId),
            (view, e) =>
            {
                view.DueDate = e.DueDate;
            },
            repetition);
    }

    /// <summary>
    /// The four moved-to-stage handlers and the stage-changed handler write the same four fields.
    /// They differ only in event type, and the stage-changed handler takes its timestamp from
    /// ChangedAt instead of MovedAt.
    /// </summary>
    public void When(IssueMovedToSoonStageV2 issueMovedToSoon)
    {
        _writer.SetSingle(
            IssuesLifecycleMonitorViews.By.ViewId(issueMovedToSoon.IssueId),
            (view, e) =>
            {
                view.IssueId = e.IssueId.Value;
                view.LifecycleStage = Map(e.Stage);
                view.MovedToCurrentStageAt = e.MovedAt;
                view.NextStageTransitionDate = e.NextStageTransitionDate;
            },
            issueMovedToSoon);
    }

    public void When(IssueMovedToTomorrowStageV2 issueMovedToTomorrow)
    {
        _writer.SetSingle(
            IssuesLifecycleMonitorViews.By.ViewId(issueMovedToTomorrow.IssueId),
            (view, e) =>
            {
                view.IssueId = e.IssueId.Value;
                view.LifecycleStage = Map(e.Stage);
                view.MovedToCurrentStageAt = e.MovedAt;
                view.NextStageTransitionDate = e.NextStageTransitionDate;
            },
            issueMovedToTomorrow);
    }

    public void When(IssueMovedToTodayStageV2 issueMovedToToday)
    {
        _writer.SetSingle(
            IssuesLifecycleMonitorViews.By.ViewId(issueMovedToToday.IssueId),
            (view, e) =>
            {
                view.IssueId = e.IssueId.Value;
                view.LifecycleStage = Map(e.Stage);
                view.MovedToCurrentStageAt = e.MovedAt;
                view.NextStageTransitionDate = e.NextStageTransitionDate;
            },
            issueMovedToToday);
    }

    public void When(IssueMovedToAnytimeStageV2 issueMovedToAnytime)
    {
        _writer.SetSingle(
            IssuesLifecycleMonitorViews.By.ViewId(issueMovedToAnytime.IssueId),
            (view, e) =>
            {
                view.IssueId = e.IssueId.Value;
                view.LifecycleStage = Map(e.Stage);
                view.MovedToCurrentStageAt = e.MovedAt;
                view.NextStageTransitionDate = e.NextStageTransitionDate;
            },
            issueMovedToAnytime);
    }

    public void When(IssueLifecycleStageChangedV2 issueLifecycleStageChanged)
    {
        _writer.SetSingle(
            IssuesLifecycleMonitorViews.By.ViewId(issueLifecycleStageChanged.IssueId),
            (view, e) =>
            {
                view.IssueId = e.IssueId.Value;
                view.LifecycleStage = Map(e.Stage);
                view.MovedToCurrentStageAt = e.ChangedAt;
                view.NextStageTransitionDate = e.NextStageTransitionDate;
            },
            issueLifecycleStageChanged);
    }

    /// <summary>
    /// Only the transition date changes here. LifecycleStage and MovedToCurrentStageAt keep the
    /// values written by the last stage event.
    /// </summary>
    public void When(NextStageTransitionDateSetV1 issueLifecycleStageChanged)
    {
        _writer.Update(
            IssuesLifecycleMonitorViews.By.ViewId(issueLifecycleStageChanged.IssueId),
            (view, e) =>
            {
                view.IssueId = e.IssueId.Value;
                view.NextStageTransitionDate = e.NextStageTransitionDate;
            },
            issueLifecycleStageChanged);
    }

    /// <summary>
    /// A refresh overwrites both timestamps but neither IssueId nor LifecycleStage, so the stage
    /// recorded by the last move or change persists with a new start time.
    /// </summary>
    public void When(IssueLifecycleStageRefreshedV2 issueLifecycleStageRefreshed)
    {
        _writer.SetSingle(
            IssuesLifecycleMonitorViews.By.ViewId(issueLifecycleStageRefreshed.IssueId),
            (view, e) =>
            {
                view.MovedToCurrentStageAt = e.RefreshedAt;
                view.NextStageTransitionDate = e.NextStageTransitionDate;
            },
            issueLifecycleStageRefreshed);
    }

    /// <summary>
    /// The archived lifecycle keeps its stage entry time from the event's MovedToCurrentStageDate
    /// rather than from an archive timestamp.
    /// </summary>
    public void When(IssueLifecycleArchivedV2 lifecycleArchived)
    {
        _writer.SetSingle(
            IssuesLifecycleMonitorViews.By.ViewId(lifecycleArchived.IssueId),
            (view, e) =>
            {
                view.IssueId = e.IssueId.Value;
                view.LifecycleStage = Map(e.Stage);
                view.MovedToCurrentStageAt = e.MovedToCurrentStageDate;
                view.NextStageTransitionDate = e.NextStageTransitionDate;
            },
            lifecycleArchived);
    }

    /// <summary>
    /// Deletion only flags the view, which stays in the store, whereas the Revert handlers remove
    /// it.
    /// </summary>
    public void When(IssueDeletedV1 issueDeleted)
    {
        _writer.Update(
            IssuesLifecycleMonitorViews.By.ViewId(issueDeleted.IssueId),
            (view, e) =>
            {
                view.IsDeleted = true;
            },
            issueDeleted);
    }

    /// <summary>
    /// Casts by numeric value, so the domain and read-model IssueLifecycleStage enums must keep
    /// matching underlying values. A domain member with value 2 becomes whichever read-model member
    /// has value 2. A value with no read-model member still casts without error, giving an unnamed
    /// enum value.
    /// </summary>
    private static IssueLifecycleStage Map(TaskManager.Domain.IssueLifecycles.IssueLifecycleStage domainStage)
    {
        return (IssueLifecycleStage)domainStage;
    }
}
