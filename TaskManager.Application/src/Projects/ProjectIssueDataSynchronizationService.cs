/*
 * Mirrors an issue's changes into the read data of the project that contains it. The issue's own
 * pending events, plus any extra events the caller passes, are merged and replayed in time order.
 * Each recognised event is turned into one or more calls on the project that set title, requester,
 * assignee, pending assignee, invitation flag, workgroup, state, due date, help-request flag or
 * watchers for that issue. When replay leaves the project with pending changes, the project is
 * saved and its lock and unlock events are passed to IPropagateProjectIssueLocks under the same
 * command, which pushes them out to other issue-related aggregates.
 */
using TaskManager.Domain.Issues.AssigneeInvitations.Events;
using TaskManager.Domain.Issues.Events.DueDateRemoved;
using TaskManager.Domain.Issues.Events.DueDateSet;
using TaskManager.Domain.Issues.Events.IssueAccepted;
using TaskManager.Domain.Issues.Events.IssueActivatedAfterDelay;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationAttached;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationCancelled;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationDetached;
using TaskManager.Domain.Issues.Events.IssueAssigneeSet;
using TaskManager.Domain.Issues.Events.IssueCycleRemoved;
using TaskManager.Domain.Issues.Events.IssueCycleSet;
using TaskManager.Domain.Issues.Events.IssueDelegated;
using TaskManager.Domain.Issues.Events.IssueDelegationReverted;
using TaskManager.Domain.Issues.Events.IssueMarkedAsActive;
using TaskManager.Domain.Issues.Events.IssueMovedToReview;
using TaskManager.Domain.Issues.Events.IssueRejected;
using TaskManager.Domain.Issues.Events.IssueRepeated;
using TaskManager.Domain.Issues.Events.IssueResolved;
using TaskManager.Domain.Issues.Events.IssueReopened;
using TaskManager.Domain.Issues.Events.IssueReviewDeclined;
using TaskManager.Domain.Issues.Events.IssueReviewWithdrawn;
using TaskManager.Domain.Issues.Events.RequesterSet;
using TaskManager.Domain.Issues.Events.TitleChanged;
using TaskManager.Domain.Issues.Events.WatcherAdded;
using TaskManager.Domain.Issues.Events.WatcherRemoved;
using TaskManager.Domain.Issues.Events.WorkgroupAttachedToIssue;
using TaskManager.Domain.Issues.Events.WorkgroupDetachedFromIssue;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpProvided;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestCancelled;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequested;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestsReset;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Application.Projects;

public class ProjectIssueDataSynchronizationService : ISynchronizeProjectIssueData
{
    private readonly IProjectsRepository _projects;
    private readonly IPropagateProjectIssueLocks _propagateProjectIssueLocksService;
    /// <summary>
    /// Its UserId is passed as the acting user to every IssueStateChanged call below, whoever
    /// raised the event being replayed.
    /// </summary>
    private readonly UserProfile _userProfile;

    public ProjectIssueDataSynchronizationService(
        IProjectsRepository projects,
        IPropagateProjectIssueLocks propagateProjectIssueLocksService,
        UserProfile userProfile)
    {
        _projects = projects;
        _propagateProjectIssueLocksService = propagateProjectIssueLocksService;
        _userProfile = userProfile;
    }

    /// <summary>
    /// Same as the three-argument overload, with only the issue's own pending events replayed.
    /// </summary>
    public void Synchronize(IIssue issue, TaskManager.EventSourcing.Commands.ICommand command)
        => Synchronize(issue, null, command);

