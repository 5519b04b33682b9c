/*
 * Command and handler for renaming a workgroup section. The handler loads the workgroup, passes
 * the editor, section, name and EditedAt to SetCustomSectionName, and saves the workgroup with the
 * command. The time recorded for the edit comes from the command, not from a clock read in the
 * handler.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups;

public class SetWorkgroupSectionName: Command
{
	public Id<Workgroup> WorkgroupId { get; set; }
	public Id<WorkgroupSection> SectionId { get; set; }
	public Id<User> EditorId { get; set; }
	public string Name { get; set; }
	public DateTime EditedAt { get; set; }
}

public class SetWorkgroupSectionNameHandler : IHandleCommand<SetWorkgroupSectionName>
{
	private readonly IWorkgroupsRepository _workgroups;

	public SetWorkgroupSectionNameHandler(IWorkgroupsRepository workgroups)
	{
		_workgroups = workgroups;
	}

	public void Handle(SetWorkgroupSectionName command)
	{
		var workgroup = _workgroups.GetById(command.WorkgroupId);

		workgroup.SetCustomSectionName(command.EditorId, command.SectionId, command.Name, command.EditedAt);

		_workgroups.Save(workgroup, command);
	}
}
