/*
 * Connects to the program's state hub, creates an issue and waits up to 15 seconds for a
 * StateChanged message.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// The SignalR notification hubs the running program maps.
/// </summary>
public class HubsTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task StateHub_AfterAnIssueIsCreated_SendsStateChanged()
    {
        await using var hub = new HubConnectionBuilder().WithUrl(new Uri(program.Http.BaseAddress!, "notifications/state")).Build();
        // Continuations run asynchronously, so code that awaits the task does not run on the
        // SignalR callback that completes it.
        var stateChanged = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        hub.On("StateChanged", () => stateChanged.TrySetResult());
        await hub.StartAsync();

        (await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("issues"), new { title = "Say it on the hub" })).Dispose();

        // WaitAsync throws a TimeoutException if the message never arrives.
        await stateChanged.Task.WaitAsync(TimeSpan.FromSeconds(15));
    }
}