    /// <summary>
    /// additionalEvents are merged with issue.MutatingEvents before replay, so callers can add
    /// events that the issue itself does not hold; null is treated as an empty sequence.
    /// </summary>
    public void Synchronize(IIssue issue, IEnumerable<TaskManager.EventSourcing.IEvent>? additionalEvents, TaskManager.EventSourcing.Commands.ICommand command)
    {
        // An issue that belongs to no project needs no synchronising, so the method returns before
        // touching the repository.
        if (!((IProvideIssueProject)issue).ProjectId.HasValue)
        {
            return;
        }

        var project = _projects.GetById(((IProvideIssueProject)issue).ProjectId!.Value);
        // A project id that no longer loads is skipped silently rather than raising an error, and
        // nothing is saved.
        if (project == null)
        {
            return;
        }

        // Union drops events equal to one already in the issue's list, Cast throws if any event is
        // not an IDomainEvent, and the stable OrderBy replays oldest first so later events
        // overwrite earlier values. For example, DueDateSetV1 followed by IssueResolvedV4 with
        // RemoveDueDate true leaves the project's due date null, while the reverse order leaves
        // the set date in place.
        foreach (var orderedEvent in issue.MutatingEvents
            .Union(additionalEvents ?? [])
            .Cast<TaskManager.EventSourcing.Events.IDomainEvent>()
            .OrderBy(x => x.OccuredAt))
        {
            // Event types with no case here fall through without effect, so adding a new issue
            // event version needs a new case to reach the project.
            switch (orderedEvent)
            {
                case TitleChangedV1 titleChanged:
                    project.IssueTitleChanged(issue.Id, titleChanged.Title);
                    break;

                // Setting the requester can also carry a new assignee; the assignee is only
                // changed when the event has one.
                case RequesterSetV2 requesterSet:
                    project.IssueRequesterChanged(issue.Id, requesterSet.NewRequesterUserId);
                    if (requesterSet.AssigneeUserId.HasValue)
                    {
                        project.IssueAssigneeChanged(issue.Id, requesterSet.AssigneeUserId.Value);
                    }
                    break;

                case DesignatedAcceptorClearedV1:
                    project.IssuePendingAssigneeChanged(issue.Id, null);
                    break;

                // Acceptance finalises the assignee, so the pending assignee is cleared and the
                // invitation flag turned off together.
                case IssueAssigneeAcceptedV2 assigneeSet:
                    project.IssueAssigneeChanged(issue.Id, assigneeSet.AssigneeId);
                    project.IssuePendingAssigneeChanged(issue.Id, null);
                    project.IssueHasAssigneeInvitationChanged(issue.Id, false);
                    break;

                // The three delegation versions are handled identically: each sets the new
                // assignee and then the state the event carries.
                case IssueDelegatedV1 delegatedV1:
                    project.IssueAssigneeChanged(issue.Id, delegatedV1.AssigneeId);
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, delegatedV1.State);
                    break;

                case IssueDelegatedV2 delegatedV2:
                    project.IssueAssigneeChanged(issue.Id, delegatedV2.AssigneeId);
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, delegatedV2.State);
                    break;

                case IssueDelegatedV3 delegatedV3:
                    project.IssueAssigneeChanged(issue.Id, delegatedV3.AssigneeId);
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, delegatedV3.State);
                    break;

