/*
 * Event User applies on the first mobile install instructions request; replaying it sets the flag
 * that makes later requests return false.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events
{
    public class MobileInstallInstructionsRequestedV1 : DomainEvent
    {
        public Id<User> Id { get; protected set; }

        protected MobileInstallInstructionsRequestedV1() { }

        public MobileInstallInstructionsRequestedV1(Id<User> id)
        {
            Id = id;
        }
    }
}
