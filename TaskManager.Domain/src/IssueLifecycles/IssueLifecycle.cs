/*
 * Tracks which planning stage (None, Soon, Tomorrow, Today or Anytime) one user's issue sits in,
 * as an event-sourced aggregate. Public commands first check that the editor is the owner and that
 * the issue matches, then express every change as an applied event; fields are assigned only in
 * the private When handlers. The stage follows the issue's due date in the user's local time, the
 * local days passed since the stage was entered, and issue conditions (delegated, resolved,
 * delayed, sent to review) that push it back to None. A project lock or Simple management mode
 * stops the stage commands from changing anything, and both locking and switching to Simple reset
 * the stage to None. Each stage event also carries a next stage transition date worked out from
 * the target stage and the due date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Types;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.IssueLifecycles.Events;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.IssuesManagementModes.Providers;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.IssueLifecycles;

public class IssueLifecycle : EventSourcedEntity<IssueLifecycle>, IAggregateRoot, IIssueLifecycle
{
    public override Id<IssueLifecycle> Id { get; protected set; }
    public IssueLifecycleStage Stage { get; private set; }
    private Id<User> OwnerId { get; set; }
    private Id<Issue> IssueId { get; set; }
    private ProjectIssueLock? ProjectLock { get; set; }
    /// <summary>
    /// While a project lock is held, every stage command returns early without applying events.
    /// </summary>
    public bool IsLocked => ProjectLock.HasValue;
    /// <summary>
    /// Time the current stage was entered or last refreshed. MoveToNextStage counts local days from
    /// it, and EnsureNextStageTransitionDateCalculated uses it as the base for recomputing.
    /// </summary>
    private DateTime MovedToCurrentStageDate { get; set; }

    /// <summary>
    /// Due date last recorded for the issue. MoveToNextStage compares it with the issue's current
    /// due date to detect a change, and StageChanged events overwrite it as well.
    /// </summary>
    private DateOnly? LastIssueDueDate { get; set; }
    /// <summary>
    /// Set by stage events and NextStageTransitionDateSetV1. It is null in the Today stage, and in
    /// stages other than Tomorrow when the issue has no due date.
    /// </summary>
    private DateTime? NextStageTransitionDate { get; set; }
    public ManagementMode ManagementMode { get; protected set; }

    /// <summary>
    /// Locks that have been released by Unlock or replaced by RefreshIssueLockState. Unlock
    /// consults this set so that a repeated unlock with an old lock is ignored instead of throwing.
    /// </summary>
    private HashSet<ProjectIssueLock> _alreadyDisposedLocks = new HashSet<ProjectIssueLock>();

    /// <summary>
    /// Entry point for rebuilding the aggregate from a stored event stream; the events and the
    /// stream version go to the base class.
    /// </summary>
    public IssueLifecycle(IEnumerable<IEvent> domainEvents, int streamVersion)
        : base(domainEvents, streamVersion) {}

    public static IssueLifecycle Create(
        Id<IssueLifecycle> id,
        Id<Issue> issueId,
        Id<User> ownerId,
        IProvideIssuesManagementMode? mode,
        IProvideIssueLockInfo @lock)
    {
        // Without a mode provider, the lifecycle starts in Advanced mode.
        return new IssueLifecycle(
            id,
            issueId,
            ownerId,
            mode?.CurrentManagementMode ?? ManagementMode.Advanced,
            @lock);
    }

    /// <summary>
    /// Checks that the identifiers are specified and that the lock provider is present; the owner
    /// id is not checked. The lifecycle starts in stage None, carrying whatever project lock the
    /// provider reports.
    /// </summary>
    private IssueLifecycle(
        Id<IssueLifecycle> id,
        Id<Issue> issueId,
        Id<User> ownerId,
        ManagementMode mode,
        IProvideIssueLockInfo @lock)
    {
        Assert.True<ArgumentRequired>(TaskManager.Common.Id.IsSpecified(id), nameof(id));
        Assert.True<ArgumentRequired>(TaskManager.Common.Id.IsSpecified(issueId), nameof(issueId));
        Assert.True<ArgumentRequired>(@lock != null, nameof(@lock));
        Apply(
            new IssueLifecycleCreated.IssueLifecycleCreatedV3(
                id,
                issueId,
                ownerId,
                IssueLifecycleStage.None,
                mode,
                @lock.ProjectLock)
        );
    }

    private void When(IssueLifecycleCreated.IssueLifecycleCreatedV3 lifecycleCreated)
    {
        Id = lifecycleCreated.Id;
        IssueId = lifecycleCreated.IssueId;
        OwnerId = lifecycleCreated.OwnerId;
        ManagementMode = lifecycleCreated.Mode;
        ProjectLock = lifecycleCreated.Lock;
    }

    /// <summary>
    /// Places the issue in Soon at the user's request and refreshes the due date first. When the
    /// stage is already Soon, a refresh event moves only the entry time and the transition date,
    /// yet the result still reports Changed with Soon as both the previous and the current stage.
    /// </summary>
    public ChangeStageResult MoveToSoon(
        IHandleUserLocalTime userTimeService,
        Id<User> editorId,
        Id<Issue> issueId,
        IProvideIssueDueDate dueDateProvider,
        DateTime currentDate)
    {
        // Captured before any event is applied, because the stage events overwrite Stage.
        var previousStage = Stage;

        Assert.True<IssueLifecycleOwnerRequired>(OwnerId == editorId, editorId, Id);
        Assert.True<InvalidIssue>(IssueId == issueId, issueId, Id);

        // In these cases the result reports None, not the actual stage.
        if (ManagementMode == ManagementMode.Simple || IsLocked)
            return ChangeStageResult.NoChange(IssueLifecycleStage.None);

        // Records the provider's due date before the transition date is computed, so the stored
        // due date matches the one used in that calculation.
        UpdateLastDueDate(dueDateProvider);

        var nextStageTransitionDate =
            CalculateNextStageTransitionDate(userTimeService, IssueLifecycleStage.Soon, currentDate, dueDateProvider.DueDate);

        if (Stage == IssueLifecycleStage.Soon)
            Apply(
                new IssueLifecycleStageRefreshedV2(
                    Id,
                    issueId,
                    editorId,
                    currentDate,
                    nextStageTransitionDate));
        else
            Apply(
                new IssueMovedToSoonStage.IssueMovedToSoonStageV2(
                    Id,
                    issueId,
                    editorId,
                    currentDate,
                    nextStageTransitionDate));

        return ChangeStageResult.Changed(previousStage, IssueLifecycleStage.Soon, currentDate);
    }

    private void When(IssueMovedToSoonStage.IssueMovedToSoonStageV2 issueMovedToSoonStage)
    {
        Stage = issueMovedToSoonStage.Stage;
        MovedToCurrentStageDate = issueMovedToSoonStage.MovedAt;
        NextStageTransitionDate = issueMovedToSoonStage.NextStageTransitionDate;
    }

    /// <summary>
    /// Same flow as MoveToSoon, but targeting Today. For Today, CalculateNextStageTransitionDate
    /// returns null, so the applied event always clears the transition date.
    /// </summary>
    public ChangeStageResult MoveToToday(
        IHandleUserLocalTime userTimeService,
        Id<User> editorId,
        Id<Issue> issueId,
        IProvideIssueDueDate dueDate,
        DateTime currentDate)
    {
        var previousStage = Stage;

        Assert.True<IssueLifecycleOwnerRequired>(OwnerId == editorId, editorId, Id);
        Assert.True<InvalidIssue>(IssueId == issueId, issueId, Id);

        if (ManagementMode == ManagementMode.Simple || IsLocked)
            return ChangeStageResult.NoChange(IssueLifecycleStage.None);

        UpdateLastDueDate(dueDate);

        var nextStageTransitionDate =
            CalculateNextStageTransitionDate(userTimeService, IssueLifecycleStage.Today, currentDate, dueDate.DueDate);

        if (Stage == IssueLifecycleStage.Today)
            Apply(
                new IssueLifecycleStageRefreshedV2(
                    Id,
                    issueId,
                    editorId,
                    currentDate,
                    nextStageTransitionDate));
        else
            Apply(
                new IssueMovedToTodayStage.IssueMovedToTodayStageV2(
                    Id,
                    issueId,
                    editorId,
                    currentDate,
                    nextStageTransitionDate));

        return ChangeStageResult.Changed(previousStage, IssueLifecycleStage.Today, currentDate);
    }

    private void When(IssueMovedToTodayStage.IssueMovedToTodayStageV2 issueMovedToTodayStage)
    {
        Stage = issueMovedToTodayStage.Stage;
        MovedToCurrentStageDate = issueMovedToTodayStage.MovedAt;
        NextStageTransitionDate = issueMovedToTodayStage.NextStageTransitionDate;
    }

    /// <summary>
    /// Unlike the other manual moves, this one returns a bool and does nothing when the stage is
    /// already Anytime, so no refresh event is ever applied for Anytime.
    /// </summary>
    public bool MoveToAnytime(
        IHandleUserLocalTime userTimeService,
        Id<User> editorId,
        Id<Issue> issueId,
        IProvideIssueDueDate dueDateProvider,
        DateTime movedAt)
    {
        Assert.True<IssueLifecycleOwnerRequired>(OwnerId == editorId, editorId, Id);
        Assert.True<InvalidIssue>(IssueId == issueId, issueId, Id);

        if (ManagementMode == ManagementMode.Simple || IsLocked)
            return false;

        if (Stage == IssueLifecycleStage.Anytime)
            return false;

        UpdateLastDueDate(dueDateProvider);

        // For Anytime, the transition date comes from the due date. For example, a due date 10
        // local days ahead yields the start of local day 3 from now, which is 7 days before the
        // due date.
        var nextStageTransitionDate = CalculateNextStageTransitionDate(userTimeService, IssueLifecycleStage.Anytime, movedAt, dueDateProvider.DueDate);

        Apply(new IssueMovedToAnytimeStage.IssueMovedToAnytimeStageV2(Id, issueId, editorId, movedAt, nextStageTransitionDate));

        return true;
    }

    private void When(IssueMovedToAnytimeStage.IssueMovedToAnytimeStageV2 issueMovedToAnytimeStage)
    {
        Stage = issueMovedToAnytimeStage.Stage;
        MovedToCurrentStageDate = issueMovedToAnytimeStage.MovedAt;
        NextStageTransitionDate = issueMovedToAnytimeStage.NextStageTransitionDate;
    }

    /// <summary>
    /// Same flow as MoveToSoon, targeting Tomorrow. The transition date is always the start of the
    /// next local day, when MoveToNextStage promotes Tomorrow to Today.
    /// </summary>
    public ChangeStageResult MoveToTomorrow(
        IHandleUserLocalTime userTimeService,
        Id<User> editorId,
        Id<Issue> issueId,
        IProvideIssueDueDate dueDateProvider,
        DateTime currentDate)
    {
        var previousStage = Stage;

        Assert.True<IssueLifecycleOwnerRequired>(OwnerId == editorId, editorId, Id);
        Assert.True<InvalidIssue>(IssueId == issueId, issueId, Id);

        if (ManagementMode == ManagementMode.Simple || IsLocked)
            return ChangeStageResult.NoChange(IssueLifecycleStage.None);

        UpdateLastDueDate(dueDateProvider);

        var nextStageTransitionDate = CalculateNextStageTransitionDate(
            userTimeService, IssueLifecycleStage.Tomorrow, currentDate, dueDateProvider.DueDate);

        if (Stage == IssueLifecycleStage.Tomorrow)
            Apply(
                new IssueLifecycleStageRefreshedV2(
                    Id, issueId, editorId, currentDate, nextStageTransitionDate));
        else
            Apply(
                new IssueMovedToTomorrowStage.IssueMovedToTomorrowStageV2(
                    Id,
                    issueId,
                    editorId,
                    currentDate,
                    nextStageTransitionDate));
        return ChangeStageResult.Changed(previousStage, IssueLifecycleStage.Tomorrow, currentDate);
    }

    private void When(IssueMovedToTomorrowStage.IssueMovedToTomorrowStageV2 issueMovedToTomorrowStage)
    {
        Stage = issueMovedToTomorrowStage.Stage;
        MovedToCurrentStageDate = issueMovedToTomorrowStage.MovedAt;
        NextStageTransitionDate = issueMovedToTomorrowStage.NextStageTransitionDate;
    }

    /// <summary>
    /// The two checks are independent. A differing non-null due date records the new value, a
    /// removed due date clears the recorded one, and an unchanged due date applies nothing.
    /// </summary>
    private void UpdateLastDueDate(IProvideIssueDueDate dueDateProvider)
    {
        if (dueDateProvider.DueDate.HasValue && LastIssueDueDate != dueDateProvider.DueDate)
            Apply(
                new IssueLifecycleLastIssueDueDateSet.IssueLifecycleLastIssueDueDateSetV1(
                    Id,
                    IssueId,
                    OwnerId,
                    dueDateProvider.DueDate.Value)
            );

        if (dueDateProvider.DueDate == null && LastIssueDueDate != null)
            Apply(
                new IssueLifecycleLastIssueDueDateRemoved.IssueLifecycleLastIssueDueDateRemovedV1(
                    Id,
                    IssueId,
                    OwnerId
                )
            );
    }

    /// <summary>
    /// A refresh keeps Stage and only restarts the stage clock and the transition date.
    /// </summary>
    private void When(IssueLifecycleStageRefreshedV2 issueLifecycleStageRefreshed)
    {
        MovedToCurrentStageDate = issueLifecycleStageRefreshed.RefreshedAt;
        NextStageTransitionDate = issueLifecycleStageRefreshed.NextStageTransitionDate;
    }

    /// <summary>
    /// Runs the automatic placement with the creation flag set. This stops an issue with a project
    /// or workgroup from being put into Today just because it has no stage.
    /// </summary>
    public ChangeStageResult MoveCreatedIssueToCorrectStage(
        IHandleUserLocalTime userTimeService,
        Id<User> editorId,
        IIssue issue,
        DateTime currentDate) =>
        MoveToNextStage(
            userTimeService,
            editorId,
            issue,
            currentDate,
            creatingIssue: true);

    public ChangeStageResult MoveToNextStage(
        IHandleUserLocalTime userTimeService,
        Id<User> editorId,
        IIssue issue,
        DateTime currentDate) =>
        MoveToNextStage(
            userTimeService,
            editorId,
            issue,
            currentDate,
            false);

    /// <summary>
    /// Works out the automatic stage. Each branch returns on its first match: mode or lock stops
    /// it; delegated, resolved, delayed or in-review issues are reset to None; a changed due date
    /// places the issue by due date; Today stays; Tomorrow becomes Today after a local day; a stage
    /// that differs from the due-date stage moves after a local day; a stageless issue without a
    /// due date goes to Today.
    /// </summary>
    private ChangeStageResult MoveToNextStage(
        IHandleUserLocalTime userTimeService,
        Id<User> editorId,
        IIssue issue,
        DateTime currentDate,
        bool creatingIssue)
    {
        var previousStage = Stage;

        Assert.ArgumentNotNull<ArgumentRequired>(issue, nameof(issue));
        Assert.True<IssueLifecycleOwnerRequired>(OwnerId == editorId, editorId, Id);
        Assert.True<InvalidIssue>(IssueId == issue.Id, issue.Id, Id);

        if (ManagementMode == ManagementMode.Simple || IsLocked)
            return ChangeStageResult.NoChange(IssueLifecycleStage.None);

        // These conditions take precedence over any due-date logic, so such an issue always ends
        // in None. Its current due date is recorded through the StageChanged event when a reset
        // happens.
        if (IssueIsDelegated(issue) || IssueIsResolved(issue) || IssueIsDelayed(issue) ||
            IssueSentToReviewByUser(issue))
            return ResetLifecycleIfRequired(
                userTimeService,
                issue.Id,
                issue.DueDate,
                editorId,
                currentDate);

        var currentLocalTime = userTimeService.AdjustToLocalTime(currentDate);

        var issueDueDateLocalTime = issue.DueDate.HasValue
            ? (DateTime?)userTimeService.AdjustToLocalTime(issue.DueDate.Value.ToDateTime())
            : null;

        // CalculateDueDateBasedStage never returns None, so dueDateBasedStage is None only when
        // the issue has no due date and the stage is already None.
        var dueDateBasedStage = issueDueDateLocalTime.HasValue
            ? CalculateDueDateBasedStage(
                DateOnly.ExtractFromDatetime(issueDueDateLocalTime.Value),
                currentLocalTime,
                userTimeService)
            : Stage;

        // The second condition re-enters due-date placement after a reset. For example, a
        // delegated issue was reset to None with its due date recorded, and once it is no longer
        // delegated the dates match, but Stage None still triggers placement.
        if (issue.DueDate != LastIssueDueDate || (LastIssueDueDate != null && Stage == IssueLifecycleStage.None))
        {
            UpdateLastDueDate(issue);

            // When the due date was just removed, this block is skipped and control falls through
            // to the elapsed-days checks, with dueDateBasedStage equal to the current stage.
            if (issueDueDateLocalTime.HasValue)
            {
                var nextStageTransitionDate = CalculateNextStageTransitionDate(
                    userTimeService, dueDateBasedStage, currentDate, issue.DueDate);
                // The transition date event is applied even when the stage turns out to be
                // unchanged, so the stored date keeps up with the new due date.
                if (nextStageTransitionDate != NextStageTransitionDate)
                    Apply(
                        new NextStageTransitionDateSetV1(
                            Id,
                            IssueId,
                            nextStageTransitionDate));

                if (Stage == dueDateBasedStage)
                    return ChangeStageResult.NoChange(Stage);

                Apply(
                    new IssueLifecycleStageChanged.IssueLifecycleStageChangedV2(
                        Id,
                        issue.Id,
                        editorId,
                        dueDateBasedStage,
                        currentDate,
                        issue.DueDate,
                        nextStageTransitionDate));

                return ChangeStageResult.Changed(previousStage, dueDateBasedStage, currentDate);
            }
        }

        // Today is a final stage for the automatic flow; it only makes sure a transition date has
        // been computed.
        if (Stage == IssueLifecycleStage.Today)
        {
            EnsureNextStageTransitionDateCalculated(userTimeService, issue);
            return ChangeStageResult.NoChange(Stage);
        }

        var currentDayDate = userTimeService.AdjustToLocalTime(MovedToCurrentStageDate).Date;
        // Compares local calendar dates, not elapsed hours. For example, a stage entered late on
        // local day D and checked early on day D+1 gives 1, even though less than a day has
        // passed.
        var daysPassed = (currentLocalTime.Date - currentDayDate).Days;

        // Tomorrow is promoted to Today regardless of the due date, once the local day has
        // changed.
        if (Stage == IssueLifecycleStage.Tomorrow && daysPassed >= 1)
        {
            var nextStageTransitionDate = CalculateNextStageTransitionDate(
                userTimeService,
                IssueLifecycleStage.Today,
                currentDate,
                issue.DueDate);
            Apply(
                new IssueLifecycleStageChanged.IssueLifecycleStageChangedV2(
                    Id,
                    issue.Id,
                    editorId,
                    IssueLifecycleStage.Today,
                    currentDate,
                    issue.DueDate,
                    nextStageTransitionDate));

            return ChangeStageResult.Changed(previousStage, IssueLifecycleStage.Today, currentDate);
        }

        // The one-day wait keeps a stage set earlier the same day, including one the user chose,
        // from being overridden by the due-date stage until the next local day.
        if (Stage != dueDateBasedStage && daysPassed >= 1)
        {
            var nextStageTransitionDate = CalculateNextStageTransitionDate(
                userTimeService,
                dueDateBasedStage,
                currentDate,
                issue.DueDate);

            Apply(
                new IssueLifecycleStageChanged.IssueLifecycleStageChangedV2(
                    Id,
                    issue.Id,
                    editorId,
                    dueDateBasedStage,
                    currentDate,
                    issue.DueDate,
                    nextStageTransitionDate));

            return ChangeStageResult.Changed(previousStage, dueDateBasedStage, currentDate);
        }

        // An issue in a project or workgroup is left without a stage when it is created; it then
        // falls through to the transition date check.
        if (creatingIssue && (issue.ProjectId.HasValue || issue.WorkgroupId.HasValue))
        {
            // Do nothing, we want to keep no stage for issues in projects
        }
        else if (Stage == IssueLifecycleStage.None && dueDateBasedStage == IssueLifecycleStage.None)
        {
            // Issues without a stage will be moved to today
            var nextStageTransitionDate = CalculateNextStageTransitionDate(
                userTimeService,
                IssueLifecycleStage.Today,
                currentDate,
                issue.DueDate);
            Apply(
                new IssueLifecycleStageChanged.IssueLifecycleStageChangedV2(
                    Id,
                    issue.Id,
                    editorId,
                    IssueLifecycleStage.Today,
                    currentDate,
                    issue.DueDate,
                    nextStageTransitionDate));
            return ChangeStageResult.Changed(previousStage, IssueLifecycleStage.Today, currentDate);
        }

        // Reached when nothing moved, for example a Soon issue whose due-date stage is still Soon,
        // or an issue checked again on the same local day.
        EnsureNextStageTransitionDateCalculated(userTimeService, issue);
        return ChangeStageResult.NoChange(Stage);
    }

    /// <summary>
    /// Recomputes the transition date only when it is missing or earlier than the time the stage
    /// was entered. The recomputation is based on that entry time, not on the current time.
    /// </summary>
    private void EnsureNextStageTransitionDateCalculated(
        IHandleUserLocalTime userTimeService,
        IIssue issue)
    {
        if (NextStageTransitionDate.HasValue)
        {
            var refreshDate = MovedToCurrentStageDate;
            if (NextStageTransitionDate.Value >= refreshDate)
                return;
        }

        var nextStageTransitionDate =
            CalculateNextStageTransitionDate(
                userTimeService,
                Stage,
                MovedToCurrentStageDate,
                issue.DueDate);

        Apply(new NextStageTransitionDateSetV1(Id, IssueId, nextStageTransitionDate));
    }

    private void When(NextStageTransitionDateSetV1 nextStageTransitionDateSet)
    {
        NextStageTransitionDate = nextStageTransitionDateSet.NextStageTransitionDate;
    }

    /// <summary>
    /// Resets the stage to None at the occurrence date and records the issue's current due date
    /// when a reset happens. If the stage was already None, no reset is applied, so a due date that
    /// the issue has lost is cleared separately below.
    /// </summary>
    public void ResetLifecycleAfterCycleOccurrence(
        IHandleUserLocalTime userTimeService,
        Id<User> editorId,
        Issue issue,
        CycleOccurence occurrence)
    {
        Assert.ArgumentNotNull<InvalidOperation>(occurrence, "Cycle occurrence required");

        ResetLifecycleIfRequired(
            userTimeService,
            IssueId,
            issue.DueDate,
            editorId,
            occurrence.Date);

        if (LastIssueDueDate.HasValue && !issue.DueDate.HasValue)
            Apply(
                new IssueLifecycleLastIssueDueDateRemoved.IssueLifecycleLastIssueDueDateRemovedV1(
                    Id,
                    IssueId,
                    OwnerId)
            );
    }

    /// <summary>
    /// Applying the same lock again does nothing, and a different lock while one is held throws.
    /// After locking, the stage is reset to None at the lock time; passing the stored due date
    /// keeps LastIssueDueDate unchanged.
    /// </summary>
    public void Lock(IHandleUserLocalTime userTimeService, Id<User> editorId, DateTime lockedDate, ProjectIssueLock projectIssueLock)
    {
        if (ProjectLock == projectIssueLock)
            return;

        Assert.False<InvalidOperation>(
            IsLocked,
            $"Lock {ProjectLock} already applied, cannot apply lock {projectIssueLock} on Lifecycle for {Id}");

        Apply(new IssueLifecycleLockedV1(Id, IssueId, editorId, projectIssueLock));

        ResetLifecycleIfRequired(
            userTimeService,
            IssueId,
            LastIssueDueDate,
            editorId,
            lockedDate);
    }

    private void When(IssueLifecycleLockedV1 issueLifecycleLocked)
    {
        ProjectLock = issueLifecycleLocked.Lock;
    }

    /// <summary>
    /// Releases the current lock without changing the stage. The next MoveToNextStage call, no
    /// longer blocked by the lock, places the issue again.
    /// </summary>
    public void Unlock(Id<User> editorId, ProjectIssueLock projectIssueLock)
    {
        // When nothing is locked, a lock that was already released or replaced is ignored, and any
        // other lock throws.
        if (IsLocked == false)
        {
            if (_alreadyDisposedLocks.Contains(projectIssueLock))
                return;

            throw new InvalidOperation($"No lock applied, cannot unlock {Id} using lock {projectIssueLock}");
        }

        // Only the lock currently held can release it.
        Assert.True<InvalidOperation>(ProjectLock == projectIssueLock,
            $"Cannot unlock using lock {projectIssueLock}, lock {ProjectLock} was applied");

        Apply(new IssueLifecycleUnlockedV1(Id, IssueId, editorId, projectIssueLock));
    }

    private void When(IssueLifecycleUnlockedV1 issueLifecycleUnlocked)
    {
        ProjectLock = null;
        // Remembering the released lock lets a later Unlock with that same lock return quietly.
        _alreadyDisposedLocks.Add(issueLifecycleUnlocked.Lock);
    }

    /// <summary>
    /// Brings the lock in line with the externally reported state. Same lock: nothing happens.
    /// Different lock: the lock is replaced without a stage reset. No lock reported while locked:
    /// unlock as the owner. New lock while unlocked: Lock, which resets the stage. Neither locked:
    /// nothing.
    /// </summary>
    public void RefreshIssueLockState(
        IHandleUserLocalTime userTimeService,
        ProjectIssueLock? issueProjectLock,
        DateTime? lockedAt,
        Id<User>? lockedBy)
    {
        var isLocked = issueProjectLock.HasValue;

        if (IsLocked)
        {
            if (isLocked)
            {
                if (ProjectLock == issueProjectLock)
                    return;

                // This path reads lockedBy, and the lock path below also reads lockedAt, so
                // callers must supply both whenever they report a lock.
                Apply(
                    new IssueLifecycleLockReplacedV1(Id, IssueId, lockedBy!.Value, ProjectLock!.Value,
                        issueProjectLock.Value));
                return;
            }

            Unlock(OwnerId, ProjectLock!.Value);
            return;
        }

        if (isLocked)
        {
            Lock(userTimeService, lockedBy!.Value, lockedAt!.Value, issueProjectLock!.Value);
        }
    }

    private void When(IssueLifecycleLockReplacedV1 lockReplaced)
    {
        ProjectLock = lockReplaced.CurrentLock;
        // The replaced lock joins the released set, so a late Unlock with it while not locked
        // returns quietly. While another lock is held, however, it still fails the lock match
        // check.
        _alreadyDisposedLocks.Add(lockReplaced.PreviousLock);
    }

    /// <summary>
    /// The archive event carries the full state together with the base class's unmutated version.
    /// Its handler restores every field from the event alone.
    /// </summary>
    public void Archive()
    {
        Apply(
            new IssueLifecycleArchivedV2(
                Id,
                base.UnmutatedVersion,
                IssueId,
                OwnerId,
                Stage,
                ManagementMode,
                ProjectLock,
                MovedToCurrentStageDate,
                LastIssueDueDate,
                _alreadyDisposedLocks,
                NextStageTransitionDate));
    }

    private void When(IssueLifecycleArchivedV2 lifecycleArchived)
    {
        Id = lifecycleArchived.Id;
        IssueId = lifecycleArchived.IssueId;
        OwnerId = lifecycleArchived.OwnerId;
        ManagementMode = lifecycleArchived.Mode;
        ProjectLock = lifecycleArchived.Lock;
        // Copied into a new set, so the aggregate does not share the event's collection.
        _alreadyDisposedLocks = new HashSet<ProjectIssueLock>(lifecycleArchived.AlreadyDisposedLocks);
        Stage = lifecycleArchived.Stage;
        MovedToCurrentStageDate = lifecycleArchived.MovedToCurrentStageDate;
        LastIssueDueDate = lifecycleArchived.LastIssueDueDate;
        NextStageTransitionDate = lifecycleArchived.NextStageTransitionDate;
    }

    private void When(IssueLifecycleStageChanged.IssueLifecycleStageChangedV2 @event)
    {
        WhenStateChanged(@event.Stage, @event.ChangedAt, @event.IssueDueDate);
        NextStageTransitionDate = @event.NextStageTransitionDate;
    }

    /// <summary>
    /// Besides the stage and its entry time, this also overwrites the recorded due date with the
    /// one carried by the event, which may be null.
    /// </summary>
    private void WhenStateChanged(IssueLifecycleStage stage, DateTime changedAt, DateTime? dueDate)
    {
        Stage = stage;
        MovedToCurrentStageDate = changedAt;
        LastIssueDueDate = DateOnly.ExtractFromDatetime(dueDate);
    }

    /// <summary>
    /// The mode event is applied before the follow-up moves, because MoveToNextStage and
    /// MoveToAnytime return early while the mode is still Simple. Choosing the mode already in
    /// effect throws.
    /// </summary>
    public void ChangeManagementMode(
        ManagementMode newManagementMode,
        Id<User> editorId,
        IIssue issue,
        DateTime currentDate,
        IHandleUserLocalTime userTimeService)
    {
        Assert.True<IssueLifecycleManagementModeAlreadySelected>(ManagementMode != newManagementMode, Id);

        Apply(new IssueLifecycleManagementModeChangedV1(Id, IssueId, newManagementMode));

        switch (newManagementMode)
        {
            case ManagementMode.Simple:
                // ResetLifecycleIfRequired does not check the mode, so the reset goes ahead even
                // though the mode is now Simple.
                ResetLifecycleIfRequired(
                    userTimeService,
                    issue.Id,
                    issue.DueDate,
                    editorId,
                    currentDate);
                break;
            case ManagementMode.Advanced:
                // An issue with a due date is placed automatically. One without a due date goes to
                // Anytime, unless it is delegated, resolved, delayed or in review, in which case
                // it keeps its stage. The move results are discarded.
                if (issue.DueDate.HasValue)
                    MoveToNextStage(userTimeService, editorId, issue, currentDate);
                else if (IssueIsDelegated(issue) || IssueIsResolved(issue) || IssueIsDelayed(issue) ||
                         IssueSentToReviewByUser(issue))
                    break;
                else
                    MoveToAnytime(userTimeService, editorId, issue.Id, issue, currentDate);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(newManagementMode));
        }
    }

    private void When(IssueLifecycleManagementModeChangedV1 issueLifecycleManagementModeChanged)
    {
        ManagementMode = issueLifecycleManagementModeChanged.NewManagementMode;
    }

    private void When(IssueLifecycleLastIssueDueDateRemoved.IssueLifecycleLastIssueDueDateRemovedV1 dueDateRemovedV1)
    {
        LastIssueDueDate = null;
    }

    private void When(IssueLifecycleLastIssueDueDateSet.IssueLifecycleLastIssueDueDateSetV1 issueLifecycleLastIssueDueDateSet)
    {
        LastIssueDueDate = DateOnly.ExtractFromDatetime(issueLifecycleLastIssueDueDateSet.IssueDueDate);
    }

    /// <summary>
    /// Moves the lifecycle to None and returns Changed, or returns NoChange when it is already
    /// None. It checks neither mode nor lock, and the event records the given due date as the last
    /// due date.
    /// </summary>
    private ChangeStageResult ResetLifecycleIfRequired(
        IHandleUserLocalTime userTimeService,
        Id<Issue> issueId,
        DateOnly? issueDueDate,
        Id<User> editorId,
        DateTime currentDate)
    {
        var previousStage = Stage;

        if (Stage != IssueLifecycleStage.None)
        {
            var nextStageTransitionDate =
                CalculateNextStageTransitionDate(
                    userTimeService,
                    IssueLifecycleStage.None,
                    currentDate,
                    issueDueDate);

            Apply(
                new IssueLifecycleStageChanged.IssueLifecycleStageChangedV2(
                    Id,
                    issueId,
                    editorId,
                    IssueLifecycleStage.None,
                    currentDate,
                    issueDueDate,
                    nextStageTransitionDate
                )
            );
            return ChangeStageResult.Changed(previousStage, IssueLifecycleStage.None, currentDate);
        }

        return ChangeStageResult.NoChange(Stage);
    }

    /// <summary>
    /// Returns the local day start at which the stage should next move. Tomorrow gives the start of
    /// the next local day, and Today gives null. Otherwise, relative to local day D: no due date
    /// gives null, a due date at most D+1 (including overdue) gives D+1, one beyond D+7 gives the
    /// due date minus 7, and one from D+2 to D+7 gives the due date minus 1. For example, a due
    /// date at D+4 gives D+3.
    /// </summary>
    private DateTime? CalculateNextStageTransitionDate(
        IHandleUserLocalTime userTimeService,
        IssueLifecycleStage stage,
        DateTime currentDate,
        DateOnly? dueDate)
    {
        var currentLocalTime = userTimeService.AdjustToLocalTime(currentDate);
        var currentDayDate = currentLocalTime.Date;

        if (stage == IssueLifecycleStage.Tomorrow)
        {
            // Become today in one day
            return currentDayDate.AddDays(1);
        }
        else if (stage == IssueLifecycleStage.Today)
        {
            return null;
        }

        if (dueDate == null)
            return null;

        var issueDueDateLocalTime = dueDate.Value.ToDateTime(); // date with zero time
        // Whole local days from today to the due date; a negative value means the due date has
        // passed.
        var daysUntilDueDate = (issueDueDateLocalTime.Date - currentDayDate.Date).Days;

        if (daysUntilDueDate <= 1)
        {
            // Today or tomorrow
            return currentDayDate.AddDays(1); // Become today or anytime in tomorrow
        }

        if (daysUntilDueDate > 7)
        {
            // 7 days to due date
            currentLocalTime = issueDueDateLocalTime.Date;
            return currentLocalTime.AddDays(-7)
                .Date; // Become soon, in 7 days, just show soon (if issue was moved from soon), anytime if issue was already in anytime.
        }

        if (daysUntilDueDate >= 2)
        {
            // Soon
            currentLocalTime = issueDueDateLocalTime.Date;
            return currentLocalTime.AddDays(-1).Date; // Become tomorrow in 1 day
        }

        return null;
    }

    /// <summary>
    /// Maps the days between the local current date and the due date to a stage. For example, a due
    /// date 5 days ahead gives Soon, 1 day ahead gives Tomorrow, today or already past gives Today,
    /// and 8 or more days ahead gives Anytime. None is never returned.
    /// </summary>
    public static IssueLifecycleStage CalculateDueDateBasedStage(
        DateOnly issueDueDate,
        DateTime currentDate,
        IHandleUserLocalTime userTimeService)
    {
        var currentLocalTime = userTimeService.AdjustToLocalTime(currentDate);

        if (IsInSoonRange(issueDueDate, currentLocalTime))
            return IssueLifecycleStage.Soon;

        if (IsInTomorrowRange(issueDueDate, currentLocalTime))
            return IssueLifecycleStage.Tomorrow;

        if (IsInTodayRange(issueDueDate, currentLocalTime))
            return IssueLifecycleStage.Today;

        return IssueLifecycleStage.Anytime;
    }

    private static bool IsInSoonRange(DateOnly dueDate, DateTime currentDate)
    {
        // This is the current date minus the due date, so future due dates give negative values;
        // for example, a due date 3 days ahead gives -3.
        var daysUntilDueDate = (currentDate.Date - dueDate).Days;
        return daysUntilDueDate <= -2 && daysUntilDueDate >= -7;
    }

    private static bool IsInTomorrowRange(DateOnly dueDate, DateTime currentDate)
    {
        var daysUntilDueDate = (currentDate.Date - dueDate).Days;
        return daysUntilDueDate == -1;
    }

    private static bool IsInTodayRange(DateOnly dueDate, DateTime currentDate)
    {
        var daysUntilDueDate = (currentDate.Date - dueDate).Days;
        // Includes past due dates, so overdue issues count as Today.
        return daysUntilDueDate >= 0;
    }

    private bool IssueIsDelegated(IIssue issue)
    {
        // Delegated means the owner is not the assignee, or the owner requested the issue and an
        // assignee invitation is still pending.
        return issue.AssigneeId != OwnerId || (issue.RequesterId == OwnerId && issue.PendingAssigneeInvitationId.HasValue);
    }

    private static bool IssueIsResolved(IIssue issue)
    {
        return issue.State == IssueState.Resolved;
    }

    private static bool IssueIsDelayed(IIssue issue)
    {
        return issue.Delay != null;
    }

    private bool IssueSentToReviewByUser(IIssue issue)
    {
        // Covers an issue that the owner works on and has put into review for a different
        // requester.
        return issue.AssigneeId == OwnerId && issue.State == IssueState.InReview && issue.RequesterId != OwnerId;
    }

    /// <summary>
    /// Describes the result of a domain command that may change the lifecycle's stage.
    /// </summary>
    public readonly struct ChangeStageResult
    {
        public IssueLifecycleStage PreviousStage { get; }
        public IssueLifecycleStage CurrentStage { get; }
        /// <summary>
        /// Set by Changed, even when the previous and current stages are equal after a refresh.
        /// </summary>
        public bool StageChanged { get; }
        /// <summary>
        /// Null for NoChange results.
        /// </summary>
        public DateTime? DateChanged { get; }

        private ChangeStageResult(
            IssueLifecycleStage previousStage,
            IssueLifecycleStage currentStage,
            DateTime? dateChanged,
            bool stageChanged)
        {
            PreviousStage = previousStage;
            CurrentStage = currentStage;
            StageChanged = stageChanged;
            DateChanged = dateChanged;
        }

        public static ChangeStageResult NoChange(IssueLifecycleStage stage) =>
            new(stage, stage, null, stageChanged: false);

        public static ChangeStageResult Changed(
            IssueLifecycleStage fromStage,
            IssueLifecycleStage toStage,
            DateTime dateChanged) =>
            new(fromStage, toStage, dateChanged, stageChanged: true);
    }
}
