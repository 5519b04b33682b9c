/*
 * Renames an existing workgroup. It loads the workgroup, throws InvalidOperation when it is
 * missing, and applies the new name. It saves only when ChangeName returns true, so a false result
 * leaves storage untouched.
 */
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups
{
    public class ChangeWorkgroupHandler : IHandleCommand<ChangeWorkgroupName>
    {
        private readonly IWorkgroupsRepository _workgroups;

        public ChangeWorkgroupHandler(IWorkgroupsRepository workgroups)
        {
            _workgroups = workgroups;
        }

        public void Handle(ChangeWorkgroupName command)
        {
            var workgroup = _workgroups.GetById(command.WorkgroupId);
            if (workgroup == null)
            {
                throw new InvalidOperation($"Workgroup {command.WorkgroupId} doest not exist");
            }

            if (workgroup.ChangeName(command.EditorId, command.Name)) {
                _workgroups.Save(workgroup, command);
            }
        }
    }
}
