/*
 * Marks an issue summary as failed during processing by loading it by id, calling SetError and
 * saving it with the command. Both steps act on the same loaded object.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.IssueSummaries;

namespace TaskManager.Application.IssueSummaries;

public class SetIssueSummaryProcessingError : Command
{
    public Id<IssueSummary> SummaryId { get; set; } = default!;
}

public class SetIssueSummaryProcessingErrorHandler : IHandleCommand<SetIssueSummaryProcessingError>
{
    private readonly IIssueSummariesRepository _summaries;

    public SetIssueSummaryProcessingErrorHandler(IIssueSummariesRepository summaries)
    {
        _summaries = summaries;
    }

    public void Handle(SetIssueSummaryProcessingError command)
    {
        var issue = _summaries.GetById(command.SummaryId);

        issue.SetError();

        _summaries.Save(issue, command);
    }
}
