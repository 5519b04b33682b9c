/*
 * Stores a transcription on an issue comment and logs the change. Handle reaches the comment
 * through its issue, sets the transcription as the editor, and adds a matching activity entry. It
 * then saves the issue followed by the activity stream. Only the issue is saved, so the comment
 * change is persisted through it.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.IssueActivities;

namespace TaskManager.Application.Issues;

public class SetCommentTranscriptionHandler : IHandleCommand<SetCommentTranscription>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IIssueActivityStreamRepository _activityStreams;

    public SetCommentTranscriptionHandler(IIssuesRepository issues, ICollaboratorsRepository collaborators, IIssueActivityStreamRepository activityStreams)
    {
        _issues = issues;
        _collaborators = collaborators;
        _activityStreams = activityStreams;
    }

    public void Handle(SetCommentTranscription command)
    {
        var issue = _issues.GetById(command.IssueId);
        var comment = issue.GetComment(command.CommentId);
        var activityStream = _activityStreams.GetForIssue(command.IssueId);
        var editor = _collaborators.GetByUserId(command.EditorId);

        // The same text and confidence are written to the comment and to the activity entry, null
        // values included.
        comment.SetTranscription(editor, command.Text, command.Confidence);
        activityStream.AddCommentTranscriptionChanged(command.EditorId, command.CommentId, command.Text, command.Confidence);

        _issues.Save(issue, command);
        _activityStreams.Save(activityStream, command);
    }
}
