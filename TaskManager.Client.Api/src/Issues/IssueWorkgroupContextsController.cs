/*
 * Links and unlinks a workgroup context on an issue. A POST to the context's route attaches it and
 * a DELETE detaches it, and both send a command naming the issue, the context and the current user
 * as editor.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Issues;

[Route("issues/{issueId}/workgroup-contexts")]
public class IssueWorkgroupContextsController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public IssueWorkgroupContextsController(IDispatchCommand commands)
    {
        _commands = commands;
    }

    [HttpPost]
    [Route("{contextId}")]
    public async Task Attach(Id<Issue> issueId, Id<WorkgroupContext> contextId)
    {
        await _commands.SendAsync(new AttachWorkgroupContext
        {
            IssueId = issueId,
            EditorId = UserId,
            ContextId = contextId
        });
    }

    [HttpDelete]
    [Route("{contextId}")]
    public async Task Detach(Id<Issue> issueId, Id<WorkgroupContext> contextId)
    {
        // Mirrors Attach apart from the command type, and both actions return no body.
        await _commands.SendAsync(new DetachWorkgroupContext
        {
            IssueId = issueId,
            EditorId = UserId,
            ContextId = contextId
        });
    }
}
