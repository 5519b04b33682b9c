/*
 * Advances an issue's lifecycle stage and then tells the list assignation service the resulting
 * stage. A missing issue is logged and skipped. An issue with a pending assignee invitation, or
 * whose assignee is not the editor, is left untouched. The lifecycle service reports the new
 * current stage, and that stage drives the list update.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Domain;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class MoveIssueLifecycleToNextStageHandler : IHandleCommand<MoveIssueLifecycleToNextStage>
{
    private readonly IIssuesRepository _issues;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly ILogger _logger;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public MoveIssueLifecycleToNextStageHandler(
        IIssuesRepository issues,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
        ILoggerFactory loggerFactory,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _issueListsAssignationService = issueListsAssignationService;
        _logger = loggerFactory.CreateLogger("IssueLifecycle.MoveToNextStage.Handler");
    }
    
    public void Handle(MoveIssueLifecycleToNextStage command)
    {
        var issue = _issues.GetById(command.IssueId);
        if (issue == null)
        {
            // The doubled braces leave a literal {issueId} placeholder in the interpolated string,
            // which the logger fills with the issue id.
            _logger.LogWarning($"Issue {{issueId}} not found", command.IssueId);
            return;
        }

        // the issue might be active from the other side, in this case it'll moved already from the other side
        if (issue.PendingAssigneeInvitationId.HasValue || issue.AssigneeId!=command.EditorId)
        {
            return;
        }
        
        // Only assignee may move lifecycles 
        var manageCycleResult = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, command.RequestedAt);
        // Runs after the stage move so list assignations use the stage the lifecycle service
        // reports as current.
        _issueListsAssignationService.LifecycleStageMoved(command.EditorId, issue, manageCycleResult.CurrentStage, command.RequestedAt, command);
    }
}
