/*
 * Sets a user's issue management mode only if no mode record exists yet. The record id comes from
 * the user id through the id generator. A new record is created with the requested mode only when
 * the lookup returns null.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Users;

namespace TaskManager.Application.IssuesManagementModes;

public class SetInitialIssuesManagementMode : Command
{
    /// <summary>
    /// Copies the source id and device id from the given command source, so the new command records
    /// where it came from.
    /// </summary>
    public SetInitialIssuesManagementMode(ICommandSource commandsSource)
    {
        SourceId = commandsSource.SourceId;
        SourceDeviceId = commandsSource.DeviceId;
    }
    
    public SetInitialIssuesManagementMode()
    {
        
    }
    public Id<User> UserId { get; set; } = default!;
    public ManagementMode ManagementMode { get; set; } = default;
}

public class SetInitialIssuesManagementModeHandler : IHandleCommand<SetInitialIssuesManagementMode>
{
    private readonly IIssuesManagementModesRepository _issuesManagementModes;
    private readonly IGenerateIssuesManagementModeId _idGenerator;

    public SetInitialIssuesManagementModeHandler(IIssuesManagementModesRepository issuesManagementModes, IGenerateIssuesManagementModeId idGenerator)
    {
        _issuesManagementModes = issuesManagementModes;
        _idGenerator = idGenerator;
    }

    public void Handle(SetInitialIssuesManagementMode command)
    {
        var id = _idGenerator.GenerateForUser(command.UserId);
        
        var issuesManagementMode = _issuesManagementModes.GetById(id);

        //We don't want to change it at all if something exists
        if (issuesManagementMode is not null)
            return;
        
        // This runs only for users without a record, so repeating the command after the first save
        // leaves the stored mode untouched.
        issuesManagementMode = new IssuesManagementMode(id, command.UserId, command.ManagementMode);
        
        _issuesManagementModes.Save(issuesManagementMode, command);
    }
}
