/*
 * Attaches an issue to a workgroup and keeps related state consistent. The handler loads the
 * issue, requires the editor to be a collaborator and the workgroup to exist, and resolves the
 * editor's delegation-manager role. A pending assignee invitation is adjusted so that its
 * designated acceptor belongs to the new workgroup, and the assignee must be a member. A move from
 * another workgroup first detaches the issue from that workgroup's contexts. The issue is then
 * switched, saved, and synchronized with project data together with the invitation's mutating
 * events.
 */
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Application.Projects;
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Workgroups.Exceptions;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.Issues.AssigneeInvitations;

namespace TaskManager.Application.Issues;

public class AttachWorkgroup : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    public Id<Workgroup> WorkgroupId { get; set; }
    
    public AttachWorkgroup()
    {}
}

public class AttachWorkgroupHandler : IHandleCommand<AttachWorkgroup>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IUserRolesRepository _userRoles;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IDetachIssueFromWorkgroupContextsService _detachIssueFromWorkgroupContextsService;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IWorkgroupsRepository _workgroups;

    public AttachWorkgroupHandler(IIssuesRepository issues, ICollaboratorsRepository collaborators,
        IIssueAssigneeInvitationRepository assigneeInvitations, IWorkgroupsRepository workgroups,
        IUserRolesRepository userRoles, ISynchronizeProjectIssueData projectIssueDataService,
        IDetachIssueFromWorkgroupContextsService detachIssueFromWorkgroupContextsService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _assigneeInvitations = assigneeInvitations;
        _workgroups = workgroups;
        _userRoles = userRoles;
        _projectIssueDataService = projectIssueDataService;
        _detachIssueFromWorkgroupContextsService = detachIssueFromWorkgroupContextsService;
    }

    public void Handle(AttachWorkgroup command)
    {
        var issue = this._issues.GetById(command.IssueId);
        
        Assert.ArgumentNotNull<ArgumentRequired>(this._collaborators.GetByUserId(command.EditorId), "collaborator");
        
        var workgroup = _workgroups.GetById(command.WorkgroupId);
        Assert.ArgumentNotNull<ArgumentRequired>(workgroup, "workgroup");
        
        var editor = this._userRoles.GetIssueDelegationManager(command.EditorId, command.IssueId);
        
        // Holds the issue's pending invitation if there is one; otherwise it stays null and
        // Synchronize receives null events.
        IssueAssigneeInvitation? acceptedAssigneeInvitation = null;

        if (issue.PendingAssigneeInvitationId != null)
        {
            acceptedAssigneeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
            
            // An invitation without a designated acceptor is left unchanged, but it is still saved
            // below.
            if (acceptedAssigneeInvitation.DesignatedAcceptorUserId != null)
            {
                // For example, a designated acceptor missing from the target workgroup's Members
                // is dismissed, with the invitation's own inviter acting as the one who dismisses.
                if (!workgroup.Members.Contains(acceptedAssigneeInvitation.DesignatedAcceptorUserId.Value))
                {
                    acceptedAssigneeInvitation.DismissDesignatedAcceptor(Inviter.FromUser(acceptedAssigneeInvitation.InviterId), acceptedAssigneeInvitation.DesignatedAcceptorUserId.Value);    
                }
            }
            
            _assigneeInvitations.Save(acceptedAssigneeInvitation, command);
        }
        
        // Checked after the invitation handling, so the issue's current assignee must belong to
        // the workgroup whatever the invitation held.
        Assert.True<WorkgroupMemberRequired>(workgroup.IsUserMember(issue.AssigneeId), "Assignee is not a member of workgroup being attached");

        // Only a move between two different workgroups detaches contexts; re-attaching the same
        // workgroup, or attaching a first one, skips this step.
        if (issue.WorkgroupId.HasValue)
        {
            if (issue.WorkgroupId.Value != command.WorkgroupId)
            {
                _detachIssueFromWorkgroupContextsService.DetachIssueFromAllWorkgroupContexts(issue.Id, issue.WorkgroupId.Value, command.EditorId, command);    
            }
        }
        
        issue.ChangeWorkgroup(editor, command.WorkgroupId);

        this._issues.Save(issue, command);

        // Synchronize receives the issue already switched to the new workgroup, plus the
        // invitation's events when one was loaded.
        this._projectIssueDataService.Synchronize(issue, acceptedAssigneeInvitation?.MutatingEvents, command);
    }
}
