/*
 * Command recording that a user asked for install instructions for a device category; both values
 * are fixed at construction.
 */
using TaskManager.Common;
using TaskManager.Common.Devices;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class RequestOtherDeviceInstallInstructions : Command
{
    public RequestOtherDeviceInstallInstructions(Id<User> userId, DeviceCategory requestedInstructionsFor)
    {
        UserId = userId;
        RequestedInstructionsFor = requestedInstructionsFor;
    }

    public Id<User> UserId { get; protected set; }
    public DeviceCategory RequestedInstructionsFor { get; protected set; }
}
