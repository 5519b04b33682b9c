/*
 * Marks one attachment of an issue as uploaded and saves the issue; a command whose issue does not
 * load is silently ignored.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class MarkAttachmentUploadedHandler : IHandleCommand<MarkAttachmentUploaded>
{
    private readonly IIssuesRepository _issues;

    public MarkAttachmentUploadedHandler(IIssuesRepository issues)
    {
        _issues = issues;
    }

    public void Handle(MarkAttachmentUploaded command)
    {
        var issue = _issues.GetById(command.IssueId);
        if (issue == null)
        {
            return;
        }

        issue.MarkAttachmentUploaded(command.AttachmentId);
        _issues.Save(issue, command);
    }
}
