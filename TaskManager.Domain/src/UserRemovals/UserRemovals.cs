/*
 * Per-user log of removal requests, kept as an event-sourced aggregate. Creating it binds the log
 * to one user. RequestUserRemoval throws SameUserRequired unless the requester is that user, then
 * records a request under a fresh id and returns the id. Acknowledge records that a request id was
 * handled. Only the created event changes state, so the log keeps no list of requests.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.UserRemovals.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.UserRemovals;

/// <summary>
/// Exception raised through Assert.True when a requester other than the log's user asks for
/// removal.
/// </summary>
public class SameUserRequired(Id<User> user) : InvalidOperation("Cannot remove user {userId}");

public class UserRemovalRequests : EventSourcedEntity<UserRemovalRequests>, IAggregateRoot
{
    public override Id<UserRemovalRequests> Id { get; protected set; } = null!;
    private Id<User> _userId = null!;

    public UserRemovalRequests(IEnumerable<IEvent> domainEvents, int streamVersion)
        : base(domainEvents, streamVersion)
    {
    }

    public UserRemovalRequests(Id<UserRemovalRequests> id, Id<User> userId)
    {
        Apply(new UserRemovalRequestsCreatedV1(id, userId));
    }

    private void When(UserRemovalRequestsCreatedV1 userRemovalRequestsCreated)
    {
        Id = userRemovalRequestsCreated.RequestsLogId;
        _userId = userRemovalRequestsCreated.UserId;
    }

    public string RequestUserRemoval(Id<User> requesterId, DateTime requestedAt)
    {
        Assert.True<SameUserRequired>(_userId == requesterId, requesterId);
        // Format "N" gives 32 hex digits with no hyphens. Callers pass this value back to
        // Acknowledge.
        var requestId = Guid.NewGuid().ToString("N");
        Apply(new UserRemovalRequestedV1(Id, requesterId, requestId, requestedAt));
        return requestId;
    }

    private void When(UserRemovalRequestedV1 userRemovalRequested)
    {
    }

    public void Acknowledge(string requestId)
    {
        Apply(new UserRemovalRequestAcknowledgedV1(Id, _userId, requestId));
    }

    private void When(UserRemovalRequestAcknowledgedV1 userRemovalRequestAcknowledged)
    {
    }
}
