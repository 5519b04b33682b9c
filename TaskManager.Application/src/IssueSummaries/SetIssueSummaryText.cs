/*
 * Stores generated text on an issue summary, wrapping it in a new IssueSummaryContent, marking the
 * content available and saving the summary.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.IssueSummaries;

namespace TaskManager.Application.IssueSummaries;

public class SetIssueSummaryText : Command
{
    public Id<IssueSummary> SummaryId { get; set; } = default!;
    public string Text { get; set; } = default!;
}

public class SetIssueSummaryTextHandler : IHandleCommand<SetIssueSummaryText>
{
    private readonly IIssueSummariesRepository _summaries;

    public SetIssueSummaryTextHandler(IIssueSummariesRepository summaries)
    {
        _summaries = summaries;
    }

    public void Handle(SetIssueSummaryText command)
    {
        var issue = _summaries.GetById(command.SummaryId);

        // A summary that cannot be found is skipped without error, so text for an unknown id
        // changes and saves nothing.
        if (issue is null)
            return;

        issue.SetContentAvailable(new IssueSummaryContent
        {
            Text = command.Text
        });

        _summaries.Save(issue, command);
    }
}
