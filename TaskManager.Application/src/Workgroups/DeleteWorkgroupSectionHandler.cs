/*
 * Removes a custom section from a workgroup using the command's editor and time, then saves the
 * workgroup without checking whether anything changed.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups;

public class DeleteWorkgroupSectionHandler : IHandleCommand<DeleteWorkgroupSection>
{
    private readonly IWorkgroupsRepository _workgroups;

    public DeleteWorkgroupSectionHandler(IWorkgroupsRepository workgroups)
    {
        _workgroups = workgroups;
    }

    public void Handle(DeleteWorkgroupSection command)
    {
        var workgroup = _workgroups.GetById(command.WorkgroupId);
        workgroup.DeleteCustomSection(command.EditorId, command.SectionId, command.RemovedAt);
        _workgroups.Save(workgroup, command);
    }
}
