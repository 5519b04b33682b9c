/*
 * Body for editing a comment: every member is optional and carries no validation attributes, and
 * an attachment is given only by a source path.
 */
namespace TaskManager.Client.Api.IssueComments.Models;

public class EditCommentModel
{
    public string? Text { get; set; }

    public AttachmentModel? Attachment { get; set; }

    public IEnumerable<MentionModel>? Mentions { get; set; }

    public class AttachmentModel
    {
        public string? SourcePath { get; set; }
    }
}