                case IssueDelegationRevertedV2 delegationReverted:
                    project.IssueAssigneeChanged(issue.Id, delegationReverted.AssigneeId);
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, delegationReverted.State);
                    break;

                // Cancelling an invitation or rejecting the issue (V2) both restore an assignee
                // from the event, clear the invitation flag and apply the event's state.
                case IssueAssigneeInvitationCancelledV1 cancelled:
                    project.IssueAssigneeChanged(issue.Id, cancelled.NewAssigneeId);
                    project.IssueHasAssigneeInvitationChanged(issue.Id, false);
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, cancelled.State);
                    break;

                case IssueRejectedV2 rejected:
                    project.IssueAssigneeChanged(issue.Id, rejected.NewAssigneeId);
                    project.IssueHasAssigneeInvitationChanged(issue.Id, false);
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, rejected.State);
                    break;

                case IssueAssigneeInvitationAttachedV4:
                    project.IssueHasAssigneeInvitationChanged(issue.Id, true);
                    break;

                case DesignatedAcceptorSetV1 pendingSet:
                    project.IssuePendingAssigneeChanged(issue.Id, pendingSet.DesignatedAcceptorUserId);
                    break;

                case IssueAssigneeInvitationDetachedV2:
                    project.IssueHasAssigneeInvitationChanged(issue.Id, false);
                    project.IssuePendingAssigneeChanged(issue.Id, null);
                    break;

                case WorkgroupAttachedToIssueV1 workgroupAttached:
                    project.IssueWorkgroupChanged(issue.Id, workgroupAttached.WorkgroupId);
                    break;

                case WorkgroupDetachedFromIssueV1:
                    project.IssueWorkgroupChanged(issue.Id, null);
                    break;

                case IssueMarkedAsActiveV4 marked:
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, marked.State);
                    break;

                case IssueAcceptedV1 accepted:
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, accepted.State);
                    project.IssueHasAssigneeInvitationChanged(issue.Id, false);
                    break;

                case IssueRejectedV1 rejectedV1:
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, rejectedV1.State);
                    project.IssueHasAssigneeInvitationChanged(issue.Id, false);
                    break;

                // This event carries no state, so Review is written directly.
                case IssueMovedToReviewV2:
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, TaskManager.Domain.Issues.IssueState.Review);
                    break;

                // A resolution may also drop the due date; when RemoveDueDate is false the project
                // keeps its current due date.
                case IssueResolvedV4 resolved:
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, resolved.State);
                    if (resolved.RemoveDueDate)
                    {
                        project.IssueDueDateChanged(issue.Id, null);
                    }
                    break;

                case IssueReopenedV1 reopened:
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, reopened.TargetState);
                    break;

                case IssueReviewDeclinedV1 declined:
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, declined.TargetState);
                    break;

                case IssueReviewWithdrawnV1 withdrawn:
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, withdrawn.TargetState);
                    break;

                // A repeat starts a new occurrence: it applies the target state and replaces the
                // due date with the date part converted from the event's DueDate.
                case IssueRepeatedV3 repeated:
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, repeated.TargetState);
                    project.IssueDueDateChanged(issue.Id, TaskManager.Common.Types.DateOnly.ExtractFromDatetime(repeated.DueDate));
                    break;

                // Setting a cycle changes the state only when NewState has a value, but always
                // replaces the due date with that of the next occurrence.
                case IssueCycleSetV2 cycleSet:
                    if (cycleSet.NewState.HasValue)
                    {
                        project.IssueStateChanged(_userProfile.UserId, issue.Id, cycleSet.NewState.Value);
                    }
                    project.IssueDueDateChanged(issue.Id, TaskManager.Common.Types.DateOnly.ExtractFromDatetime(cycleSet.NextOccurence.DueDate));
                    break;

                case IssueCycleRemovedV3 cycleRemoved:
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, cycleRemoved.NewState);
                    break;

                case IssueActivatedAfterDelayV1 activated:
                    project.IssueStateChanged(_userProfile.UserId, issue.Id, activated.State);
                    break;

                case DueDateSetV1 dueDate:
                    project.IssueDueDateChanged(issue.Id, TaskManager.Common.Types.DateOnly.ExtractFromDatetime(dueDate.DueDate));
                    break;

                case DueDateRemovedV1:
                    project.IssueDueDateChanged(issue.Id, null);
                    break;

                // Only a new help request sets the flag to true; cancelling, providing help and
                // resetting requests all set it to false.
                case IssueHelpRequestedV2:
                    project.IssueHelpRequestStateChanged(issue.Id, true);
                    break;

                case IssueHelpRequestCancelledV3:
                    project.IssueHelpRequestStateChanged(issue.Id, false);
                    break;

                case IssueHelpProvidedV2:
                    project.IssueHelpRequestStateChanged(issue.Id, false);
                    break;

                case IssueHelpRequestsResetV1:
                    project.IssueHelpRequestStateChanged(issue.Id, false);
                    break;

                // Both watcher events carry the full current watcher list, so the project's list
                // is replaced rather than edited by one user.
                case WatcherAddedV1 watcherAdded:
                    project.IssueWatchersChanged(issue.Id, watcherAdded.CurrentWatchers);
                    break;

                case WatcherRemovedV1 watcherRemoved:
                    project.IssueWatchersChanged(issue.Id, watcherRemoved.CurrentWatchers);
                    break;
            }
        }

        // Replay may produce no project change, in which case neither the save nor lock
        // propagation runs.
        if (project.HasAnyMutatingEvents)
        {
            _projects.Save(project, command);

            // Propagation reads the same MutatingEvents that were just saved and acts only on lock
            // and unlock events among them.
            _propagateProjectIssueLocksService.Execute(project.MutatingEvents, command);
        }
    }
}
