/*
 * Raised by RequestUserRemoval after the requester matched the log's user. RequestId is a 32-digit
 * hex Guid string, and the time comes from the caller. The aggregate's handler for it changes no
 * state.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.UserRemovals.Events;

public class UserRemovalRequestedV1 : DomainEvent
{
    public Id<UserRemovalRequests> RequestsLogId { get; protected set; } = null!;
    public Id<User> RemovingUserId { get; protected set; } = null!;
    public DateTime RemovalRequestedAt { get; protected set; }
    public string RequestId { get; protected set; } = null!;
    protected UserRemovalRequestedV1() { }

    /// <summary>
    /// The parameter order puts requestId before the time, unlike the property order.
    /// </summary>
    public UserRemovalRequestedV1(Id<UserRemovalRequests> requestsLogId, Id<User> removingUserId, string requestId, DateTime removalRequestedAt)
    {
        RequestsLogId = requestsLogId;
        RemovingUserId = removingUserId;
        RequestId = requestId;
        RemovalRequestedAt = removalRequestedAt;
    }
}
