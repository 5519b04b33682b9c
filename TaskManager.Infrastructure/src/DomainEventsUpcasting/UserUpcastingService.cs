/*
 * Converts stored UserCreatedV1 events into UserCreatedV2 when user history is read back,
 * returning null for every other event.
 */
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Events.UserCreated;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public class UserUpcastingService : EventsUpcastingService<User>
{
    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator)
    {
        return @event switch
        {
            UserCreatedV1 userCreated => Upcast(userCreated),
            _ => null
        };
    }

    /// <summary>
    /// All V1 fields are copied unchanged, and the language argument is always
    /// UserKnownLanguage.DefaultLanguage, so every user created through a V1 event reads back with
    /// that same language.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(UserCreatedV1 userCreated)
    {
        return
        [
            new UserCreatedV2(
                userCreated.Id,
                userCreated.OwnerId,
                userCreated.ShortName,
                userCreated.DisplayName,
                userCreated.EmailAddress,
                userCreated.AvatarPath,
                userCreated.AccountId,
                UserKnownLanguage.DefaultLanguage,
                userCreated)
        ];
    }
}
