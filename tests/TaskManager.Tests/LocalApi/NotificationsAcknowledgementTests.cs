/*
 * Checks that notifications meant for the signed-in user reach the local API and can then be
 * acknowledged or dismissed there. Each test either creates what a notification refers to (a
 * virtual user, or an issue whose reminder is due now) or pushes a stream straight into the
 * central server. It then polls until the local API knows the notification, acts through a PUT or
 * DELETE route, and checks the result in the user's SQLite database through SeenAt or in the
 * persistent-notifications list. The reminder test also listens on the balloon SignalR hub to see
 * the balloon appear and then stop being sent.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// Notifications that reach the signed-in user through the central server's event stream (pushed
/// to the stand-in, which announces them so the local API pulls them), then acknowledged or
/// dismissed through the local API.
/// </summary>
public class NotificationsAcknowledgementTests : IClassFixture<SignedInProgram>
{
    private readonly SignedInProgram _program;

    public NotificationsAcknowledgementTests(SignedInProgram program)
    {
        _program = program;
    }

    [Fact]
    public async Task AcknowledgeConvertedCollaboratorNotification_ThenSeenAtIsSaved()
    {
        using var created = await _program.Http.PostAsJsonAsync(SignedInProgram.Versioned("users/virtual"),
            new { displayName = "Bob", email = "bob@example.com" });
        created.EnsureSuccessStatusCode();
        var collaboratorId = (string)JObject.Parse(await created.Content.ReadAsStringAsync())["collaboratorId"]!;
        // The pushed notification's id is the collaborator id with a fixed suffix, while the
        // acknowledge route below is addressed by the collaborator id alone.
        var notificationId = collaboratorId + ":ccn";
        await _program.PushStream("CollaboratorConvertedNotifications", notificationId, ("Notifications.CollaboratorConvertedNotificationCreated.v2",
            new { Id = notificationId, OwnerUserId = _program.UserId, CollaboratorId = collaboratorId }));

        // 404 until the pulled notification is projected.
        var acknowledge = SignedInProgram.Versioned($"collaborators/converted/notifications/{collaboratorId}/acknowledge");
        // Retries the PUT every 200 ms while it answers 404, for up to 30 s. Any other status, or
        // passing the deadline, ends the loop, and the last status seen is the one asserted.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        HttpStatusCode status;
        while (true)
        {
            using (var response = await _program.Http.PutAsync(acknowledge, null))
            {
                status = response.StatusCode;
            }

            if (status != HttpStatusCode.NotFound || DateTime.UtcNow > deadline)
            {
                break;
            }

            await Task.Delay(200);
        }

        Assert.Equal(HttpStatusCode.NoContent, status);
        // SeenAt passes this check only when a text value is stored in the row. A NULL column
        // comes back as DBNull and a missing row as null.
        Assert.IsType<string>(await SeenAt("view_collaborator_converted_notifications", "CollaboratorId", collaboratorId));
    }

    [Fact]
    public async Task AcknowledgeIssueReminderNotification_ThenSeenAtIsSavedAndTheBalloonIsNoLongerSent()
    {
        // The hub connection carries the same bearer header as the fixture's HTTP client, so it is
        // opened as the signed-in user.
        await using var hub = new HubConnectionBuilder().WithUrl(new Uri(_program.Http.BaseAddress!, "notifications/balloon"),
            options => options.Headers["Authorization"] = _program.Http.DefaultRequestHeaders.Authorization!.ToString()).Build();
        // The hub handler reads these locals, and it is registered before the issue exists.
        string? issueId = null;
        var acknowledged = false;
        // RunContinuationsAsynchronously keeps the awaiting test code from running inline on the
        // hub callback that sets the result.
        var shown = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var gone = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // A balloon whose dataId equals the issue id marks it shown. Once acknowledged is set, any
        // other message, such as a non-object payload or another balloon, marks the balloon gone.
        hub.On<JsonElement>("NotificationChanged", balloon =>
        {
            if (balloon.ValueKind == JsonValueKind.Object && balloon.GetProperty("dataId").GetString() == issueId)
                shown.TrySetResult();
            else if (acknowledged)
                gone.TrySetResult();
        });
        // The hub starts before the issue is created, so no NotificationChanged message about it
        // can be missed.
        await hub.StartAsync();
        issueId = await _program.PostForId("issues", new { title = "Remind me now", remindDate = DateTime.UtcNow });

        // The program activates due reminders every 30 s and re-sends the shown balloon every 10 s.
        // The user acknowledges a few seconds after the balloon shows, as one who has read it.
        await shown.Task.WaitAsync(TimeSpan.FromSeconds(60));
        await Task.Delay(TimeSpan.FromSeconds(5));
        // The flag is set before the PUT, so a message that arrives after the acknowledgement can
        // complete gone.
        acknowledged = true;
        using var response = await _program.Http.PutAsync(SignedInProgram.Versioned($"issues/reminders/notifications/{issueId}/acknowledge"), null);

        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        Assert.IsType<string>(await SeenAt("view_issue_reminder_notifications", "IssueId", issueId));
        // A 15 s wait spans more than one re-send interval, so the balloon still being re-sent
        // would show up here as a non-matching message that never arrives.
        await gone.Task.WaitAsync(TimeSpan.FromSeconds(15));
    }

    /// <summary>
    /// Opens the profile's local.db read-only under the fixture's app data and returns the SeenAt
    /// of the row whose id column equals id, with the id bound as $id.
    /// </summary>
    private async Task<object?> SeenAt(string view, string idColumn, string id)
    {
        await using var db = new SqliteConnection(
            $"Data Source={Path.Combine(_program.AppData, "local", "profiles", _program.UserId, "local.db")};Mode=ReadOnly");
        await db.OpenAsync();
        await using var query = db.CreateCommand();
        query.CommandText = $"SELECT SeenAt FROM {view} WHERE {idColumn} = $id";
        query.Parameters.AddWithValue("$id", id);
        return await query.ExecuteScalarAsync();
    }

    [Fact]
    public async Task DismissPersistentNotification_ThenItLeavesTheList()
    {
        // The notification uses a fixed id, and the list entry is later matched on exactly this
        // id.
        var notificationId = "900000000000000001:un:became-pro-team-member";
        await _program.PushStream("UserNotifications", notificationId, ("UserNotifications.UserNotificationCreated.v1",
            new { Id = notificationId, NotificationType = "UserBecameProTeamMember", UserId = _program.UserId, Data = (object?)null }));
        // A local predicate shared by both polls: it is true when any list item carries this
        // notification id.
        bool Listed(JToken list) => list.Any(n => (string?)n["notificationId"] == notificationId);
        // Waits up to 30 s for the pulled notification to be listed. Until returns the last answer
        // even on timeout, so the assert is what reports a failure.
        Assert.True(Listed((await _program.Until("persistent-notifications", Listed, 30))!));

        using var dismissed = await _program.Http.DeleteAsync(SignedInProgram.Versioned($"persistent-notifications/{notificationId}"));

        // 202 Accepted means the dismissal runs in the background, so the list is polled with
        // Until's default 15 s until the entry is gone.
        Assert.Equal(HttpStatusCode.Accepted, dismissed.StatusCode);
        Assert.False(Listed((await _program.Until("persistent-notifications", list => !Listed(list)))!));
    }
}
