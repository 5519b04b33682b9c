/*
 * Checks that the inbox controller turns dismissed inbox item ids into DismissIssueNotifications
 * commands, one per issue, using notification views written into a migrated user database.
 * SentCommands records the commands in place of a bus, and the caller is user u1 through a claim
 * on the HTTP context. The test covers both the batch endpoint and the per-comment endpoint.
 */
using System.Security.Claims;
using Autofac;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.IssueNotifications;
using TaskManager.Client.Api.Inbox;
using TaskManager.Client.Api.Inbox.Models;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;
using TaskManager.ReadModel.Inbox;
using TaskManager.Tests.Schema;
using Xunit;

namespace TaskManager.Tests.ClientApi;

public class InboxNotificationsControllerTests
{
    [Fact]
    public async Task DismissingInboxItems_DismissesTheirNotifications_IssueByIssue()
    {
        using var db = new MigratedUserDatabase();
        // n1 and n2 share inbox item iar:i1, so one dismissed item stands for two notifications;
        // n4 is never dismissed and must not show up in any command.
        db.Write(
            Notification("n1", "i1", "iar:i1"),
            Notification("n2", "i1", "iar:i1"),
            Notification("n3", "i2", "icr:c7"),
            Notification("n4", "i3", "iar:i3"));

        var readModel = db.Container.Resolve<IReadModel>();
        var commands = new SentCommands();
        var controller = new InboxNotificationsController(commands, readModel)
        {
            ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(TaskManagerClaims.UserId, "u1")], "test")) } }
        };

        // No view has inbox item "unknown", and exactly two commands come out of this call (i1,
        // then i2), so an unmatched id adds nothing and the call is still Accepted.
        Assert.IsType<AcceptedResult>(await controller.DismissNotifications(new DismissNotificationsModel { Ids = ["iar:i1", "icr:c7", "unknown"] }));
        await controller.DismissCommentReceived("i2", "c7");
        // No view carries comment c8; the three commands counted below are two from the batch and
        // one from c7, so this call sends none.
        await controller.DismissCommentReceived("i2", "c8");

        var sent = commands.Sent.Cast<DismissIssueNotifications>().ToList();
        Assert.Equal(["i1", "i2", "i2"], sent.Select(x => x.IssueId.Value));
        // The order of notification ids inside one command is not relied on, hence the sort before
        // comparing.
        Assert.Equal(["n1", "n2"], sent[0].NotificationsIds.Select(x => x.Value).Order());
        Assert.Equal(["n3"], sent[1].NotificationsIds.Select(x => x.Value));
        Assert.Equal(["n3"], sent[2].NotificationsIds.Select(x => x.Value));
        Assert.All(sent, x => Assert.Equal("u1", x.UserId.Value));
    }

    /// <summary>
    /// Every view belongs to u1 with the same category, subcategory and date; only the view id,
    /// issue and inbox item differ.
    /// </summary>
    private static InboxItemVNextView Notification(string id, string issueId, string inboxItemId) => new()
    {
        ViewId = id, IssueId = issueId, InboxItemId = inboxItemId, OwnerUserId = "u1", Category = "Issue",
        Subcategory = "Assign", CreatedAt = new DateTime(2026, 1, 1)
    };
}
