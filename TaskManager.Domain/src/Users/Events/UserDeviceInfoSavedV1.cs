/*
 * Event recording that the user was seen with a given device category and client type. User raises
 * it only for a pair not yet recorded, and replay adds the client to that category's set.
 */
using TaskManager.Common;
using TaskManager.Common.Devices;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events
{
    public class UserDeviceInfoSavedV1 : DomainEvent
    {
        public Id<User> OwnerUserId { get; protected set; }

        public DeviceCategory Category { get; protected set; }

        public ClientType Client { get; protected set; }

        protected UserDeviceInfoSavedV1()
        {
        }

        public UserDeviceInfoSavedV1(Id<User> ownerUserId, DeviceCategory category, ClientType client)
        {
            OwnerUserId = ownerUserId;
            Category = category;
            Client = client;
        }
    }
}
