/*
 * Sets a remind date one minute in the past on a new issue. It then waits for the background
 * reminder service to add an IssueReminderActivatedActivity to the issue's activity stream.
 */
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// The background services the running program hosts.
/// </summary>
public class HostedServicesTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task RemindersActivation_ActivatesAReminderThatIsDue()
    {
        // The issue must exist before its remind date can be set.
        var issueId = await program.PostForId("issues", new { title = "Remind me" });
        await program.Until($"issues/{issueId}", issue => issue.Type == JTokenType.Object);

        (await program.Http.PutAsJsonAsync(SignedInProgram.Versioned($"issues/{issueId}/remindDate"), new { remindDate = DateTime.UtcNow.AddMinutes(-1) })).Dispose();

        // The service looks for due reminders every 30 seconds.
        var issue = await program.Until($"issues/{issueId}", i => i["data"]!["activityStream"]!.Any(IsReminderActivated), 45);
        Assert.Contains(issue!["data"]!["activityStream"]!, IsReminderActivated);
    }

    /// <summary>
    /// Matches an activity stream entry by its activityType string.
    /// </summary>
    private static bool IsReminderActivated(JToken activity) => (string?)activity["activityType"] == "IssueReminderActivatedActivity";
}
