/*
 * One mention inside a comment with required text, type and id. The type value is further checked
 * by CreateCommentModel.Validate.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.IssueComments.Models;

public class MentionModel
{
    [Required]
    public string MentionedText { get; set; } = null!;

    [Required(ErrorMessage = "mention type is required")]
    public string MentionedType { get; set; } = null!;

    [Required]
    public string MentionedId { get; set; } = null!;
}
