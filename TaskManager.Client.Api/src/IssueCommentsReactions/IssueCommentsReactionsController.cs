/*
 * Handles HTTP requests that add or remove the current user's reaction on an issue comment. Each
 * action first rejects invalid model state. It then builds a command from the route ids, the
 * inherited UserId and the reaction type, and sends it through the injected dispatcher. It answers
 * with the inherited CommandAccepted result for the command that was sent. The only state the
 * controller keeps is the dispatcher.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Issues;
using TaskManager.Client.Api.IssueCommentsReactions.Models;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Reactions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.IssueCommentsReactions;

/// <summary>
/// Both actions share this route prefix; the delete action adds a reactionType segment after it.
/// </summary>
[Route("issues/{issueId}/comments/{commentId}/reactions")]
public class IssueCommentsReactionsController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public IssueCommentsReactionsController(IDispatchCommand commands)
    {
        _commands = commands;
    }

    /// <summary>
    /// Adds the current user's reaction to an issue comment.
    /// </summary>
    [HttpPut]
    public async Task<ActionResult> AddReaction(Id<Issue> issueId, Id<Comment> commentId, AddCommentReactionModel model)
    {
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        // The reacting user comes from the inherited UserId, not from the request body.
        var command = await _commands.SendAsync(new AddCommentReaction
        {
            CommentId = commentId,
            IssueId = issueId,
            UserId = UserId,
            ReactionType = model.ReactionType,
        });

        return CommandAccepted(command);
    }

    /// <summary>
    /// Removes the current user's reaction of the specified type from an issue comment.
    /// </summary>
    [HttpDelete("{reactionType}")]
    public async Task<ActionResult> RemoveReaction(Id<Issue> issueId, Id<Comment> commentId, [FromRoute] ReactionType reactionType)
    {
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        // The reaction type to remove is bound from the route rather than from a body.
        var command = await _commands.SendAsync(new RemoveCommentReaction
        {
            CommentId = commentId,
            IssueId = issueId,
            UserId = UserId,
            ReactionType = reactionType,
        });

        return CommandAccepted(command);
    }
}
