/*
 * Drives the running local API program over HTTP to check two behaviours, with both tests sharing
 * one signed-in fixture and its client, user and central server. First, a posted command answers
 * 202 Accepted with a Location pointing at a job, and polling that job reaches the status
 * Completed. Second, after a suspend and then a resume are sent to the power-events route, a newly
 * created issue still reaches the central server's event store.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// The jobs a command is accepted as, and the power events the system reports, through the
/// running program.
/// </summary>
public class JobsAndPowerEventsTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task Job_OfAnAcceptedCommand_IsCompletedOnceItRan()
    {
        using var created = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("issues"), new { title = "A job" });
        Assert.Equal(HttpStatusCode.Accepted, created.StatusCode);
        // The Location header is relative, so OriginalString keeps it as a jobs/ path that the
        // fixture's Until can poll as it stands.
        var job = created.Headers.Location!.OriginalString;
        Assert.StartsWith("jobs/", job);

        var status = await program.Until(job, j => (string?)j["status"] == "Completed");

        Assert.Equal("Completed", (string?)status!["status"]);
    }

    [Fact]
    public async Task PowerEvents_SuspendThenResume_ResetTheServerMonitorsAndChangesStillReachTheCentralServer()
    {
        // Each power event must be accepted on its own, with suspend always sent before resume.
        foreach (var powerEvent in new[] { "suspend", "resume" })
        {
            using var sent = await program.Http.PutAsJsonAsync("power-events", new { @event = powerEvent });
            Assert.Equal(HttpStatusCode.Accepted, sent.StatusCode);
        }

        var issueId = await program.PostForId("issues", new { title = "Written after the sleep" });

        // The resume drops the server monitors; the push waits until they see the server again.
        var store = program.Central.Services.GetRequiredService<global::CentralServer.EventStreamsStore>();
        var deadline = DateTime.UtcNow.AddSeconds(20);
        // Polls the central store every 100 ms for up to 20 s. The property pattern fails while
        // Range gives null or an empty event list, so the loop ends on the first stored event or
        // at the deadline.
        while (store.Range(program.UserId, issueId, 0, int.MaxValue) is not { Events.Count: > 0 } && DateTime.UtcNow < deadline)
        {
            await Task.Delay(100);
        }

        Assert.Contains("Written after the sleep", store.Range(program.UserId, issueId, 0, int.MaxValue)?.Events.FirstOrDefault()?.Data);
    }
}
