/*
 * Delegates an issue to an assignee, a workgroup or both, and both command versions funnel into
 * one private Handle. That method clears the issue's order in its old workgroup list, resolves or
 * creates the assignee collaborator and moves the issue between workgroups. It then either edits
 * the pending assignee invitation or asks IDelegateIssueService for one. Finally it saves the
 * issue, the activity stream and the old order list, advances the lifecycle stage, synchronises
 * project data and updates list assignations.
 */
using System;
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Application.Users;
using TaskManager.Application.Workgroups;
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Issues.Services;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DelegateIssueHandler(
    IIssuesRepository issues,
    ICollaboratorsRepository collaborators,
    ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries,
    UserProfile userScope,
    IssueCollaboratorsService issueCollaborators,
    IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
    IIssueAssigneeInvitationRepository issueAssigneeInvitations,
    IWorkgroupsRepository workgroups,
    IUserRolesRepository userRoles,
    IIssueActivityStreamRepository activityStreams,
    IIssuesListRepository issuesLists,
    IDelegateIssueService delegateIssueService,
    ISynchronizeProjectIssueData projectIssueDataService,
    IssueListsAssignationService listsAssignationService,
    IUsersRepository users,
    VirtualUsersService virtualUsers,
    IDetachIssueFromWorkgroupContextsService detachIssueFromWorkgroupContextsService)
    : IHandleCommand<DelegateIssue>,
        IHandleCommand<DelegateIssueV2>
{
    public void Handle(DelegateIssue command)
    {
        // DelegateIssue carries no virtual flag, so it is looked up through issueCollaborators;
        // with no assignee id it is false and no lookup is made.
        var assigneeIsVirtual = (command.AssigneeId.HasValue && issueCollaborators.DetermineIsVirtual(command.AssigneeId.Value));
        Handle(command, assigneeIsVirtual);
    }

    public void Handle(DelegateIssueV2 command)
    {
        Handle(command, command.AssigneeIsVirtual);
    }

    private void Handle(IDelegateIssueCommand command, bool assigneeIsVirtual)
    {
        // A missing issue ends the command silently: nothing is checked or saved, and the
        // assignee-or-workgroup rule below is not enforced.
        var issue = issues.GetById(command.IssueId);
        if (issue is null)
        {
            return;
        }

        // At least one delegation target is required, and a command with neither throws before any
        // repository is written.
        if (command.AssigneeId is null && command.WorkgroupId is null)
        {
            throw new Exception("Assignee or workgroup must be specified");
        }

        var owner = collaborators.GetByUserId(command.EditorId);
        Assert.ArgumentNotNull<ArgumentRequired>(owner, nameof(owner));
        // Must run before ChangeWorkgroup below, because it reads the issue's current workgroup to
        // find the list to remove the order from.
        var beforeOrderList = RemoveIssueOrderForWorkgroupSectionRemovingFrom(command, issue, owner);
        var userRole = userRoles.GetIssueCollaborator(command.EditorId, command.IssueId);
        Collaborator? targetAssignee = null;
        if (command.AssigneeId is not null)
        {
            // Creates or restores the assignee collaborator and may save it, its user and the
            // names registry before the issue itself is saved.
            targetAssignee = GetTargetAssigneeCollaborator(command, assigneeIsVirtual);
        }

        var issueActivityStream = activityStreams.GetForIssue(issue.Id);
        IssueAssigneeInvitation? issueAssigneeInvitation = null;
        Workgroup? workgroup = null;
        if (command.WorkgroupId is not null)
        {
            workgroup = workgroups.GetById(command.WorkgroupId.Value);
            // Only a real change of workgroup detaches contexts and calls ChangeWorkgroup, so
            // within the same workgroup a new WorkgroupSectionId is not applied by this block.
            if (issue.WorkgroupId != command.WorkgroupId)
            {
                if (issue.WorkgroupId is not null)
                {
                    // Detaching uses the old workgroup id, so it has to happen before
                    // ChangeWorkgroup replaces it.
                    detachIssueFromWorkgroupContextsService.DetachIssueFromAllWorkgroupContexts(issue.Id,
                        issue.WorkgroupId.Value,
                        command.EditorId, command);
                }

                issue.ChangeWorkgroup(userRole as ICanManageIssueDelegation, command.WorkgroupId.Value,
                    command.WorkgroupSectionId);
            }
        }

        // An issue with a pending invitation has that invitation edited in place; otherwise
        // IDelegateIssueService decides, returning an invitation or null.
        if (issue.PendingAssigneeInvitationId.HasValue)
        {
            issueAssigneeInvitation = UpdatePendingAssigneeInvitation(command, issue, targetAssignee, workgroup);
        }
        else
        {
            issueAssigneeInvitation = delegateIssueService.Delegate(userRole, issue, workgroup, issueActivityStream,
                command.IssueAssigneeInvitationId, targetAssignee);
        }

        if (issueAssigneeInvitation is not null)
        {
            // An accepted invitation, for example one accepted in UpdatePendingAssigneeInvitation,
            // makes its accepted user the issue's assignee before the issue is saved.
            if (issueAssigneeInvitation.IsAccepted)
            {
                issue.AcceptAssignee(issueAssigneeInvitation.AcceptedUserId!.Value, issueAssigneeInvitation);
            }

            issueAssigneeInvitations.Save(issueAssigneeInvitation, command);
        }

        issues.Save(issue, command);
        activityStreams.Save(issueActivityStream, command);
        // Only set when the issue left another workgroup and the old list was found.
        if (beforeOrderList is not null)
        {
            issuesLists.Save(beforeOrderList, command);
        }

        // Lifecycle, project and list updates run after all saves. The stage returned here feeds
        // IssueDelegated, and the invitation's events, if any, go to project synchronisation.
        var moveIssueToNextStageResult = moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);
        projectIssueDataService.Synchronize(issue, issueAssigneeInvitation?.MutatingEvents, command);
        listsAssignationService.IssueDelegated(command.EditorId, issue, moveIssueToNextStageResult.CurrentStage, ApplicationTime.UtcNow, command);
    }

    /// <summary>
    /// Edits the issue's pending invitation. It names the new assignee as designated acceptor and
    /// drops an acceptor that no longer fits. It accepts at once when the assignee is virtual or is
    /// the editor.
    /// </summary>
    private IssueAssigneeInvitation? UpdatePendingAssigneeInvitation(IDelegateIssueCommand command, Issue issue,
        Collaborator? assignee, Workgroup? workgroup)
    {
        var issueAssigneeInvitation = issueAssigneeInvitations.GetById(issue.PendingAssigneeInvitationId!.Value);
        if (assignee is not null)
        {
            issueAssigneeInvitation.SetDesignatedAcceptor(
                Inviter.FromUser(command.EditorId), assignee.UserId);
        }

        var designatedAcceptor = issueAssigneeInvitation.DesignatedAcceptorUserId;
        // The acceptor is dismissed when there is no assignee, or when a workgroup is given and
        // the acceptor is not a member. For example, assigning user B with a workgroup that B is
        // not in first sets B as acceptor, then dismisses B.
        if (designatedAcceptor is not null &&
            (assignee is null || (workgroup is not null && !workgroup.IsUserMember(designatedAcceptor.Value))))
        {
            issueAssigneeInvitation.DismissDesignatedAcceptor(
                Inviter.FromUser(command.EditorId), designatedAcceptor.Value);
        }

        // With no assignee both tests are false, so the invitation is not accepted.
        if ((assignee?.IsVirtualUser == true) || assignee?.UserId == command.EditorId)
        {
            issueAssigneeInvitation.Accept(assignee);
        }

        return issueAssigneeInvitation;
    }

    /// <summary>
    /// Returns the old workgroup's order list with this issue's order removed, or null when no
    /// order is removed or the list is not found.
    /// </summary>
    private IssuesList? RemoveIssueOrderForWorkgroupSectionRemovingFrom(IDelegateIssueCommand command, Issue issue,
        Collaborator? owner)
    {
        var issueMovingToADifferentWorkgroup =
            issue.WorkgroupId != null && issue.WorkgroupId != command.WorkgroupId;

        var issueMovingBetweenWorkgroupSections =
            issue.WorkgroupId != null && issue.WorkgroupId == command.WorkgroupId
                                      && issue.WorkgroupSectionId != command.WorkgroupSectionId;

        // The inner test repeats the workgroup-change condition, so an issue moving between
        // sections of the same workgroup gets null. A null command.WorkgroupId on an issue that
        // has a workgroup counts as a different workgroup.
        if (issueMovingToADifferentWorkgroup || issueMovingBetweenWorkgroupSections)
        {
            if (issue.WorkgroupId is not null && issue.WorkgroupId != command.WorkgroupId)
            {
                var beforeOrderListId =
                    workgroups.GetById(issue.WorkgroupId.Value).GetIssueOrderListId(issue);
                var beforeOrderList = issuesLists.GetById(beforeOrderListId);
                beforeOrderList?.RemoveOrderForIssue(owner, issue.Id);
                return beforeOrderList;
            }
        }

        return null;
    }

    /// <summary>
    /// Resolves the assignee collaborator through CreateOrRestoreCollaborator, using the command's
    /// display, email and avatar data, and saves only the aggregates that produced mutating events.
    /// </summary>
    private Collaborator? GetTargetAssigneeCollaborator(IDelegateIssueCommand command, bool assigneeIsVirtual)
    {
        if (command.AssigneeId is null)
        {
            return null;
        }

        var assignee = collaborators.GetByUserId(command.AssigneeId.Value);
        // The names registry belongs to the user in userScope, which is not taken from the
        // command.
        var registry = collaboratorsNamesRegistries.GetForUser(userScope.UserId);
        var avatarVariant = command.AssigneeAvatarVariant is not null
            ? new AvatarVariant(command.AssigneeAvatarVariant)
            : null;
        assignee = issueCollaborators.CreateOrRestoreCollaborator(command.EditorId, assignee!,
            new IssueCollaboratorsService.CollaboratorCreationData
            {
                UserId = command.AssigneeId!.Value,
                OriginalDisplayName = command.AssigneeOriginalDisplayName,
                RequestedDisplayName = command.AssigneeDisplayName,
                Email = command.AssigneeEmailAddress,
                AvatarPath = command.AssigneeAvatarPath,
                AvatarVariant = avatarVariant,
                IsVirtual = assigneeIsVirtual
            }, registry);
        // A virtual assignee that is linked to and owned by the editor also gets a user record,
        // which is fetched or created and is saved only when it changed.
        if (assignee.IsVirtualUser && assignee.IsLinkedUserOwnedBy(command.EditorId))
        {
            var user = virtualUsers.GetOrCreate(command.AssigneeId!.Value, command.AssigneeDisplayName, command.AssigneeEmailAddress, avatarVariant);
            if (user.MutatingEvents.Any())
            {
                users.Save(user, command);
            }
        }

        if (assignee is not null && assignee.MutatingEvents.Any())
        {
            collaborators.Save(assignee, command);
        }

        if (registry.MutatingEvents.Any())
        {
            collaboratorsNamesRegistries.Save(registry, command);
        }

        return assignee;
    }
}
