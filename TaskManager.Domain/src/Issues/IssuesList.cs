/*
 * Event-sourced aggregate holding a named ordering of issues, a map from issue ID to position.
 * Each command compares against current state and then raises an event through Apply, and state
 * changes only in the private When handlers, one per event type.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues.Events.IssueOrderChanged;
using TaskManager.Domain.Issues.Events.IssueOrderRemoved;
using TaskManager.Domain.Issues.Events.IssuesOrderListCreated;
using TaskManager.Domain.Issues.Events.IssuesOrderReset;
using TaskManager.Domain.Issues.Events.IssuesListSeen;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Issues;

public class IssuesList : EventSourcedEntity<IssuesList>, IAggregateRoot
{
    public override Id<IssuesList> Id { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }
    public string Name { get; protected set; }

    public IDictionary<Id<Issue>, int> IssuesOrder { get; protected set; } = new Dictionary<Id<Issue>, int>();

    /// <summary>
    /// Rebuilds from a stored stream: FilterEvents runs first, then the events and the stream
    /// version go to the base class.
    /// </summary>
    public IssuesList(IEnumerable<IEvent> domainEvents, int streamVersion)
        : base(FilterEvents(domainEvents), streamVersion)
    {
    }

    /// <summary>
    /// Keeps every IssueOrderChangedV4, since each one only merges its entries and a later one does
    /// not hold the earlier ones' positions; all events keep their original relative order.
    /// </summary>
    private static IEnumerable<IEvent> FilterEvents(IEnumerable<IEvent> domainEvents)
    {
        var results = new LinkedList<IEvent>();
        var type = typeof(IssueOrderChangedV4);
        var isTakenFirstSetOrderEvent = false;
        // Walking newest-first while prepending puts each event back in its input position.
        foreach (var domainEvent in domainEvents.Reverse())
        {
            if (domainEvent.GetType() == type)
            {
                if (isTakenFirstSetOrderEvent)
                {
                    results.AddFirst(value: domainEvent);
                    continue;
                }

                results.AddFirst(value: domainEvent);
                isTakenFirstSetOrderEvent = true;
            }
            else
            {
                results.AddFirst(value: domainEvent);
            }
        }

        return results;
    }

    /// <summary>
    /// The Assert calls require a non-null owner and a non-empty name; the creation event sets Id,
    /// OwnerUserId and Name.
    /// </summary>
    public IssuesList(Collaborator owner, Id<IssuesList> listId, string name)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(owner, "owner");
        Assert.NotEmpty<ArgumentRequired>(name, "name");

        Apply(@event: new IssuesOrderListCreatedV2(listId, ownerUserId: owner.UserId, name));
    }

    /// <summary>
    /// Returns false with no event when the issue has no position; otherwise the removal event's
    /// handler deletes that one key.
    /// </summary>
    public bool RemoveOrderForIssue(Collaborator collaborator, Id<Issue> issueId)
    {
        if (!IssuesOrder.ContainsKey(key: issueId))
        {
            return false;
        }

        Apply(@event: new IssueOrderRemovedV1(Id, collaborator.UserId, Name, issueId));
        return true;
    }

    /// <summary>
    /// The handler merges: current {A:1, B:2} and input {A:2} differ in count, so the event is
    /// raised and the map becomes {A:2, B:2}; omitted issues keep their old positions.
    /// </summary>
    public bool SetIssueOrder(Collaborator collaborator, IReadOnlyDictionary<Id<Issue>, int> issuesOrder)
    {
        if (IsSameOrderAsCurrent(issuesOrder))
        {
            return false;
        }

        Apply(@event: new IssueOrderChangedV4(Id, collaborator.UserId, Name, issuesOrder));
        return true;
    }

    /// <summary>
    /// Skipping an empty map means repeated resets raise only one event.
    /// </summary>
    public void ResetIssuesOrder(Collaborator collaborator)
    {
        if (IssuesOrder.Count == 0)
        {
            return;
        }

        Apply(@event: new IssuesOrderResetV1(Id, collaborator.UserId, Name));
    }

    private void When(IssuesOrderListCreatedV2 listCreated)
    {
        Id = listCreated.Id;
        OwnerUserId = listCreated.OwnerUserId;
        Name = listCreated.Name;
    }

    /// <summary>
    /// Adds or overwrites entries, never removes them.
    /// </summary>
    private void When(IssueOrderChangedV4 orderChanged)
    {
        foreach (var (key, value) in orderChanged.IssuesOrder)
        {
            IssuesOrder[key] = value;
        }
    }

    private void When(IssueOrderRemovedV1 issueOrderRemoved)
    {
        IssuesOrder.Remove(key: issueOrderRemoved.IssueId);
    }

    private void When(IssuesOrderResetV1 issuesOrderReset)
    {
        IssuesOrder.Clear();
    }

    private void When(IssuesListSeenV1 issuesListSeenV1)
    {
    }

    /// <summary>
    /// Equal counts plus every incoming key found with an equal value means identical maps: {A:1,
    /// B:2} against {A:1, C:2} fails on C. Two empty maps are equal, so setting an empty order on
    /// an empty list returns false.
    /// </summary>
    private bool IsSameOrderAsCurrent(IReadOnlyDictionary<Id<Issue>, int> issuesOrder)
    {
        if (IssuesOrder.Count != issuesOrder.Count)
        {
            return false;
        }

        foreach (var (key, value) in issuesOrder)
        {
            if (!IssuesOrder.TryGetValue(key, out var orderValue))
            {
                return false;
            }

            if (orderValue != value)
            {
                return false;
            }
        }

        return true;
    }
}
