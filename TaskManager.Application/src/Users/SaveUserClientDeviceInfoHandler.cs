/*
 * Stores the device category and client type on the command's user and saves only when the domain
 * call returns true; users that cannot be found are ignored.
 */
using JetBrains.Annotations;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

[UsedImplicitly]
public class SaveUserClientDeviceInfoHandler : IHandleCommand<SaveUserClientDeviceInfo>
{
    private readonly IUsersRepository _users;
    
    public SaveUserClientDeviceInfoHandler(
        IUsersRepository users)
    {
        _users = users;
    }
    
    public void Handle(SaveUserClientDeviceInfo command)
    {
        var user = _users.GetById(command.UserId);
        if (user == null) return;
        
        var saved = user.SaveUserDeviceInfo(
            command.Category, 
            command.Client);
        
        // A false result from the domain skips the save entirely.
        if (saved)
        {
            _users.Save(user, command);
        }
    }
}
