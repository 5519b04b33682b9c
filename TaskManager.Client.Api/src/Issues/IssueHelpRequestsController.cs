/*
 * Lets a user ask for help on an issue, mark help as given, or cancel the request, each by
 * dispatching one command built from the route's issue id and the caller's UserId. Two POST
 * actions share the route. The one marked obsolete carries ApiVersion 13.0 and 13.1 and sends
 * RequestHelp. RequestHelpV14 sends RequestHelpV2, which also says whether the helper is a virtual
 * user.
 */
using System;
using System.Threading.Tasks;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TaskManager.Client.Api.Issues;

[Route("issues/{issueId}/helpRequest")]
public class IssueHelpRequestsController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public IssueHelpRequestsController(IDispatchCommand commands) : base()
    {
        _commands = commands;
    }

    [HttpPost]
    [ApiVersion("13.0")]
    [ApiVersion("13.1")]
    [Obsolete]
    public async Task<ActionResult> RequestHelp(Id<Issue> issueId, HelpRequestModel model)
    {
        // A missing helper is passed on as null rather than as an empty helper; when present, each
        // field is copied one to one from the model.
        await _commands.SendAsync(new RequestHelp
        {
            IssueId = issueId,
            EditorId = UserId,
            Helper = model.Helper == null
                ? null
                : new RequestHelp.HelperData
                {
                    UserId = model.Helper.UserId,
                    AvatarVariant = model.Helper.AvatarVariant,
                    AvatarPath = model.Helper.AvatarPath,
                    OriginalDisplayName = model.Helper.OriginalDisplayName,
                    Email = model.Helper.Email,
                    DisplayName = model.Helper.DisplayName
                }
        });
        return Ok();
    }
    
    [HttpPost]
    public async Task<ActionResult> RequestHelpV14(Id<Issue> issueId, HelpRequestModel model)
    {
        // Same mapping as RequestHelp, plus IsVirtual taken from the model's IsVirtualUser.
        await _commands.SendAsync(new RequestHelpV2
        {
            IssueId = issueId,
            EditorId = UserId,
            Helper = model.Helper == null
                ? null
                : new RequestHelpV2.HelperDataV2
                {
                    UserId = model.Helper.UserId,
                    AvatarVariant = model.Helper.AvatarVariant,
                    AvatarPath = model.Helper.AvatarPath,
                    OriginalDisplayName = model.Helper.OriginalDisplayName,
                    Email = model.Helper.Email,
                    DisplayName = model.Helper.DisplayName,
                    IsVirtual = model.Helper.IsVirtualUser
                }
        });
        return Ok();
    }

    [HttpPut]
    public async Task<ActionResult> ProvideHelp(Id<Issue> issueId, HelpProvidedModel model)
    {
        // The model is validated even though none of its values reach the ProvideHelp command; an
        // invalid body still yields 400 and nothing is dispatched.
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }
        
        await _commands.SendAsync(new ProvideHelp
        {
            IssueId = issueId,
            EditorId = UserId
        });

        return Ok();
    }

    [HttpDelete]
    public async Task CancelHelpRequest(Id<Issue> issueId)
    {
        // No result is built here; the request ends once the dispatch has completed.
        await _commands.SendAsync(new CancelHelpRequest
        {
            IssueId = issueId,
            EditorId = UserId
        });
    }
}
