using TaskManager.Common;

namespace TaskManager.Domain.Issues.Comments;

/// <summary>
/// Gives the id of a new Comment; callers ask for the next one and use it as is.
/// </summary>
public interface IGenerateCommentId : IGenerateEntityIdentifier
{
    public Id<Comment> GenerateNext();
}
