/*
 * Event arguments that carry the id of the user whose events stream changed, fixed at
 * construction.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Remoting
{
    public class EventsStreamChangedArgs : EventArgs
    {
        public EventsStreamChangedArgs(Id<User> userId) => UserId = userId;

        public Id<User> UserId { get; }
    }
}
