/*
 * Handles one repetition of a cyclic issue. The cycle is performed at the user's local time, the
 * occurrence for that time is found, and the issue is repeated into it. Nothing further happens if
 * the issue, the cycle or the occurrence is missing. When the issue reports an update, the
 * activity stream records the repetition, the issue is saved and any help request is reset. The
 * lifecycle is reset and advanced, and project data synchronized, only when the editor is the
 * assignee; otherwise only the activity stream is saved.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class RepeatCyclicIssueHandler : IHandleCommand<RepeatCyclicIssue>
{
    private readonly IIssuesRepository _issues;
    private readonly ICyclesRepository _cycles;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IIssueLifecyclesRepository _issueLifecycles;
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly IUserRolesRepository _userRoles;
    private readonly IProvideIssueLifecycle _issueLifecycleProvider;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly IIssueHelpRequestsRepository _helpRequests;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;

    public RepeatCyclicIssueHandler(IIssuesRepository issues, ICyclesRepository cycles,
        ICollaboratorsRepository collaborators, IIssueLifecyclesRepository issueLifecycles,
        IProvideIssueLifecycle issueLifecycleProvider,
        IHandleUserLocalTime userTimeService, IUserRolesRepository userRoles, IIssueActivityStreamRepository activityStreams,
        IIssueHelpRequestsRepository helpRequests, ISynchronizeProjectIssueData projectIssueDataService)
    {
        _issues = issues;
        _cycles = cycles;
        _userTimeService = userTimeService;
        _userRoles = userRoles;
        _activityStreams = activityStreams;
        _helpRequests = helpRequests;
        _projectIssueDataService = projectIssueDataService;
        _collaborators = collaborators;
        _issueLifecycles = issueLifecycles;
        _issueLifecycleProvider = issueLifecycleProvider;
    }

    public void Handle(RepeatCyclicIssue command)
    {
        var issue = _issues.GetById(command.IssueId);

        Assert.ArgumentNotNull<ArgumentRequired>(_collaborators.GetByUserId(command.EditorId), "editor");

        var editor = _userRoles.GetIssueCycleManager(command.EditorId, command.IssueId);

        // A missing issue ends the handler quietly, with no exception and nothing saved.
        if (issue is null)
            return;

        var cycle = _cycles.GetById(command.CycleId);

        if (cycle is null)
            return;

        var activityStream = _activityStreams.GetForIssue(command.IssueId);
        var now = command.RepetitionDate.HasValue ? _userTimeService.AdjustToLocalTime(command.RepetitionDate.Value) : _userTimeService.LocalNow;
        // Changes only the Kind flag, not the clock value, so Perform and GetCycleOccurence
        // receive a local wall-clock time marked neither UTC nor Local.
        now = DateTime.SpecifyKind(now, DateTimeKind.Unspecified);
        // The cycle is saved only when Perform reports a change, but the occurrence lookup below
        // runs either way.
        if (cycle.Perform(now))
        {
            _cycles.Save(cycle, command);
        }

        var occurence = cycle.GetCycleOccurence(now);
        if(occurence is null)
            return;

        // cycle.NextOccurence is read after Perform has run on the same instance.
        var updateOutcome = issue.Repeat(editor, occurence, cycle.NextOccurence, _userTimeService);

        if (updateOutcome.IsUpdated)
        {
            activityStream.AddIssueRepeated();
            _issues.Save(issue, command);

            var helpRequest = _helpRequests.GetForIssue(command.IssueId);

            // With no help request, ?. yields null, which is not true, so the save is skipped; it
            // is also skipped when Reset returns false.
            if (helpRequest?.Reset() == true)
            {
                _helpRequests.Save(helpRequest, command);
            }

            // When someone other than the assignee triggers the repeat, the lifecycle, which is
            // provided by editor id, is left alone. The stream is saved and the handler returns,
            // so project synchronization is skipped too.
            if (issue.AssigneeId != command.EditorId)
            {
                _activityStreams.Save(activityStream, command);
                return;
            }

            var lifecycle = _issueLifecycleProvider.ProvideFor(command.EditorId, command.IssueId, issue);
            lifecycle.ResetLifecycleAfterCycleOccurrence(_userTimeService, command.EditorId, issue, occurence);
            // The lifecycle is first reset to the occurrence, then advanced from it at the current
            // UTC time. Here it is saved unconditionally, without a StageChanged check.
            lifecycle.MoveToNextStage(_userTimeService, command.EditorId, issue, ApplicationTime.UtcNow);
            _issueLifecycles.Save(lifecycle, command);
            _activityStreams.Save(activityStream, command);

            _projectIssueDataService.Synchronize(issue, command);
        }
    }
}
