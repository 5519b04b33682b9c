/*
 * Request body for creating an issue comment, validated through IValidatableObject. A comment
 * needs non-blank text or a recording of at least one byte, and each mention's type must pass
 * CommentMentionType.IsValidMentionType. The nested AttachmentModel is plain data with no checks.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.IssueComments.Models;

using Common = TaskManager.Common;

public class CreateCommentModel : IValidatableObject
{
    public string? Text { get; set; }
    public byte[]? Recording { get; set; }
    public string? RecordingLanguage { get; set; }
    public string? RecordingAudioEncoding { get; set; }
    public IEnumerable<MentionModel>? Mentions { get; set; }
    public IEnumerable<AttachmentModel>? Attachments { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Example: Text "  " with an empty Recording yields one error naming both members. Text
        // "hi" with no recording passes.
        if (string.IsNullOrWhiteSpace(Text) && (Recording == null || Recording.Length < 1))
        {
            yield return new ValidationResult("Text or Recording must be provided", new[] { nameof(Text), nameof(Recording) });
        }

        // A null or empty Mentions skips the loop. Each bad type yields its own result, so two
        // invalid mentions give two errors.
        if ((Mentions != null) && Mentions.Any())
        {
            foreach (MentionModel mention in Mentions)
            {
                if (!Domain.Issues.Comments.CommentMentionType.IsValidMentionType(mention.MentionedType))
                {
                    yield return new ValidationResult($"Invalid mention type {mention.MentionedType}", new[] { nameof(Mentions) });
                }
            }
        }
    }

    public class AttachmentModel
    {
        public string? Id { get; set; }
        public Common.Id<Domain.Issues.Issue> IssueId { get; set; }
        public Common.Id<Domain.Users.User> IssueOwnerId { get; set; }
        public Common.Id<Domain.Users.User> CollaboratorUserId { get; set; }
        public string? Name { get; set; }
        public string? Extension { get; set; }
        public long? Size { get; set; }
        public bool ThumbnailAvailable { get; set; }
        public bool IsLoading { get; set; }
    }
}
