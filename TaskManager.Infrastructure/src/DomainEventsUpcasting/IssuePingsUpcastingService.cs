/*
 * Upcasts the V1 issue-pings events to V2 by deriving the pings entity id from the issue id.
 * IssuePingsCreated and IssueUserPinged are the only types handled, and any other type yields
 * null. Both overloads share one id builder, so an issue's created event and its ping events agree
 * on the id.
 */
using TaskManager.Common;
using TaskManager.Domain.IssuePings;
using TaskManager.Domain.IssuePings.Events;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public class IssuePingsUpcastingService : EventsUpcastingService<IssuePings>
{
    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator) =>
        @event switch
        {
            IssuePingsCreatedV1 created => Upcast(created),
            IssueUserPingedV1 userPinged => Upcast(userPinged),
            _ => null
        };

    private IReadOnlyCollection<IEvent> Upcast(IssuePingsCreatedV1 pingsCreatedV1)
    {
        var compatibleId = BuildBackwardCompatibleEntityIdentifier(pingsCreatedV1.IssueId);

        return new List<IEvent>
        {
            new IssuePingsCreatedV2(
                compatibleId,
                pingsCreatedV1.IssueId,
                pingsCreatedV1
            )
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(IssueUserPingedV1 issueUserPinged)
    {
        var compatibleId = BuildBackwardCompatibleEntityIdentifier(issueUserPinged.IssueId);

        return new List<IEvent>
        {
            new IssueUserPingedV2(
                compatibleId,
                issueUserPinged.IssueCreatorUserId,
                issueUserPinged.IssueId,
                issueUserPinged.PingingUserId,
                issueUserPinged.PingedUserId,
                issueUserPinged
            )
        };
    }

    /// <summary>
    /// Issue id "42" gives "42:ip"; this suffix differs from the overdue observer's ":ioo", so the
    /// two entities of one issue get distinct ids.
    /// </summary>
    private Id<IssuePings> BuildBackwardCompatibleEntityIdentifier(IIdentityEntity issueId) => new($"{issueId.Value}:ip");
}
