/*
 * Creates a new workgroup context after three checks made in order: the workgroup exists, the
 * creator is a member of it, and no context already has the requested Id. Each failed check throws
 * before anything is saved. On success, the new aggregate is saved with the command.
 */
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Workgroups.Exceptions;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.WorkgroupContexts;

public class CreateWorkgroupContextHandler : IHandleCommand<CreateWorkgroupContext>
{
	private readonly IWorkgroupContextsRepository _workgroupContexts;
	private readonly IWorkgroupsRepository _workgroups;

	public CreateWorkgroupContextHandler(IWorkgroupContextsRepository workgroupContexts, IWorkgroupsRepository workgroups)
	{
		_workgroupContexts = workgroupContexts;
		_workgroups = workgroups;
	}

	public void Handle(CreateWorkgroupContext command)
	{
		var workgroup = _workgroups.GetById(command.WorkgroupId);
		if (workgroup is null)
		{
			throw new InvalidOperation($"Workgroup {command.WorkgroupId} does not exist");
		}

		Assert.True<WorkgroupMemberRequired>(workgroup.IsUserMember(command.CreatorUserId),
			$"User {command.CreatorUserId} is not a member of the workgroup");

		var workgroupContext = _workgroupContexts.GetById(command.Id);

		// The Id comes from the command, so a second command carrying an Id that is already in use
		// is rejected instead of overwriting the existing context.
		if (workgroupContext != null)
		{
			throw new InvalidOperation($"WorkgroupContext with id {command.Id} already exists");
		}

		workgroupContext = new WorkgroupContext(command.Id, command.WorkgroupId, command.CreatorUserId, command.Name, command.Color);

		_workgroupContexts.Save(workgroupContext, command);
	}
}
