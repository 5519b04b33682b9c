/*
 * Deletes a workgroup context on behalf of an editor. It confirms that the workgroup exists and
 * that the editor is a member. It then loads the context and rejects it if it belongs to a
 * different workgroup. The aggregate applies the deletion, and the context is saved with the
 * command.
 */
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Workgroups.Exceptions;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.WorkgroupContexts;

public class DeleteWorkgroupContextHandler : IHandleCommand<DeleteWorkgroupContext>
{
	private readonly IWorkgroupContextsRepository _workgroupContexts;
	private readonly IWorkgroupsRepository _workgroups;

	public DeleteWorkgroupContextHandler(IWorkgroupContextsRepository workgroupContexts,
		IWorkgroupsRepository workgroups)
	{
		_workgroupContexts = workgroupContexts;
		_workgroups = workgroups;
	}

	public void Handle(DeleteWorkgroupContext command)
	{
		var workgroup = _workgroups.GetById(command.WorkgroupId);
		if (workgroup is null)
		{
			throw new InvalidOperation($"Workgroup {command.WorkgroupId} does not exist");
		}

		Assert.True<WorkgroupMemberRequired>(workgroup.IsUserMember(command.EditorId),
			$"User {command.EditorId} is not a member of the workgroup");

		var workgroupContext = _workgroupContexts.GetById(command.ContextId);
		// This comparison ties the membership check above to this context: without it, a member of
		// one workgroup could delete another workgroup's context by passing their own workgroup's
		// id.
		if (workgroupContext.WorkgroupId != command.WorkgroupId)
		{
			throw new InvalidOperation($"Context {command.ContextId} does not belong to workgroup {command.WorkgroupId}");
		}

		workgroupContext.Delete(command.EditorId);
		_workgroupContexts.Save(workgroupContext, command);
	}
}
