/*
 * Declares a check that a context name is unique within a workgroup; the context's own id is
 * passed along with the name.
 */
using TaskManager.Common;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Application.WorkgroupContexts
{
	public interface ICheckWorkgroupContextNameUniqueness
	{
		bool CheckIsUnique(string contextName, Id<WorkgroupContext> contextId, Id<Workgroup> workgroupId);
	}
}
