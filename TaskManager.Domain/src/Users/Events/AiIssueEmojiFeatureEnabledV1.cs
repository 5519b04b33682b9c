/*
 * Event that User applies when AI issue emojis are enabled. It carries only the owner id, and
 * User's handler for it changes no state.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events
{
    public class AiIssueEmojiFeatureEnabledV1 : DomainEvent
    {
        public Id<User> OwnerUserId { get; protected set; }

        protected AiIssueEmojiFeatureEnabledV1()
        {
        }

        public AiIssueEmojiFeatureEnabledV1(Id<User> ownerUserId)
        {
            OwnerUserId = ownerUserId;
        }
    }
}
