using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Client.Api.Issues;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;
using Xunit;

namespace TaskManager.Tests.ClientApi;

public class IssueHelpRequestsControllerTests
{
    [Fact]
    public async Task HelpRequests_CarryTheHelpersOriginalName_BesideTheCallersDisplayName()
    {
        var commands = new SentCommands();
        var controller = new IssueHelpRequestsController(commands)
        {
            ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(TaskManagerClaims.UserId, "u1")], "test")) } }
        };
        var model = new HelpRequestModel
        {
            Helper = new HelpRequestModel.CollaboratorModel { UserId = "u2", DisplayName = "Bob", OriginalDisplayName = "Robert Smith", Email = "r@example.test" }
        };

        await controller.RequestHelp("i1", model);
        await controller.RequestHelpV14("i1", model);

        var v1 = Assert.IsType<RequestHelp>(commands.Sent[0]);
        var v2 = Assert.IsType<RequestHelpV2>(commands.Sent[1]);
        Assert.Equal(("Robert Smith", "Bob"), (v1.Helper.OriginalDisplayName, v1.Helper.DisplayName));
        Assert.Equal(("Robert Smith", "Bob"), (v2.Helper.OriginalDisplayName, v2.Helper.DisplayName));
        Assert.Equal("u1", v2.EditorId.Value);
    }
}
