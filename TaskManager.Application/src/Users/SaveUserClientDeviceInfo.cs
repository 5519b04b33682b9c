/*
 * Command carrying a user's device category and client type; the public constructor sets all three
 * values, while the protected one leaves them at their defaults.
 */
using TaskManager.Common;
using TaskManager.Common.Devices;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class SaveUserClientDeviceInfo : Command
{
    public Id<User> UserId { get; protected set; }
    public DeviceCategory Category { get; protected set; }
    public ClientType Client { get; protected set; }
    
    protected SaveUserClientDeviceInfo() { }
    
    public SaveUserClientDeviceInfo(
        Id<User> userId, 
        DeviceCategory category, 
        ClientType client)
    {
        UserId = userId;
        Category = category;
        Client = client;
    }
}
