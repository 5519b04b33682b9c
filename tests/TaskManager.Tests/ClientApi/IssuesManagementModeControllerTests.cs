using System.Security.Claims;
using Autofac;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.IssuesManagementModes;
using TaskManager.Client.Api.IssuesManagementMode;
using TaskManager.Client.Api.IssuesManagementMode.Model;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;
using TaskManager.ReadModel.IssuesManagementModes.Dto;
using TaskManager.ReadModel.IssuesManagementModes.Views;
using TaskManager.Tests.Schema;
using Xunit;
using DomainManagementMode = TaskManager.Domain.IssuesManagementModes.ManagementMode;
using ReadModelManagementMode = TaskManager.ReadModel.IssuesManagementModes.ManagementMode;

namespace TaskManager.Tests.ClientApi;

public class IssuesManagementModeControllerTests
{
    [Fact]
    public async Task Get_AnswersTheCallersStoredMode_And404ForAUserWithoutOne()
    {
        using var db = new MigratedUserDatabase();
        db.Write(new IssuesManagementModeView { OwnerUserId = "u1", CurrentManagementMode = "Simple", IsManagementModeChangePending = true, PendingManagementMode = "Advanced" });
        var readModel = db.Container.Resolve<IReadModel>();

        var ok = Assert.IsType<OkObjectResult>(await Controller(readModel, "u1").Get());
        var mode = Assert.IsType<IssuesManagementModeDto>(ok.Value);
        Assert.Equal("Simple", mode.CurrentManagementMode);
        Assert.True(mode.IsManagementModeChangePending);
        Assert.Equal("Advanced", mode.PendingManagementMode);

        Assert.IsType<NotFoundResult>(await Controller(readModel, "u2").Get());
    }

    [Fact]
    public async Task Put_SendsTheDomainModeOfTheSameName_ForTheCaller()
    {
        var commands = new SentCommands();
        var controller = Controller(null!, "u1", commands);

        Assert.IsType<AcceptedResult>(await controller.SetManagementMode(new ManagementModeModel { Mode = ReadModelManagementMode.Advanced }));
        await controller.SetManagementMode(new ManagementModeModel { Mode = ReadModelManagementMode.Simple });

        Assert.Equal([DomainManagementMode.Advanced, DomainManagementMode.Simple], commands.Sent.Cast<SetIssuesManagementMode>().Select(x => x.ManagementMode));
        Assert.All(commands.Sent.Cast<SetIssuesManagementMode>(), x => Assert.Equal("u1", x.UserId.Value));
    }

    private static IssuesManagementModeController Controller(IReadModel readModel, string userId, IDispatchCommand? commands = null)
    {
        var identity = new ClaimsIdentity([new Claim(TaskManagerClaims.UserId, userId)], "test");
        return new IssuesManagementModeController(commands!, readModel)
        {
            ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(identity) } }
        };
    }
}
