/*
 * Handles clearing an issue's delay and brings its lifecycle and list assignments up to date. The
 * editor acts as the assignee by default. When the editor is the issue's requester, the requester
 * role is used instead, and any delegation to a different assignee is cancelled and reverted. The
 * issue is marked active and saved, then its lifecycle is advanced using the command's removal
 * time or the current UTC time. Project data is synchronized, and list assignments are told of the
 * removal with the lifecycle's resulting stage.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class RemoveIssueDelayHandler : IHandleCommand<RemoveIssueDelay>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IIssueLifecyclesRepository _issueLifecycles;
    private readonly IUserRolesRepository _userRoles;
    private readonly IProvideIssueLifecycle _issueLifecycleProvider;
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public RemoveIssueDelayHandler(IIssuesRepository issues, ICollaboratorsRepository collaborators,
        IIssueLifecyclesRepository issueLifecycles, IUserRolesRepository userRoles,
        IProvideIssueLifecycle issueLifecycleProvider, IHandleUserLocalTime userTimeService,
        IIssueActivityStreamRepository activityStreams, ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _issueLifecycles = issueLifecycles;
        _userRoles = userRoles;
        _issueLifecycleProvider = issueLifecycleProvider;
        _userTimeService = userTimeService;
        _activityStreams = activityStreams;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(RemoveIssueDelay command)
    {
        Issue issue = _issues.GetById(command.Id);

        Assert.ArgumentNotNull<ArgumentRequired>(_collaborators.GetByUserId(command.EditorId), "editor");

        // This is the default role; it is replaced by the requester role when the editor is the
        // issue's requester.
        ICanEditIssue editor = _userRoles.GetIssueAssignee(command.EditorId, command.Id);

        if (issue.RequesterId == command.EditorId)
        {
            var requester = _userRoles.GetIssueRequester(command.EditorId, command.Id);

            editor = requester;

            // Differing requester and assignee ids mean the issue is delegated. issue.AssigneeId
            // is read for the activity entry before RevertDelegation runs, so the entry names the
            // assignee who held the issue at that moment.
            if (issue.AssigneeId != issue.RequesterId)
            {
                var stream = _activityStreams.GetForIssue(issue.Id);
                stream.AddDelegationCancelled(command.EditorId, issue.AssigneeId);
                _activityStreams.Save(stream, command);
                issue.RevertDelegation(requester);
            }
        }

        issue.MarkAsActive(editor);
        _issues.Save(issue, command);
        var lifecycle = _issueLifecycleProvider.ProvideFor(command.EditorId, command.Id, issue);
        // DelayRemovedAt lets the caller supply the moment of removal, with UtcNow as the
        // fallback. The lifecycle is saved only when the move reports a stage change.
        if (lifecycle.MoveToNextStage(_userTimeService, command.EditorId, issue, command.DelayRemovedAt ?? ApplicationTime.UtcNow).StageChanged)
        {
            _issueLifecycles.Save(lifecycle, command);
        }

        _projectIssueDataService.Synchronize(issue, command);

        // Passes lifecycle.Stage as it stands after the move, whether or not it changed. The
        // timestamp here is always UtcNow, even when DelayRemovedAt was given.
        _issueListsAssignationService.DelayRemoved(command.EditorId, issue, lifecycle.Stage, ApplicationTime.UtcNow, command);
    }
}
