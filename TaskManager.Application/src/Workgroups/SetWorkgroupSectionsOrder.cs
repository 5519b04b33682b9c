/*
 * Command and handler that reorder a workgroup's sections. OrderedSections is passed unchanged to
 * SetSectionsOrder together with the editor, and the workgroup is then saved with the command.
 * Each section's index in OrderedSections is its intended position, and the handler makes no
 * existence or membership check of its own.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups;

public class SetWorkgroupSectionsOrder : Command
{
	public Id<Workgroup> WorkgroupId { get; set; }
	public Id<User> EditorId { get; set; }
	public IReadOnlyList<Id<WorkgroupSection>> OrderedSections { get; set; }
	public DateTime SetAt { get; set; }
}


public class SetWorkgroupSectionsOrderHandler : IHandleCommand<SetWorkgroupSectionsOrder>
{
	private readonly IWorkgroupsRepository _workgroups;

	public SetWorkgroupSectionsOrderHandler(IWorkgroupsRepository workgroups)
	{
		_workgroups = workgroups;
	}

	public void Handle(SetWorkgroupSectionsOrder command)
	{
		var workgroup = _workgroups.GetById(command.WorkgroupId);

		workgroup.SetSectionsOrder(command.EditorId, command.OrderedSections);

		_workgroups.Save(workgroup, command);
	}
}
