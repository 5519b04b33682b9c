/*
 * Invalid-object-state error with a fixed message demanding comment text.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class CommentTextRequired : InvalidObjectState
{
    public CommentTextRequired()
        : base("Comment text required")
    {
    }
}
