/*
 * Extends the event-sourced repository for workgroup contexts with a query that returns the
 * contexts belonging to one workgroup as an enumerable sequence.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Application.WorkgroupContexts
{
	public interface IWorkgroupContextsRepository : IEventSourcedEntityRepository<WorkgroupContext>
	{
		IEnumerable<WorkgroupContext> GetByWorkgroupId(Id<Workgroup> workgroupId);
	}
}
