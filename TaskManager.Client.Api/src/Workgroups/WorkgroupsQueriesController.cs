/*
 * Serves read-only workgroup queries from the read model: the workgroup list, one workgroup's
 * details and a member's issue count. Details and count turn a null query result into 404, while
 * the list is returned with 200.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Workgroups;
using TaskManager.Client.Api.Workgroups.Models;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Workgroups;
using TaskManager.ReadModel.Workgroups;
using TaskManager.ReadModel.Workgroups.Dto;

namespace TaskManager.Client.Api.Workgroups;

[Route("workgroups")]
public class WorkgroupsQueriesController : UserSpecificController
{
    private readonly IReadModel _readModel;
    

    public WorkgroupsQueriesController(IReadModel readModel)
    {
        _readModel = readModel;
    }

    [HttpGet]
    public async Task<ActionResult> List()
    {
        // The list query takes no arguments, and the caller's id is not passed to it.
        var model = await _readModel.Query(new WorkgroupsListQuery());
        return Ok(model);
    }
    
    [HttpGet]
    [Route("{workgroupId}")]
    public async Task<ActionResult> Details(Id<Workgroup> workgroupId)
    {
        var model = await _readModel.Query(new WorkgroupDetailsQuery(workgroupId));
        if (model != null)
            return Ok(model);
        
        return new NotFoundResult();
    }

    [HttpGet]
    [Route("{workgroupId}/members/{userId}/issues/count")]
    public async Task<ActionResult> MemberIssuesCount(Id<Workgroup> workgroupId, Id<TaskManager.Domain.Users.User> userId)
    {
        // Only null maps to 404; a count of 0 is not null and is returned with 200.
        var issuesTotal = await _readModel.Query(new WorkgroupMemberIssuesCountQuery(workgroupId, userId));
        if (issuesTotal != null)
            return Ok(issuesTotal);
        
        return new NotFoundResult();
    }
}
