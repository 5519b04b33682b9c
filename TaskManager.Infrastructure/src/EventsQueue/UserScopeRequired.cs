/*
 * Exception carrying the message for enqueueing an event without a specified user scope.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Infrastructure.EventsQueue
{
    public class UserScopeRequired : InvalidObjectState
    {
        public UserScopeRequired()
            : base("User scope is required before appending event to queue")
        {
        }
    }
}
