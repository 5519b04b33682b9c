/*
 * Defines the AddComment command, with nested types for a recording transcription, mentions and
 * attachments, and the handler that turns it into a comment on an issue. The handler loads the
 * issue, picks or generates the comment id, and resolves the author's commentator role. It then
 * converts the command's text, recording, transcription, mentions and attachments into domain
 * values. Attachments are added to the issue first and their ids are passed to the new comment.
 * The issue and an activity-stream entry are saved only when the domain returns a created comment.
 */
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Domain.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues.Comments;
using TextContent = TaskManager.Domain.Issues.Comments.TextContent;
using RecordingContent = TaskManager.Domain.Issues.Comments.RecordingContent;
using TranscriptionContent = TaskManager.Domain.Issues.Comments.TranscriptionContent;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class AddComment : Command
{
    public Id<Comment> CommentId { get; set; }
    public Id<Issue> IssueId { get; set; }
    public Id<User> AuthorId { get; set; }
    public string? Text { get; set; }
    public Mention[]? Mentions { get; set; }
    public long? RecordingAttachmentId { get; set; }
    public RecordingTranscription? Transcription { get; set; }
    public IReadOnlyCollection<Attachment>? Attachments { get; set; }
    
    public AddComment()
    {
    }
    
    /// <summary>
    /// Optional transcription of the recording; the handler copies its text and confidence into a
    /// TranscriptionContent, and both may be null.
    /// </summary>
    public class RecordingTranscription
    {
        public string? Text { get; set; }
        public double? Confidence { get; set; }
    }

    /// <summary>
    /// Mention as sent by the caller; the handler copies its three fields into a CommentMention.
    /// </summary>
    public class Mention
    {
        public string MentionedText { get; set; }
        public CommentMentionType MentionedType { get; set; }
        public string MentionedId { get; set; }
    }
    
    /// <summary>
    /// Attachment carried with the comment; the handler reads Id, Name, ThumbnailAvailable,
    /// Extension, Size and Uploaded, and uses CollaboratorUserId as the author.
    /// </summary>
    public class Attachment
    {
        public long Id { get; set; }
        public Id<Issue> IssueId { get; set; }
        public Id<User> IssueOwnerId { get; set; }
        public Id<User> CollaboratorUserId { get; set; }

        public string Name { get; set; }
        public string? Extension { get; set; }
        public long? Size { get; set; }
        public bool ThumbnailAvailable { get; set; }
        public bool Uploaded { get; set; }
    }
}

public class AddCommentHandler : IHandleCommand<AddComment>
{
    private readonly IIssuesRepository _issues;
    private readonly IGenerateCommentId _commentIds;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueActivityStreamRepository _activityStreams;

    public AddCommentHandler(IIssuesRepository issues, IGenerateCommentId commentIds, IUserRolesRepository userRoles, 
        IIssueActivityStreamRepository activityStreams)
    {
        _issues = issues;
        _commentIds = commentIds;
        _userRoles = userRoles;
        _activityStreams = activityStreams;
    }

    public void Handle(AddComment command)
    {
        var issue = _issues.GetById(command.IssueId);
        
        var commentId = command.CommentId;
        // A caller may leave CommentId unspecified and let the generator supply the next id; an id
        // that is given is used as is.
        if (Id.IsUnspecified(commentId))
        {
            commentId = _commentIds.GenerateNext();
        }

        var commentator = _userRoles.GetIssueCommentator(command.AuthorId, command.IssueId);

        // Content parts are appended in a fixed order: text, recording, transcription. When all
        // three are missing, AddComment receives an empty list.
        var content = new List<CommentContent>();

        // Null, empty and whitespace-only text add no text part; for example, "  " is dropped.
        if (!string.IsNullOrWhiteSpace(command.Text))
        {
            content.Add(new TextContent(command.Text));
        }

        if (command.RecordingAttachmentId.HasValue)
        {
            content.Add(new RecordingContent(command.RecordingAttachmentId.Value));
        }

        if (command.Transcription != null)
        {
            content.Add(new TranscriptionContent(command.Transcription.Text, command.Transcription.Confidence));
        }

        // A null Mentions array stays null rather than becoming an empty list.
        var mentions = command.Mentions?
            .Select(x => new CommentMention(x.MentionedText, x.MentionedType, x.MentionedId))
            .ToList();

        var attachmentIds = new List<long>();

        // Each attachment is added through the commentator role, and its id is collected whether
        // or not AddAttachment reports a change.
        if (command.Attachments?.Any() == true)
        {
            foreach (var commandAttachment in command.Attachments)
            {
                var attachment = new Domain.Issues.Attachment(commandAttachment.Id, commandAttachment.Name, commandAttachment.ThumbnailAvailable)
                {
                    AuthorUserId = commandAttachment.CollaboratorUserId, 
                    Extension = commandAttachment.Extension, 
                    Size = commandAttachment.Size,
                    Uploaded = commandAttachment.Uploaded
                };
                        
                issue.AddAttachment(commentator, attachment);
                attachmentIds.Add(commandAttachment.Id);
            }
        }

        var createdComment = issue.AddComment(commentator, commentId, content, mentions, attachmentIds);

        // A null result means no comment was created; then neither the issue, including any
        // attachments added above, nor the stream is saved.
        if (createdComment != null)
        {
            _issues.Save(issue, command);

            var stream = _activityStreams.GetForIssue(command.IssueId);
            stream.AddCommentCreated(issue.CreatorId, createdComment);
            _activityStreams.Save(stream, command);
        }
    }
}
