/*
 * Defines the AddCommentReaction command and its handler. The handler loads the issue, adds a
 * reaction of the given type by the given user to one of its comments, and saves the issue with
 * the command. No collaborator or role lookup is made, and the issue is saved on every call.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Reactions;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class AddCommentReaction : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<Comment> CommentId { get; set; }
    public ReactionType ReactionType { get; set; }
    public Id<User> UserId { get; set; }
}

public class AddCommentReactionHandler : IHandleCommand<AddCommentReaction>
{
    private readonly IIssuesRepository _issues;

    public AddCommentReactionHandler(IIssuesRepository issues)
    {
        _issues = issues;
    }

    public void Handle(AddCommentReaction command)
    {
        var issue = this._issues.GetById(command.IssueId);

        issue.GetComment(command.CommentId)
            .AddReaction(command.ReactionType, command.UserId);

        this._issues.Save(issue, command);
    }
}
