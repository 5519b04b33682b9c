/*
 * Retired tracker event with no public constructor, so only derived types or reflection can create
 * it. The IssuesLifecycleExpiredTracker handler for it changes no state.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuesLifecycleExpiredTrackers.Events;

[Obsolete("Left for backward compatibility")]
public class IssueNotificationsRemovedV1 : DomainEvent
{
    public Id<IssuesLifecycleExpiredTracker> Id { get; protected set; }
    
    public Id<User> OwnerId { get; protected set; }
    
    public Id<Issue> IssueId { get; protected set; }

    protected IssueNotificationsRemovedV1()
    {
    }
}
