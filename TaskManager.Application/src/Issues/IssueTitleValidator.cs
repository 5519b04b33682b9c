/*
 * Rejects issue titles longer than 250 characters for both issue creation and title edits, through
 * one shared private check. Null or empty titles pass, so this validator alone does not require a
 * title, while a 251-character title throws InvalidObjectState.
 */
using JetBrains.Annotations;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

[UsedImplicitly]
public class IssueTitleValidator :
    IValidateCommand<CreateIssue>,
    IValidateCommand<EditIssueTitle>
{
    private const int IssueTitleMaxLength = 250;

    public void Validate(CreateIssue command)
    {
        Validate(command.Title);
    }

    public void Validate(EditIssueTitle command)
    {
        Validate(command.Title);
    }

    private void Validate(string title)
    {
        if (!string.IsNullOrEmpty(title) && title.Length > IssueTitleMaxLength)
        {
            throw new InvalidObjectState($"Issue title length can't be longer than {IssueTitleMaxLength} characters");
        }
    }
}
