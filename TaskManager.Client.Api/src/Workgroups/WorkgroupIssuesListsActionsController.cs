/*
 * Lets a client attach an issue to a workgroup or detach it over HTTP. Each action builds one
 * command with the caller as editor and awaits its dispatch. Neither action returns a result
 * object, so success is an empty 200 response.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Issues;
using TaskManager.Client.Api.Workgroups.Models;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Workgroups;

[Route("workgroups")]
public class WorkgroupIssuesListsActionsController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public WorkgroupIssuesListsActionsController(IDispatchCommand commands)
    {
        _commands = commands;
    }

    /// <summary>
    /// Attach an issue to a workgroup
    /// </summary>
    [HttpPut]
    [Route("{workgroupId}/issues")]
    public async Task AttachWorkgroup(Id<Workgroup> workgroupId, AttachIssueModel model)
    {
        // When attaching, the issue id comes from the request body, while detaching takes it from
        // the route.
        await _commands.SendAsync(new AttachWorkgroup
        {
            IssueId = model.IssueId,
            EditorId = UserId,
            WorkgroupId = workgroupId
        });
    }

    [HttpDelete]
    [Route("{workgroupId}/issues/{issueId}")]
    public async Task DetachWorkgroup(Id<Issue> issueId, Id<Workgroup> workgroupId)
    {
        await _commands.SendAsync(new DetachWorkgroup
        {
            IssueId = issueId,
            EditorId = UserId,
            WorkgroupId = workgroupId
        });
    }
}
