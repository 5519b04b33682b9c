/*
 * Delegates an issue and returns the resulting assignee invitation. It works from the acting
 * collaborator, the issue, its workgroup and activity stream, and an invitation id that the caller
 * supplies rather than one generated inside.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Domain.Issues.Services;

public interface IDelegateIssueService
{
    /// <summary>
    /// Implementers must accept a null assignee, because the five-argument default overload
    /// forwards null here, with the null warning silenced by null!.
    /// </summary>
    IssueAssigneeInvitation Delegate(IAmIssueCollaborator collaborator, Issue issue, Workgroup workgroup, IssueActivityStream activityStream,
        Id<IssueAssigneeInvitation> assigneeInvitationId, Collaborator assignee);

    /// <summary>
    /// The same with no collaborator named as the assignee.
    /// </summary>
    IssueAssigneeInvitation Delegate(IAmIssueCollaborator collaborator, Issue issue, Workgroup workgroup, IssueActivityStream activityStream,
        Id<IssueAssigneeInvitation> assigneeInvitationId)
        => Delegate(collaborator, issue, workgroup, activityStream, assigneeInvitationId, null!);
}
