/*
 * Invalid-object-state error with a fixed message demanding comment content.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class CommentContentRequired : InvalidObjectState
{
    public CommentContentRequired() : base("Comment content required")
    {
    }
}
