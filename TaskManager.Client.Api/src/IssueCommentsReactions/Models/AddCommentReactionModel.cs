/*
 * Request body carrying the reaction type to add, marked Required for model validation.
 */
using System.ComponentModel.DataAnnotations;
using TaskManager.Domain.Reactions;

namespace TaskManager.Client.Api.IssueCommentsReactions.Models;

public class AddCommentReactionModel
{
    [Required]
    public ReactionType ReactionType { get; set; }
}
