/*
 * Edits the text of an existing issue summary. The handler loads the entity by the command's
 * summary id, hands it new content built from the command's text, and saves it together with the
 * command.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueSummaries;

public class EditIssueSummary : Command
{
    public Id<IssueSummary> SummaryId { get; set; }
    public Id<User> EditorId { get; set; }
    public string? Text { get; set; }
}

public class EditIssueSummaryHandler : IHandleCommand<EditIssueSummary>
{
    private readonly IIssueSummariesRepository _summaries;

    public EditIssueSummaryHandler(IIssueSummariesRepository summaries)
    {
        this._summaries = summaries;
    }

    public void Handle(EditIssueSummary command)
    {
        IssueSummary entity = this._summaries.GetById(command.SummaryId);
        
        // The content object carries only the text, and a null Text is passed through as given.
        entity.EditText(new IssueSummaryContent
        {
            Text = command.Text
        });

        _summaries.Save(entity, command);
    }
}
