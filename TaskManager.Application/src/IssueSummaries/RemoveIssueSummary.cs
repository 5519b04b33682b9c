/*
 * Deletes an issue summary: the handler loads the summary by id, marks it deleted on behalf of the
 * editing user, and saves it together with the command.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Users;

namespace TaskManager.Application.IssueSummaries;

public class RemoveIssueSummary : Command
{
    public Id<IssueSummary> SummaryId { get; set; } = default!;
    public Id<User> EditorId { get; set; } = default!;
}

public class RemoveIssueSummaryHandler : IHandleCommand<RemoveIssueSummary>
{
    private readonly IIssueSummariesRepository _summaries;

    public RemoveIssueSummaryHandler(IIssueSummariesRepository summaries)
    {
        _summaries = summaries;
    }

    public void Handle(RemoveIssueSummary command)
    {
        var issue = _summaries.GetById(command.SummaryId);

        issue.Delete(command.EditorId);

        // The deletion is only persisted here, so an exception from Delete leaves the stored
        // summary unchanged.
        _summaries.Save(issue, command);
    }
}
