/*
 * Adds a custom section to a workgroup, copying the id, name and time from the command, then saves
 * the workgroup unconditionally.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups;

public class CreateCustomSectionHandler : IHandleCommand<CreateCustomSection>
{
    private readonly IWorkgroupsRepository _workgroups;

    public CreateCustomSectionHandler(IWorkgroupsRepository workgroups)
    {
        _workgroups = workgroups;
    }

    public void Handle(CreateCustomSection command)
    {
        var workgroup = _workgroups.GetById(command.WorkgroupId);
        // The section's creation time is the caller's value, not a clock reading.
        workgroup.AddCustomSection(command.CreatorUserId, new()
        {
            Id = command.SectionId,
            Name = command.Name,
            CreatedAt = command.CreatedAt
        });
        _workgroups.Save(workgroup, command);
    }
}
