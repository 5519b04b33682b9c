/*
 * Changes an issue's requester by turning the client's SetRequesterModel into a command sent with
 * the current user as editor. Two PUT actions share the route: the obsolete one is bound to API
 * versions 13.0 and 13.1 and sends ChangeRequester, and the newer one sends ChangeRequesterV2.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Issues;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Issues;

[Route("issues/{issueId}/requester")]
public class IssueRequesterController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public IssueRequesterController(IDispatchCommand commands)
    {
        _commands = commands;
    }

    [Obsolete]
    [HttpPut]
    [ApiVersion("13.0")]
    [ApiVersion("13.1")]
    public async Task ChangeRequester(Id<Issue> issueId, SetRequesterModel model)
    {
        // Every identity field is copied from model.NewRequester, and this command has no
        // virtual-user flag.
        await _commands.SendAsync(new ChangeRequester()
        {
            IssueId = issueId,
            EditorId = UserId,
            NewRequesterId = model.NewRequester.Id,
            NewRequesterEmailAddress = model.NewRequester.Email,
            NewRequesterDisplayName = model.NewRequester.DisplayName,
            NewRequesterOriginalDisplayName = model.NewRequester.OriginalDisplayName,
            NewRequesterAvatarPath = model.NewRequester.AvatarPath,
            NewRequesterAvatarVariant = model.NewRequester.AvatarVariant
        });
    }
    
    /// <summary>
    /// Carries no ApiVersion attribute of its own, unlike the obsolete action above.
    /// </summary>
    [HttpPut]
    public async Task ChangeRequesterV14(Id<Issue> issueId, SetRequesterModel model)
    {
        // Uses the same mapping as the obsolete action and adds NewRequesterIsVirtual, taken from
        // the requester's IsVirtualUser.
        await _commands.SendAsync(new ChangeRequesterV2()
        {
            IssueId = issueId,
            EditorId = UserId,
            NewRequesterId = model.NewRequester.Id,
            NewRequesterEmailAddress = model.NewRequester.Email,
            NewRequesterDisplayName = model.NewRequester.DisplayName,
            NewRequesterOriginalDisplayName = model.NewRequester.OriginalDisplayName,
            NewRequesterAvatarPath = model.NewRequester.AvatarPath,
            NewRequesterAvatarVariant = model.NewRequester.AvatarVariant,
            NewRequesterIsVirtual = model.NewRequester.IsVirtualUser,
        });
    }
}
