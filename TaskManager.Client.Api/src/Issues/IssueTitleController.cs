/*
 * Renames an issue: the title from the PUT body is sent in an EditIssueTitle command with the
 * current user as editor, and the action returns no body.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Issues;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Issues;

[Route("issues/{issueId}/title")]
public class IssueTitleController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public IssueTitleController(IDispatchCommand commands)
    {
        _commands = commands;
    }

    [HttpPut]
    public async Task Edit(Id<Issue> issueId, EditIssueTitleModel model)
    {
        // Id here is the issue id taken from the route.
        await _commands.SendAsync(new EditIssueTitle
        {
            Id = issueId,
            EditorId = UserId,
            Title = model.Title
        });
    }
}
