/*
 * Applies a ChangeComment command to one comment of an issue. It loads the issue, the comment
 * through that issue, the issue's activity stream and the editor's collaborator record. It then
 * applies each text change, replaces the mentions, and saves the issue followed by the activity
 * stream.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Domain.Issues.Comments;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues
{
    public class ChangeCommentHandler : IHandleCommand<ChangeComment>
    {
        private readonly IIssuesRepository _issues;
        private readonly ICollaboratorsRepository _collaborators;
        private readonly IIssueActivityStreamRepository _activityStreams;

        public ChangeCommentHandler(IIssuesRepository issues, ICollaboratorsRepository collaborators, IIssueActivityStreamRepository activityStreams)
        {
            _issues = issues;
            _collaborators = collaborators;
            _activityStreams = activityStreams;
        }

        public void Handle(ChangeComment command)
        {
            var issue = _issues.GetById(command.IssueId);
            var comment = issue.GetComment(command.CommentId);
            var activityStream = _activityStreams.GetForIssue(command.IssueId);
            var editor = _collaborators.GetByUserId(command.EditorId);

            // Only TextContentChange entries are acted on here. Each one updates the comment and
            // adds its own activity entry, so two text changes in one command yield two entries,
            // in order.
            foreach (var change in command.Changes)
            {
                if (change is ChangeComment.TextContentChange textEditCommand)
                {
                    comment.ChangeText(editor, textEditCommand.Text);
                    activityStream.AddCommentTextChanged(command.EditorId, command.CommentId, textEditCommand.Text);
                }
            }

            // A null Mentions list stays null rather than becoming empty, and ChangeMentions runs
            // even when the command carries no text change.
            var mentions = command.Mentions?.Select(x => new CommentMention(x.MentionedText, x.MentionedType, x.MentionedId)).ToList();
            comment.ChangeMentions(editor, mentions);

            _issues.Save(issue, command);
            _activityStreams.Save(activityStream, command);
        }
    }
}
