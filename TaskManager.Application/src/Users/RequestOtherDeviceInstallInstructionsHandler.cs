/*
 * Records a user's request for desktop or mobile install instructions and saves the user only when
 * the domain call returns true.
 */
using JetBrains.Annotations;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

[UsedImplicitly]
public class RequestOtherDeviceInstallInstructionsHandler : IHandleCommand<RequestOtherDeviceInstallInstructions>
{
    private readonly IUsersRepository _users;

    public RequestOtherDeviceInstallInstructionsHandler(IUsersRepository users)
    {
        _users = users;
    }

    public void Handle(RequestOtherDeviceInstallInstructions command)
    {
        var user = _users.GetById(command.UserId);

        if (user == null)
        {
            return;
        }

        // Any category other than Desktop or Mobile maps to false, so the request is dropped
        // without a save; an unknown user has already returned early above.
        var saved = command.RequestedInstructionsFor switch
        {
            Common.Devices.DeviceCategory.Desktop => user.RequestDesktopInstallInstructions(),
            Common.Devices.DeviceCategory.Mobile => user.RequestMobileInstallInstructions(),
            _ => false
        };

        if (saved)
        {
            _users.Save(user, command);
        }
    }
}
