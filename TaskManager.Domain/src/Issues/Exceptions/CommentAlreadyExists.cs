/*
 * Domain assertion exception whose message reports that a comment with the given comment id
 * already exists.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues.Comments;

namespace TaskManager.Domain.Issues.Exceptions;

public class CommentAlreadyExists : Exception, IDomainAssertionException
{
    public CommentAlreadyExists(Id<Comment> commentId)
        : base($"Comment with id {commentId} already exists.")
    {
    }
}
