/*
 * Lists the workgroup contexts for the current user by passing AllWorkgroupContextsListQuery with
 * its UserId to the read model.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.WorkgroupContexts;

namespace TaskManager.Client.Api.WorkgroupContexts;

[Route("workgroups/contexts")]
public class AllWorkgroupContextsController(IReadModel readModel) : UserSpecificController
{
    [HttpGet]
    public ActionResult List()
    {
        return Ok(readModel.Query(new AllWorkgroupContextsListQuery(UserId)));
    }
}
