/*
 * Removes one user's reaction of a given type from a comment on an issue. The comment is taken
 * from the loaded issue, so the change is kept by saving that issue.
 */
using TaskManager.Common;

namespace TaskManager.Application.Issues;

using EventSourcing.Commands;
using Domain.Reactions;
using Domain.Users;
using Domain.Issues;
using Domain.Issues.Comments;


public class RemoveCommentReaction : Command
{
    public Id<Issue> IssueId { get; set; }

    public Id<Comment> CommentId { get; set; }

    /// <summary>
    /// Together with UserId, this selects which reaction the comment drops.
    /// </summary>
    public ReactionType ReactionType { get; set; }

    public Id<User> UserId { get; set; }
}

public class RemoveCommentReactionHandler : IHandleCommand<RemoveCommentReaction>
{
    private readonly IIssuesRepository _issues;

    public RemoveCommentReactionHandler(IIssuesRepository issues)
    {
        this._issues = issues;
    }

    public void Handle(RemoveCommentReaction command)
    {
        var issue = this._issues.GetById(command.IssueId);
        var comment = issue.GetComment(command.CommentId);

        comment.RemoveReaction(command.ReactionType, command.UserId);
        this._issues.Save(issue, command);
    }
}
