using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

/// <summary>
/// Held by the assignee, who sends the issue to its requester for review.
/// </summary>
public interface ICanMoveIssueToReview
{
    Id<User> UserId { get; }
}
