/*
 * Event that User applies when AI issue emojis are disabled. It carries only the owner id, and
 * User's handler for it changes no state.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events
{
    public class AiIssueEmojiFeatureDisabledV1 : DomainEvent
    {
        public Id<User> OwnerUserId { get; protected set; }

        protected AiIssueEmojiFeatureDisabledV1()
        {
        }

        public AiIssueEmojiFeatureDisabledV1(Id<User> ownerUserId)
        {
            OwnerUserId = ownerUserId;
        }
    }
}
