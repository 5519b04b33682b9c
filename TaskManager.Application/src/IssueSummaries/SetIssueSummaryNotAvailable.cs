/*
 * Marks an issue summary as not available by loading it by id, calling SetNotAvailable and saving
 * it with the command.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.IssueSummaries;

namespace TaskManager.Application.IssueSummaries;

public class SetIssueSummaryNotAvailable : Command
{
    public Id<IssueSummary> SummaryId { get; set; } = default!;
}

public class SetIssueSummaryNotAvailableHandler : IHandleCommand<SetIssueSummaryNotAvailable>
{
    private readonly IIssueSummariesRepository _summaries;

    public SetIssueSummaryNotAvailableHandler(IIssueSummariesRepository summaries)
    {
        _summaries = summaries;
    }

    public void Handle(SetIssueSummaryNotAvailable command)
    {
        // GetById is used without a null check, unlike the text handler, so an unknown id reaches
        // SetNotAvailable as it stands.
        var issue = _summaries.GetById(command.SummaryId);

        issue.SetNotAvailable();

        _summaries.Save(issue, command);
    }
}
