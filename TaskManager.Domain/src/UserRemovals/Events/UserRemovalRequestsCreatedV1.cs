/*
 * Created event that starts a removal-requests stream, as marked by IInitializeStream. The
 * aggregate takes its Id and private user id from it, and that user is later the only one allowed
 * to request removal.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.UserRemovals.Events;

public class UserRemovalRequestsCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<UserRemovalRequests> RequestsLogId { get; protected set; } = null!;
    public Id<User> UserId { get; protected set; } = null!;
    protected UserRemovalRequestsCreatedV1() { }
    public UserRemovalRequestsCreatedV1(Id<UserRemovalRequests> id, Id<User> userId)
    {
        RequestsLogId = id;
        UserId = userId;
    }
}
