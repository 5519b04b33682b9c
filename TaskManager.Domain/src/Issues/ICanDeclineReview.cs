/*
 * Capability carrying the id of a user who may decline a review.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanDeclineReview
{
    Id<User> UserId { get; }
}
