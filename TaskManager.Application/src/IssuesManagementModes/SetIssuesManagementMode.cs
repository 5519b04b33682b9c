/*
 * Sets a user's issue management mode. It creates the record on first use, or starts a mode change
 * on an existing record, with the id derived from the user id.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Users;

namespace TaskManager.Application.IssuesManagementModes;

public class SetIssuesManagementMode : Command
{
    public Id<User> UserId { get; set; } = default!;
    public ManagementMode ManagementMode { get; set; } = default;
}

public class SetIssuesManagementModeHandler : IHandleCommand<SetIssuesManagementMode>
{
    private readonly IIssuesManagementModesRepository _issuesManagementModes;
    private readonly IGenerateIssuesManagementModeId _idGenerator;

    public SetIssuesManagementModeHandler(IIssuesManagementModesRepository issuesManagementModes, IGenerateIssuesManagementModeId idGenerator)
    {
        _issuesManagementModes = issuesManagementModes;
        _idGenerator = idGenerator;
    }

    public void Handle(SetIssuesManagementMode command)
    {
        var id = _idGenerator.GenerateForUser(command.UserId);
        
        var issuesManagementMode = _issuesManagementModes.GetById(id);

        if (issuesManagementMode is null)
            issuesManagementMode = new IssuesManagementMode(id, command.UserId, command.ManagementMode);
        else
        {
            // Asking for the mode that is already current returns early, so no change is started
            // and nothing is saved.
            if (issuesManagementMode.CurrentManagementMode == command.ManagementMode)
                return;
            
            // An existing record is not replaced; the requested mode goes through
            // InitializeManagementModeChange on it.
            issuesManagementMode.InitializeManagementModeChange(command.ManagementMode);    
        }
        
        _issuesManagementModes.Save(issuesManagementMode, command);
    }
}
