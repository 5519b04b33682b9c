/*
 * Command and handler that set a workgroup's avatar path. The handler loads the workgroup by id,
 * calls SetAvatarPath with the editor and the new path, and saves the workgroup with the command.
 * The handler itself makes no existence or membership check.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups;
public class SetWorkgroupAvatarPath : Command
{
	public Id<User> EditorUserId { get; set; }

	public string AvatarPath { get; set; }

	public Id<Workgroup> WorkgroupId { get; set; }
}


public class SetWorkgroupAvatarPathHandler : IHandleCommand<SetWorkgroupAvatarPath>
{
	private readonly IWorkgroupsRepository _workgroups;

	public SetWorkgroupAvatarPathHandler(IWorkgroupsRepository workgroups)
	{
		_workgroups = workgroups;
	}

	public void Handle(SetWorkgroupAvatarPath command)
	{
		var workgroup = _workgroups.GetById(command.WorkgroupId);

		workgroup.SetAvatarPath(command.EditorUserId, command.AvatarPath);

		_workgroups.Save(workgroup, command);
	}
}
