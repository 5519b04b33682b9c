/*
 * Removes an issue from every context of a workgroup. It calls DetachIssue on each context and
 * saves each one separately with the caller's command, so the saves are recorded against that
 * command. It makes no existence or membership checks of its own.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.WorkgroupContexts;

public class DetachIssueFromWorkgroupContextsService : IDetachIssueFromWorkgroupContextsService
{
	private readonly IWorkgroupContextsRepository _workgroupContexts;

	public DetachIssueFromWorkgroupContextsService(IWorkgroupContextsRepository workgroupContexts)
	{
		_workgroupContexts = workgroupContexts;
	}

	public void DetachIssueFromAllWorkgroupContexts(Id<Issue> issueId, Id<Workgroup> workgroupId, Id<User> editorId, ICommand command)
	{
		var workgroupContexts = _workgroupContexts.GetByWorkgroupId(workgroupId);

		foreach (var workgroupContext in workgroupContexts)
		{
			workgroupContext.DetachIssue(editorId, issueId);

			// Each context is saved on its own, so N contexts mean N saves. A workgroup with no
			// contexts does nothing.
			_workgroupContexts.Save(workgroupContext, command);
		}
	}
}
