using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.IssuesPings;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.IssuePings;

/// <summary>
/// Both ids come from the route; the pinging user is the caller.
/// </summary>
[Route("issues/{issueId}/ping/{userId}")]
public class IssuePingController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public IssuePingController(IDispatchCommand commands)
    {
        _commands = commands;
    }

    /// <summary>
    /// Pings an issue collaborator.
    /// </summary>
    /// <param name="issueId">Identifier of the issue.</param>
    /// <param name="userId">Identifier of the user to ping.</param>
    [HttpPost]
    public async Task Ping(Id<Issue> issueId, Id<User> userId)
    {
        // PingingUserId comes from the authenticated user, never from the request.
        await _commands.SendAsync(new PingIssueCollaborator
        {
            IssueId = issueId,
            PingingUserId = UserId,
            PingedUserId = userId,
        });
    }
}
