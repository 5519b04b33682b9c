/*
 * Declares a service that detaches one issue from the contexts of a workgroup, taking the editing
 * user and the originating command as parameters.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.WorkgroupContexts
{
	public interface IDetachIssueFromWorkgroupContextsService
	{
		void DetachIssueFromAllWorkgroupContexts(Id<Issue> issueId, Id<Workgroup> workgroupId, Id<User> editorId, ICommand command);
	}
}
