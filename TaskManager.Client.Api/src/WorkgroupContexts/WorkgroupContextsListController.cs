/*
 * Reads workgroup contexts: the full list for a workgroup, or one context by id. Both actions
 * build a read-model query from route values and return its result with 200.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.ReadModel.WorkgroupContexts;

namespace TaskManager.Client.Api.WorkgroupContexts;

[Route("workgroups/{workgroupId}/contexts")]
public class WorkgroupContextsListController(IReadModel readModel) : UserSpecificController
{
    [HttpGet]
    public ActionResult List(Id<Domain.Workgroups.Workgroup> workgroupId)
    {
        return Ok(readModel.Query(new WorkgroupContextsListQuery(workgroupId)));
    }

    [HttpGet("{id}")]
    public ActionResult Item(
        Id<Domain.Workgroups.Workgroup> workgroupId,
        Id<WorkgroupContext> id)
    {
        return Ok(readModel.Query(new GetWorkgroupContextByIdQuery(id)));
    }
}
