using System.Net;
using System.Net.Http.Json;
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
        var notificationId = collaboratorId + ":ccn";
        await PushStream("CollaboratorConvertedNotifications", notificationId, "Notifications.CollaboratorConvertedNotificationCreated.v2",
            new { Id = notificationId, OwnerUserId = _program.UserId, CollaboratorId = collaboratorId });

        // 404 until the pulled notification is projected.
        var acknowledge = SignedInProgram.Versioned($"collaborators/converted/notifications/{collaboratorId}/acknowledge");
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
        await using var db = new SqliteConnection(
            $"Data Source={Path.Combine(_program.AppData, "local", "profiles", _program.UserId, "local.db")};Mode=ReadOnly");
        await db.OpenAsync();
        await using var query = db.CreateCommand();
        query.CommandText = "SELECT SeenAt FROM view_collaborator_converted_notifications WHERE CollaboratorId = $collaboratorId";
        query.Parameters.AddWithValue("$collaboratorId", collaboratorId);
        Assert.IsType<string>(await query.ExecuteScalarAsync());
    }

    [Fact]
    public async Task DismissPersistentNotification_ThenItLeavesTheList()
    {
        var notificationId = "900000000000000001:un:became-pro-team-member";
        await PushStream("UserNotifications", notificationId, "UserNotifications.UserNotificationCreated.v1",
            new { Id = notificationId, NotificationType = "UserBecameProTeamMember", UserId = _program.UserId, Data = (object?)null });
        bool Listed(JToken list) => list.Any(n => (string?)n["notificationId"] == notificationId);
        Assert.True(Listed((await _program.Until("persistent-notifications", Listed, 30))!));

        using var dismissed = await _program.Http.DeleteAsync(SignedInProgram.Versioned($"persistent-notifications/{notificationId}"));

        Assert.Equal(HttpStatusCode.Accepted, dismissed.StatusCode);
        Assert.False(Listed((await _program.Until("persistent-notifications", list => !Listed(list)))!));
    }

    /// <summary>
    /// Puts a one-event stream into the user's streams on the stand-in, as the central server would
    /// hold it; the stand-in then tells the local API that events were accepted.
    /// </summary>
    private async Task PushStream(string streamName, string streamId, string eventType, object data)
    {
        var eventData = JObject.FromObject(data);
        eventData["OccuredAt"] = DateTime.UtcNow;
        eventData["EventId"] = 1L << 32;
        eventData["CorrelationId"] = "1:0@central";
        using var central = new HttpClient { BaseAddress = new Uri(_program.Remote) };
        central.DefaultRequestHeaders.Authorization = _program.Http.DefaultRequestHeaders.Authorization;
        using var content = new StringContent(new JArray(new JObject
        {
            ["StreamName"] = streamName,
            ["Value"] = new JObject
            {
                ["StreamId"] = streamId, ["TypeDiscriminator"] = streamName, ["UnmutatedVersion"] = 0, ["MutatedVersion"] = 1,
                ["Events"] = new JArray(new JObject { ["Type"] = eventType, ["Data"] = eventData }),
            },
        }).ToString(), System.Text.Encoding.UTF8, "application/json");
        using var pushed = await central.PutAsync("streams", content);
        pushed.EnsureSuccessStatusCode();
    }
}
