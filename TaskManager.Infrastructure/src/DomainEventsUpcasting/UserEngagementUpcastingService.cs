/*
 * Splits each stored UserEngagementPromptCreatedV1 event into two current events when
 * user-engagement history is read back; every other event produces null.
 */
using TaskManager.Domain.UsersEngagement;
using TaskManager.Domain.UsersEngagement.Events;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public class UserEngagementUpcastingService : EventsUpcastingService<UserEngagement>
{
    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator)
    {
        return @event switch
        {
            UserEngagementPromptCreatedV1 engagementPromptCreated => Upcast(engagementPromptCreated, eventIdGenerator),
            _ => null
        };
    }

    /// <summary>
    /// The first event, UserEngagementCreatedV1, receives the source event itself as its last
    /// argument. The second gets a fresh id from the generator plus the source's OccuredAt, so the
    /// prompt event keeps the original occurrence time under a newly generated id.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(UserEngagementPromptCreatedV1 engagementPromptCreated, IGenerateNextEventId eventIdGenerator)
    {
        return 
        [
            new UserEngagementCreatedV1(engagementPromptCreated.Id, engagementPromptCreated.UserId, engagementPromptCreated.DateCreated, engagementPromptCreated),
            new UserEngagementPromptCreatedV2(
                engagementPromptCreated.Id, 
                engagementPromptCreated.UserId, 
                engagementPromptCreated.DateCreated, 
                engagementPromptCreated.IsEnabled, 
                eventIdGenerator.GetNextId(engagementPromptCreated), 
                engagementPromptCreated.OccuredAt)
        ];
    }
}
