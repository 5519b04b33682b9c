/*
 * Applies the obsolete ChangeCommentText command. It loads the issue, the comment through the
 * issue, the activity stream and the editor's collaborator record. It then sets the single new
 * text, records it in the activity stream, and saves the issue before the stream.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues
{
    public class ChangeCommentTextHandler : IHandleCommand<ChangeCommentText>
    {
        private readonly IIssuesRepository _issues;
        private readonly ICollaboratorsRepository _collaborators;
        private readonly IIssueActivityStreamRepository _activityStreams;

        public ChangeCommentTextHandler(IIssuesRepository issues, ICollaboratorsRepository collaborators, IIssueActivityStreamRepository activityStreams)
        {
            _issues = issues;
            _collaborators = collaborators;
            _activityStreams = activityStreams;
        }

        public void Handle(ChangeCommentText command)
        {
            var issue = _issues.GetById(command.IssueId);
            var comment = issue.GetComment(command.CommentId);
            var activityStream = _activityStreams.GetForIssue(command.IssueId);
            var editor = _collaborators.GetByUserId(command.EditorId);

            // Unlike the ChangeComment path, this one makes no ChangeMentions call.
            comment.ChangeText(editor, command.Text);
            activityStream.AddCommentTextChanged(command.EditorId, command.CommentId, command.Text);

            _issues.Save(issue, command);
            _activityStreams.Save(activityStream, command);
        }
    }
}
