/*
 * Builds a new issue summary entity under the id carried by the command, sets its text content,
 * and passes both the entity and the command to the summaries repository to save.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueSummaries;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueSummaries;

public class CreateIssueSummary : Command
{
    public Id<IssueSummary> SummaryId { get; set; }
    public string? Text { get; set; }
}

public class CreateSummaryHandler : IHandleCommand<CreateIssueSummary>
{
    private readonly IIssueSummariesRepository _summaries;

    public CreateSummaryHandler(IIssueSummariesRepository summaries)
    {
        this._summaries = summaries;
    }

    public void Handle(CreateIssueSummary command)
    {        
        IssueSummary entity = new(command.SummaryId);

        // Text is nullable on the command and is passed through as given, so a summary can be
        // created with null text.
        entity.SetContentAvailable(new IssueSummaryContent
        {
            Text = command.Text
        });

        _summaries.Save(entity, command);
    }
}
