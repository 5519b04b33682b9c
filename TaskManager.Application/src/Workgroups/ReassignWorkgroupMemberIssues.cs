/*
 * Reassigns a workgroup member's issues, requests and invitations to a substitution member. Handle
 * first checks that the workgroup exists and that a non-virtual member comes with a substitution
 * id. If the user belongs to the workgroup, it runs three passes in a fixed order: issues assigned
 * to the member, issues requested by the member, then pending invitations where the member is
 * acceptor or inviter. Each pass gets candidate issue ids from IWorkgroupIssuesSelector. It
 * reloads each issue and re-checks that the issue exists, is not deleted, is in this workgroup and
 * still involves the member before changing anything. It then saves the invitation, the issue and
 * the activity stream, and synchronizes project data for that issue.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Issues;
using TaskManager.Application.Projects;
using TaskManager.Application.Users;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Services;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups;

/// <summary>
/// SubstitutionMemberId may be left null only for a virtual member with no requested issues in this
/// workgroup; Handle rejects every other case.
/// </summary>
public class ReassignWorkgroupMemberIssues: Command
{
    public Id<Workgroup> WorkgroupId { get; set; }

    public Id<User> EditorId { get; set; }

    public Id<User> MemberId { get; set; }

    public Id<User>? SubstitutionMemberId { get; set; }
}

public class ReassignWorkgroupMemberIssuesHandler: IHandleCommand<ReassignWorkgroupMemberIssues>
{
    /// <summary>
    /// A role object that carries only the substitution user's id. It implements the requester,
    /// invitation-acceptance and help-request interfaces so it can be passed to domain methods that
    /// ask for those roles.
    /// </summary>
    public class RequesterSubstitution: ICanAcceptRequesterInvitation, IAmIssueRequester, TaskManager.Domain.IssueHelpRequests.ICanChangeHelpRequest
    {
        public Id<User> UserId { get; }

        public RequesterSubstitution(Id<User> userId)
        {
            UserId = userId;
        }
    }

    private readonly IWorkgroupsRepository _workgroups;
    private readonly IIssuesRepository _issues;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IUserRolesRepository _userRoles;
    private readonly IGenerateIssueAssigneeInvitationId _issueAssigneeInvitationIdGenerator;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly IWorkgroupIssuesSelector _workgroupIssuesSelector;
    private readonly IIssueHelpRequestsRepository _helpRequests;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IDelegateIssueService _delegateIssueService;
    private readonly IUsersRepository _users;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public ReassignWorkgroupMemberIssuesHandler(
        IWorkgroupsRepository workgroups,
        IIssuesRepository issues,
        IIssueAssigneeInvitationRepository assigneeInvitations,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
        IUserRolesRepository userRoles,
        IGenerateIssueAssigneeInvitationId issueAssigneeInvitationIdGenerator,
        IIssueActivityStreamRepository activityStreams,
        IWorkgroupIssuesSelector workgroupIssuesSelector,
        IDelegateIssueService delegateIssueService,
        IUsersRepository users, 
        ICollaboratorsRepository collaborators, 
        IIssueHelpRequestsRepository helpRequests, 
        ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService
    )
    {
        _workgroups = workgroups;
        _issues = issues;
        _assigneeInvitations = assigneeInvitations;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _userRoles = userRoles;
        _issueAssigneeInvitationIdGenerator = issueAssigneeInvitationIdGenerator;
        _activityStreams = activityStreams;
        _workgroupIssuesSelector = workgroupIssuesSelector;
        _delegateIssueService = delegateIssueService;
        _users = users;
        _collaborators = collaborators;
        _helpRequests = helpRequests;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(ReassignWorkgroupMemberIssues command)
    {
        var workgroup = _workgroups.GetById(command.WorkgroupId);

        // Without a workgroup nothing can be checked or reassigned, so the command fails with
        // InvalidOperation.
        if (workgroup == null)
        {
            throw new InvalidOperation($"Workgroup {command.WorkgroupId} does not exist");
        }

        var member = _users.GetById(command.MemberId);
        // Real users always need a substitute. A virtual member may go without one, subject to the
        // requested-issues check below.
        if (!member.IsVirtual)
        {
            if (!command.SubstitutionMemberId.HasValue)
            {
                throw new InvalidOperation($"No substitution member for real user {command.MemberId}");
            }
        }

        // If the user is not a member of the workgroup, Handle returns without touching any issue.
        if (workgroup.IsUserMember(command.MemberId))
        {
            // This guard stops HandleMemberRequestedIssues from reaching
            // `SubstitutionMemberId!.Value` without a value.
            if (!command.SubstitutionMemberId.HasValue && HasRequestedIssuesToReassign(command))
            {
                throw new InvalidOperation($"No substitution member for issues requested by {command.MemberId}");
            }

            HandleMemberAssignedIssues(command, workgroup);

            HandleMemberRequestedIssues(command, workgroup);

            HandleMemberPendingInvitations(command);
        }
    }

    /// <summary>
    /// Uses the same selector call and the same IsRequestedByMember filter as
    /// HandleMemberRequestedIssues, so the two agree on whether a substitute is needed.
    /// </summary>
    private bool HasRequestedIssuesToReassign(ReassignWorkgroupMemberIssues command)
    {
        return _workgroupIssuesSelector.SelectIssuesRequestedByMember(command.MemberId, command.WorkgroupId)
            .Any(issueId => IsRequestedByMember(_issues.GetById(issueId), command));
    }

    /// <summary>
    /// Selector ids are not taken as final. An issue counts only if it loads, is not deleted, is
    /// still in the command's workgroup and still names the member as requester.
    /// </summary>
    private static bool IsRequestedByMember(Issue? issue, ReassignWorkgroupMemberIssues command)
    {
        return issue != null && !issue.IsDeleted && issue.WorkgroupId == command.WorkgroupId && issue.RequesterId == command.MemberId;
    }

    private void HandleMemberPendingInvitations(ReassignWorkgroupMemberIssues command)
    {
        var pendingInvitationLikeIssues = _workgroupIssuesSelector.SelectIssuesWhereMemberIsDesignatedAcceptor(command.MemberId, command.WorkgroupId);
        var pendingInvitationIssuesInviter = _workgroupIssuesSelector.SelectIssuesWhereMemberIsInviter(command.MemberId, command.WorkgroupId);


        // Union removes duplicates, so an issue where the member is both acceptor and inviter is
        // processed once.
        foreach (var issueId in pendingInvitationLikeIssues.Union(pendingInvitationIssuesInviter))
        {
            var issue = _issues.GetById(issueId);

            if (issue != null && !issue.IsDeleted && issue.WorkgroupId == command.WorkgroupId)
            {
                if (issue.PendingAssigneeInvitationId.HasValue)
                {
                    var invitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);

                    if (invitation.IsPending)
                    {
                         if (invitation.DesignatedAcceptorUserId == command.MemberId || invitation.InviterId == command.MemberId)
                         {
                             var issueManager = _userRoles.GetWorkgroupMembersManager(command.EditorId, command.WorkgroupId);

                             var issueActivityStream = _activityStreams.GetForIssue(issue.Id);

                             // The inviter is replaced by the issue's current requester. For
                             // issues the member requested, the earlier pass has already changed
                             // that requester to the substitute.
                             if (invitation.InviterId == command.MemberId)
                             {
                                 invitation.ChangeInviterTo(issue.RequesterId);
                             }

                             if (invitation.DesignatedAcceptorUserId == command.MemberId)
                             {
                                 // The cancellation is logged before DismissDesignatedAcceptor,
                                 // while DesignatedAcceptorUserId still holds the member's id. The
                                 // same value is read again for the dismiss call just below.
                                 issueActivityStream.AddAssigneeInvitationCancelled(issueManager.UserId, invitation.DesignatedAcceptorUserId);

                                 invitation.DismissDesignatedAcceptor(Inviter.FromUser(invitation.InviterId), invitation.DesignatedAcceptorUserId.Value);
                             }

                             // Dismissing the acceptor can leave the invitation no longer pending.
                             // In that case it is detached from the issue and a general
                             // cancellation is logged.
                             if (!invitation.IsPending)
                             {
                                 issue.DetachAssigneeInvitation(issueManager, invitation);

                                 issueActivityStream.AddAssigneeInvitationCancelled(issueManager.UserId);
                             }

                             _assigneeInvitations.Save(invitation, command);

                             // The timestamp comes from ApplicationTime.UtcNow, because this
                             // command carries no time. The resulting stage feeds
                             // DelegationReverted.
                             var lifeCycleStageResult = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);

                             _issueListsAssignationService.DelegationReverted(command.EditorId, issue, lifeCycleStageResult.CurrentStage, ApplicationTime.UtcNow, command);

                             _issues.Save(issue, command);

                             // The invitation's MutatingEvents are passed along so the project
                             // data reflects the invitation changes as well as the issue.
                             _projectIssueDataService.Synchronize(issue, invitation.MutatingEvents, command);

                             _activityStreams.Save(issueActivityStream, command);
                         }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hands each issue the member requested over to the substitute. Along the way it settles any
    /// pending invitation, re-delegates issues the member was assigned to, and cancels open help
    /// requests.
    /// </summary>
    private void HandleMemberRequestedIssues(ReassignWorkgroupMemberIssues command, Workgroup workgroup)
    {
        var memberRequestedIssues = _workgroupIssuesSelector.SelectIssuesRequestedByMember(command.MemberId, command.WorkgroupId);

        foreach (var issueId in memberRequestedIssues)
        {
            var issue = _issues.GetById(issueId);

            if (IsRequestedByMember(issue, command))
            {
                var issueActivityStream = _activityStreams.GetForIssue(issue.Id);

                var substitutionMember = _collaborators.GetByUserId(command.SubstitutionMemberId!.Value);
                IssueAssigneeInvitation? issueAssigneeInvitation = null;
                if (issue.PendingAssigneeInvitationId.HasValue)
                {
                    issueAssigneeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
                    // If the pending invitation cannot be loaded, the whole issue is skipped with
                    // continue. Its requester stays unchanged and nothing is saved for it.
                    if (issueAssigneeInvitation == null) continue;

                    // If the substitute was already the invited assignee, the invitation is
                    // accepted on their behalf and they become the assignee. Otherwise, if the
                    // member sent the invitation, the substitute becomes its inviter.
                    if (issueAssigneeInvitation.DesignatedAcceptorUserId == command.SubstitutionMemberId.Value)
                    {
                        issueAssigneeInvitation.Accept(substitutionMember);

                        issue.AcceptAssignee(command.SubstitutionMemberId.Value, issueAssigneeInvitation);
                    }
                    else if (issueAssigneeInvitation.InviterId == command.MemberId)
                    {
                        issueAssigneeInvitation.ChangeInviterTo(command.SubstitutionMemberId.Value);
                    }

                    _assigneeInvitations.Save(issueAssigneeInvitation, command);
                }


                var  requesterSubstitution = new RequesterSubstitution(command.SubstitutionMemberId!.Value);
                issue.ChangeRequester(requesterSubstitution, substitutionMember);


                // Covers an issue both requested by and assigned to the member. If acceptance
                // above made the substitute the assignee, this test is false.
                if (issue.AssigneeId == command.MemberId)
                {
                    issue.DismissAssignee(requesterSubstitution);

                    // A new invitation from the substitute is created only for an unresolved issue
                    // with no pending invitation, so an issue never gets a second pending
                    // invitation here. issueAssigneeInvitation is then replaced by the new one.
                    if (issue.State != IssueState.Resolved && !issue.PendingAssigneeInvitationId.HasValue)
                    {
                        var newAssigneeInvitationId = _issueAssigneeInvitationIdGenerator.GenerateNext();

                        issueAssigneeInvitation = _delegateIssueService.Delegate(requesterSubstitution, issue, workgroup, issueActivityStream, newAssigneeInvitationId);

                        _assigneeInvitations.Save(issueAssigneeInvitation, command);
                    }
                }

                var helpRequests = _helpRequests.GetForIssue(issueId);
                // Only an active help request is cancelled, with the substitute acting as
                // requester.
                if (helpRequests != null && helpRequests.HelpRequested)
                {
                    helpRequests.CancelHelpRequest(requesterSubstitution);

                    _helpRequests.Save(helpRequests, command);
                }

                if (issue.State == IssueState.Reopened)
                {
                    issue.Reopen(requesterSubstitution);
                }

                _issues.Save(issue, command);
                
                var lifeCycleStageResult = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);

                // issueAssigneeInvitation is null when the issue had no invitation and none was
                // delegated. Otherwise it is the loaded or the newly created one.
                _projectIssueDataService.Synchronize(issue, issueAssigneeInvitation?.MutatingEvents, command);

                _activityStreams.Save(issueActivityStream, command);

                // The lists are told about acceptance only when the substitute ended up as
                // assignee, for example through the acceptance above.
                if (issue.AssigneeId == command.SubstitutionMemberId.Value)
                {
                    _issueListsAssignationService.IssueAccepted(command.EditorId, issue, lifeCycleStageResult.CurrentStage, ApplicationTime.UtcNow, command);
                }
                
            }
        }
    }

    /// <summary>
    /// Removes the member as assignee from each of their issues in this workgroup. The workgroup
    /// members manager is loaded once and reused for every issue.
    /// </summary>
    private void HandleMemberAssignedIssues(ReassignWorkgroupMemberIssues command, Workgroup workgroup)
    {
        var memberAssignedIssues = _workgroupIssuesSelector.SelectIssuesAssignedToMember(command.MemberId, command.WorkgroupId);

        var issueManager = _userRoles.GetWorkgroupMembersManager(command.EditorId, command.WorkgroupId);

        foreach (var issueId in memberAssignedIssues)
        {
            var issue = _issues.GetById(issueId);

            if (issue != null && !issue.IsDeleted && issue.WorkgroupId == command.WorkgroupId && issue.AssigneeId == command.MemberId)
            {
                var issueActivityStream = _activityStreams.GetForIssue(issue.Id);

                
                var newAssigneeInvitationId = _issueAssigneeInvitationIdGenerator.GenerateNext();
                // A resolved issue only loses its assignee and gets a delegation-cancelled entry;
                // no new invitation is created. An unresolved issue is delegated again on behalf
                // of its requester.
                if (issue.State == IssueState.Resolved)
                {
                    issueActivityStream.AddDelegationCancelled(command.EditorId, issue.AssigneeId);
                    
                    _activityStreams.Save(issueActivityStream, command);

                    issue.DismissAssignee(issueManager);

                    _issues.Save(issue, command);

                    _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);

                    _projectIssueDataService.Synchronize(issue, command);
                }
                else
                {

                    var issueRequester = _userRoles.GetIssueRequester(issue.RequesterId, issue.Id);
                    // Delegate returns a new invitation under the generated id. The stream,
                    // invitation and issue are then saved, and that invitation's events go into
                    // the project sync.
                    var newIssueAssigneeInvitation = _delegateIssueService.Delegate(issueRequester, issue, workgroup, issueActivityStream, newAssigneeInvitationId);

                    _activityStreams.Save(issueActivityStream, command);
                    
                    _assigneeInvitations.Save(newIssueAssigneeInvitation, command);

                    _issues.Save(issue, command);

                    _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);

                    _projectIssueDataService.Synchronize(issue, newIssueAssigneeInvitation.MutatingEvents, command);
                }

                
            }
        }
    }
}
