/*
 * Moves an issue's lifecycle one stage forward. The lifecycle is obtained from the provider for
 * the editor and the issue, and the move itself is delegated to that lifecycle. The lifecycle is
 * persisted only when the move recorded mutating events, and the outcome is then copied into a
 * private result type.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;

namespace TaskManager.Application.Issues;

public class MoveIssueToNextLifecycleStageService : IMoveIssueToNextLifecycleStageService
{
    private readonly IIssueLifecyclesRepository _issueLifecycles;
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly IProvideIssueLifecycle _issueLifecycleProvider;

    public MoveIssueToNextLifecycleStageService(
        IIssueLifecyclesRepository issueLifecycles,
        IHandleUserLocalTime userTimeService,
        IProvideIssueLifecycle issueLifecycleProvider
    )
    {
        _issueLifecycles = issueLifecycles;
        _userTimeService = userTimeService;
        _issueLifecycleProvider = issueLifecycleProvider;
    }

    public IMoveToNextStageResult MoveToNextStage(
        ICommand command,
        Id<User> editorId,
        IIssue issue,
        DateTime currentDate
    )
    {
        var issueLifecycle = _issueLifecycleProvider.ProvideFor(editorId, issue.Id, issue);

        var result = issueLifecycle.MoveToNextStage(_userTimeService, editorId, issue, currentDate);

        // Saving depends on recorded mutating events, not on StageChanged, so events recorded when
        // the stage did not change are still persisted.
        if (issueLifecycle.MutatingEvents.Any())
        {
            _issueLifecycles.Save(issueLifecycle, command);
        }

        // When the stage did not change, only the current stage is copied and PreviousStage keeps
        // its default value.
        if (!result.StageChanged)
        {
            return new MoveToNextStageResult
            {
                StageChanged = false,
                CurrentStage = result.CurrentStage
            };
        }

        return new MoveToNextStageResult
        {
            CurrentStage = result.CurrentStage,
            PreviousStage = result.PreviousStage,
            StageChanged = result.StageChanged,
        };
    }

    /// <summary>
    /// A plain settable holder that is returned to callers in place of the lifecycle's own result
    /// object.
    /// </summary>
    private class MoveToNextStageResult : IMoveToNextStageResult
    {
        public bool StageChanged { get; set; }
        public IssueLifecycleStage PreviousStage { get; set; }
        public IssueLifecycleStage CurrentStage { get; set; }
    }
}
