/*
 * Rewrites stored issue-list events into their newest shapes as they are read. A list-created V1
 * becomes V2, and order-changed V1, V2 and V3 each become a single V4. The overridden Upcast picks
 * a typed overload by pattern match and returns null for any other event. Versions without a list
 * id get one built from the owner's id and the list name, so a list and its order events share the
 * same id. Every new event gets the original as its source event.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events.IssueOrderChanged;
using TaskManager.Domain.Issues.Events.IssuesOrderListCreated;
using TaskManager.Domain.Issues.Exceptions;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public partial class IssueListUpcastingService : EventsUpcastingService<IssuesList>
{
    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator)
    {
        // Each arm sends one older event version to its matching overload; any event type not
        // listed yields null.
        return @event switch
        {
            IssuesOrderListCreatedV1 issuesOrderListCreated => Upcast(issuesOrderListCreated),
            IssueOrderChangedV1 issueOrderChanged => Upcast(issueOrderChanged),
            IssueOrderChangedV2 issueOrderChanged => Upcast(issueOrderChanged),
            IssueOrderChangedV3 issueOrderChanged => Upcast(issueOrderChanged),
            _ => null
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(IssuesOrderListCreatedV1 issuesOrderListCreated)
    {
        // V1 had no list id either, so the same owner-and-name id is used as for its order events.
        var listId = BuildBackwardCompatibleListId(issuesOrderListCreated.UserId, issuesOrderListCreated.Name);

        return new IEvent[]
        {
            new IssuesOrderListCreatedV2(listId, issuesOrderListCreated.UserId, issuesOrderListCreated.Name, issuesOrderListCreated)
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(IssueOrderChangedV1 issueOrderChanged)
    {
        var listId = BuildBackwardCompatibleListId(issueOrderChanged.UserId, issueOrderChanged.Name);

        // V1 carried a single issue and its position, so it becomes a one-entry map: issue X at
        // order 3 gives {X: 3}.
        var issuesOrder = new Dictionary<Id<Issue>, int>
        {
            { issueOrderChanged.IssueId, issueOrderChanged.Order }
        };

        return new IssueOrderChangedV4[]
        {
            new IssueOrderChangedV4(
                listId: listId,
                userId: issueOrderChanged.UserId,
                name: issueOrderChanged.Name,
                issuesOrder: issuesOrder,
                sourceEvent: issueOrderChanged
            )
        };
    }
    
    private IReadOnlyCollection<IEvent> Upcast(IssueOrderChangedV2 issueOrderChanged)
    {
        var listId = BuildBackwardCompatibleListId(issueOrderChanged.UserId, issueOrderChanged.Name);

        // The V2 map is copied into a new dictionary, so the V4 event does not hold the source
        // event's own collection.
        var issuesOrder = new Dictionary<Id<Issue>, int>(issueOrderChanged.IssuesOrder);

        return new IssueOrderChangedV4[]
        {
            new IssueOrderChangedV4(
                listId: listId,
                userId: issueOrderChanged.UserId,
                name: issueOrderChanged.Name,
                issuesOrder: issuesOrder,
                sourceEvent: issueOrderChanged
            )
        };
    }
    
    private IReadOnlyCollection<IEvent> Upcast(IssueOrderChangedV3 issueOrderChanged)
    {
        // V3 already carries its list id, so that id is reused instead of being rebuilt from owner
        // and name.
        var issuesOrder = new Dictionary<Id<Issue>, int>(issueOrderChanged.IssuesOrder);

        return new IssueOrderChangedV4[]
        {
            new IssueOrderChangedV4(
                listId: issueOrderChanged.ListId,
                userId: issueOrderChanged.UserId,
                name: issueOrderChanged.Name,
                issuesOrder: issuesOrder,
                sourceEvent: issueOrderChanged
            )
        };
    }

    private Id<IssuesList> BuildBackwardCompatibleListId(Id<User> ownerUserId, string listName)
    {
        // Joins the owner id's value and the list name with a colon, so owner 7 and list Backlog
        // give 7:Backlog.
        var backwardCompatibleListId = $"{ownerUserId.Value}:{listName}";
        return new Id<IssuesList>(backwardCompatibleListId);
    }
}
