/*
 * Lets a client check whether a context name is free within a workgroup before submitting it. It
 * sends IsWorkgroupContextNameUnique with the name, the optional context id and the workgroup from
 * the route to the read model. It returns the boolean as { isUnique }.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Client.Api.WorkgroupContexts.Model;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.WorkgroupContexts;

namespace TaskManager.Client.Api.WorkgroupContexts;

[Route("workgroups/{workgroupId}/contexts/validate/name")]
public class WorkgroupContextsNameValidatorController(IReadModel readModel) : UserSpecificController
{
    [HttpPost("isUnique")]
    public async Task<ActionResult> IsUnique(Id<Domain.Workgroups.Workgroup> workgroupId, WorkgroupContextNameValidationModel model)
    {
        var isUnique = await readModel.Query(new IsWorkgroupContextNameUnique(
            model.Name,
            model.ContextId,
            workgroupId));

        return Ok(new
        {
            isUnique
        });
    }
}
