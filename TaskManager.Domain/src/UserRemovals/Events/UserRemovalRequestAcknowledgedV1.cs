/*
 * Records that a removal request was acknowledged. It carries the log id, the user id held by the
 * aggregate rather than one from the caller, and the request id string passed to Acknowledge.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.UserRemovals.Events;

public class UserRemovalRequestAcknowledgedV1 : DomainEvent
{
    public Id<UserRemovalRequests> RequestsLogId { get; protected set; } = null!;
    public Id<User> RemovingUserId { get; protected set; } = null!;
    public string RequestId { get; protected set; } = null!;

    protected UserRemovalRequestAcknowledgedV1() { }

    public UserRemovalRequestAcknowledgedV1(Id<UserRemovalRequests> requestsLogId, Id<User> removingUserId, string requestId)
    {
        RequestsLogId = requestsLogId;
        RemovingUserId = removingUserId;
        RequestId = requestId;
    }
}
