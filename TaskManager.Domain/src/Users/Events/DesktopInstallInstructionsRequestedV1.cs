/*
 * Event User applies on the first desktop install instructions request; replaying it sets the flag
 * that makes later requests return false.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events
{
    public class DesktopInstallInstructionsRequestedV1 : DomainEvent
    {
        public Id<User> Id { get; protected set; }

        protected DesktopInstallInstructionsRequestedV1() { }

        public DesktopInstallInstructionsRequestedV1(Id<User> id)
        {
            Id = id;
        }
    }
}
