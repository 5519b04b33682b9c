/*
 * Delegates an issue by building an assignee invitation, clearing issue state that depends on who
 * delegates, and attaching the invitation. Delegate refuses an issue that already has a pending
 * invitation, builds the invitation, then lets the collaborator's role choose the requester or the
 * workgroup-member path. Both paths end in AttachInvitationToIssue, which attaches the invitation
 * and adds at most one activity entry. The issue and the activity stream are changed in place, and
 * the built invitation is returned.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Workgroups.Exceptions;

namespace TaskManager.Domain.Issues.Services;

using AssigneeInvitationId = Common.Id<IssueAssigneeInvitation>;

public class DelegateIssueService : IDelegateIssueService
{
    public IssueAssigneeInvitation Delegate(IAmIssueCollaborator collaborator, Issue issue, Workgroup? workgroup,
        IssueActivityStream activityStream, AssigneeInvitationId assigneeInvitationId, Collaborator? assignee)
    {
        // two pending invitations violates most of the issue lifecycle logic
        Assert.False<AssigneeAlreadyInvited>(issue.PendingAssigneeInvitationId.HasValue, issue.Id);

        // The invitation is built before the role switch, so the membership assertion runs even
        // for a collaborator that then fails with InvalidPermissions.
        IssueAssigneeInvitation assigneeInvitation = BuildIssueAssigneeInvitation(issue, workgroup, collaborator.UserId,
            assigneeInvitationId, assignee);

        switch (collaborator)
        {
            // Requester is matched first, so a collaborator implementing both role interfaces
            // takes the requester path.
            case IAmIssueRequester requester:
                DelegateAsRequester(requester, issue, activityStream, assigneeInvitation);
                break;
            case IAmIssueWorkgroupMember workgroupMember:
                DelegateAsWorkgroupMember(workgroupMember, issue, activityStream, assigneeInvitation);
                break;
            default:
                throw new InvalidPermissions("Only requesters and workgroup members can delegate issues");
        }

        return assigneeInvitation;
    }

    private static void DelegateAsRequester(IAmIssueRequester requester, Issue issue, IssueActivityStream activityStream,
        IssueAssigneeInvitation? assigneeInvitation)
    {
        // Cyclic issues are never reopened here; for the rest, Reopen's boolean result decides
        // whether a reopened entry is recorded.
        if (!issue.HasCycle && issue.Reopen(requester))
            activityStream.AddIssueReopened(requester.UserId);

        // The delay is kept only when the requester is the designated acceptor. Requester U1
        // delegating to U2 compares U2 with U1, finds them different and removes the delay.
        if (issue.HasDelay && assigneeInvitation?.DesignatedAcceptorUserId != requester.UserId)
            issue.RemoveDelay(requester);

        if (issue.HasAnyReminder && assigneeInvitation?.DesignatedAcceptorUserId != requester.UserId)
            issue.RemoveAllReminders(requester);

        // Read before RevertDelegation, so the delegation-cancelled entry names the assignee the
        // issue had before that call.
        Id<User> assigneeId = issue.AssigneeId;
        if (issue.RevertDelegation(requester))
            activityStream.AddDelegationCancelled(requester.UserId, assigneeId);

        AttachInvitationToIssue(requester, issue, activityStream, assigneeInvitation);
    }

    private static void DelegateAsWorkgroupMember(IAmIssueWorkgroupMember workgroupMember, Issue issue,
        IssueActivityStream activityStream, IssueAssigneeInvitation? assigneeInvitation)
    {
        // Same steps as the requester path but without reopening; delay and reminders stay only
        // when the member is the designated acceptor.
        if (issue.HasDelay && assigneeInvitation?.DesignatedAcceptorUserId != workgroupMember.UserId)
            issue.RemoveDelay(workgroupMember);

        if (issue.HasAnyReminder && assigneeInvitation?.DesignatedAcceptorUserId != workgroupMember.UserId)
            issue.RemoveAllReminders(workgroupMember);

        Id<User> assigneeId = issue.AssigneeId;
        if (issue.RevertDelegation(workgroupMember))
            activityStream.AddDelegationCancelled(workgroupMember.UserId, assigneeId);

        AttachInvitationToIssue(workgroupMember, issue, activityStream, assigneeInvitation);
    }

    private static void AttachInvitationToIssue(ICanInviteAssignee inviter, Issue issue,
        IssueActivityStream activityStream, IssueAssigneeInvitation? assigneeInvitation)
    {
        issue.AttachAssigneeInvitation(inviter, assigneeInvitation);

        // If someone other than the requester has accepted, an accepted entry is recorded;
        // otherwise a designated acceptor gives a delegated entry, and with neither no entry is
        // added.
        if (assigneeInvitation.IsAccepted && assigneeInvitation?.AcceptedUserId != issue.RequesterId)
        {
            activityStream.AddAcceptedByAssignee(inviter.UserId, assigneeInvitation.AcceptedUserId.Value,
                issue.RequesterId);
        }
        else if (assigneeInvitation.DesignatedAcceptorUserId != null)
        {
            activityStream.AddIssueDelegated(inviter.UserId, issue.RequesterId,
                assigneeInvitation.DesignatedAcceptorUserId.Value);
        }
    }

    private static IssueAssigneeInvitation BuildIssueAssigneeInvitation(Issue issue, Workgroup? workgroup,
        Id<User> editorUserId, AssigneeInvitationId assigneeInvitationId, Collaborator? assignee)
    {
        // editor should be member of the workgroup (it can be requester)
        Assert.True<WorkgroupMemberRequired>(workgroup is null || workgroup.IsUserMember(editorUserId),
            "Editor is not a member of the workgroup");

        // designated acceptor is not member of the workgroup           
        if (workgroup is not null && assignee is not null && !workgroup.IsUserMember(assignee.UserId))
            assignee = null;

        IssueAssigneeInvitation assigneeInvitation;

        if (assignee is not null)
        {
            assigneeInvitation = IssueAssigneeInvitation.CreateWithDesignatedAcceptor(
                assigneeInvitationId, issue.Id, editorUserId, assignee, issue);
        }
        else
        {
            assigneeInvitation = IssueAssigneeInvitation.CreateWithoutDesignatedAcceptor(
                assigneeInvitationId, issue.Id, editorUserId);
        }

        return assigneeInvitation;
    }
}
