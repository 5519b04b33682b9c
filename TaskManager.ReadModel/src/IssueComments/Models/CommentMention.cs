/*
 * A single mention inside a comment: its text, the id it refers to and that target's type.
 */
namespace TaskManager.ReadModel.IssueComments.Models;

public class CommentMention
{
    public string MentionedText { get; set; }
    public string MentionedId { get; set; }
    public string MentionedType { get; set; }
}
