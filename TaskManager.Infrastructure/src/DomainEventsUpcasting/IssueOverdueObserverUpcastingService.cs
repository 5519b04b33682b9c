/*
 * Upcasts the two V1 issue-overdue-observer events to V2. Each one gets an observer id built from
 * its issue id, and the overdue event also has its due date reduced to a date-only value. Any
 * other type yields null.
 */
using TaskManager.Common;
using DateOnly = TaskManager.Common.Types.DateOnly;
using TaskManager.Domain.IssueOverdueObservers;
using TaskManager.Domain.IssueOverdueObservers.Events;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public class IssueOverdueObserverUpcastingService : EventsUpcastingService<IssueOverdueObserver>
{
    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator) =>
        @event switch
        {
            IssueOverdueObserverCreatedV1 created => Upcast(created),
            IssueOverdueV1 overdue => Upcast(overdue),
            _ => null
        };

    private IReadOnlyCollection<IEvent> Upcast(IssueOverdueObserverCreatedV1 overdueObserverCreatedV1)
    {
        // Issue id "42" yields observer id "42:ioo", so every V1 event of one issue maps to the
        // same observer id.
        var compatibleId = BuildBackwardCompatibleEntityIdentifier(overdueObserverCreatedV1.IssueId);

        return new List<IEvent>
        {
            new IssueOverdueObserverCreatedV2(
                compatibleId,
                overdueObserverCreatedV1.IssueId,
                overdueObserverCreatedV1
            )
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(IssueOverdueV1 issueOverdue)
    {
        var compatibleId = BuildBackwardCompatibleEntityIdentifier(issueOverdue.IssueId);

        // DueDate goes through the project's own DateOnly type, which the using alias puts in
        // place of System.DateOnly, via ExtractFromDatetime.
        return new List<IEvent>
        {
            new IssueOverdueV2(
                compatibleId,
                issueOverdue.IssueId,
                DateOnly.ExtractFromDatetime(issueOverdue.DueDate),
                issueOverdue
            )
        };
    }

    private Id<IssueOverdueObserver> BuildBackwardCompatibleEntityIdentifier(IIdentityEntity issueId) => new($"{issueId.Value}:ioo");
}
