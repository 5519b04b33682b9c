using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

/// <summary>
/// Held by the assignee, who sends the issue to its requester for review; moving it also drops the
/// assignee's own reminder, which takes edit rights.
/// </summary>
public interface ICanMoveIssueToReview : ICanEditIssue
{
}
