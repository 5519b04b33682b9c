namespace TaskManager.Application.Issues;

/// <summary>
/// One change to a comment, carried in ChangeComment.Changes.
/// </summary>
public interface IChangeComment
{
}
