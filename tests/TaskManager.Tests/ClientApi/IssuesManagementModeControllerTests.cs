/*
 * Checks that the mode controller's Get reads the caller's IssuesManagementModeView from the read
 * model and answers 200 with a DTO copying the current mode, the pending flag and the pending
 * mode. A user with no stored row gets 404. Controller builds one controller per user by putting
 * that user's id claim on the HTTP context.
 */
using System.Security.Claims;
using Autofac;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Client.Api.IssuesManagementMode;
using TaskManager.Common.ReadModel;
using TaskManager.Identity;
using TaskManager.ReadModel.IssuesManagementModes.Dto;
using TaskManager.ReadModel.IssuesManagementModes.Views;
using TaskManager.Tests.Schema;
using Xunit;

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

        // Only u1 has a row in the database, so u2 has no mode.
        Assert.IsType<NotFoundResult>(await Controller(readModel, "u2").Get());
    }

    private static IssuesManagementModeController Controller(IReadModel readModel, string userId)
    {
        var identity = new ClaimsIdentity([new Claim(TaskManagerClaims.UserId, userId)], "test");
        // The first dependency is null, so these assertions pass only if Get does not use it.
        return new IssuesManagementModeController(null!, readModel)
        {
            ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(identity) } }
        };
    }
}
