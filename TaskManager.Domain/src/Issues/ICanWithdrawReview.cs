/*
 * Capability carrying the id of a user who may withdraw a review.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanWithdrawReview
{
    Id<User> UserId { get; }
}
