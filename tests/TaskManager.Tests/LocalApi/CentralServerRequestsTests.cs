using System.Net.Http.Json;
using CentralServer;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// What the central server asks of or finishes for the signed-in user: a management mode change it
/// confirms, and a logs package it requests.
/// </summary>
public class CentralServerRequestsTests : IClassFixture<SignedInProgram>
{
    private readonly SignedInProgram _program;

    public CentralServerRequestsTests(SignedInProgram program)
    {
        _program = program;
    }

    [Fact]
    public async Task ManagementModeChange_IsFinishedByTheServer_ThenModeReadsAdvanced()
    {
        using var requested = await _program.Http.PutAsJsonAsync(SignedInProgram.Versioned("issues-management-mode"), new { mode = "Advanced" });
        requested.EnsureSuccessStatusCode();

        var mode = await _program.Until("issues-management-mode", m => (string?)m["currentManagementMode"] == "Advanced", 30);

        Assert.Equal("Advanced", (string?)mode!["currentManagementMode"]);
        Assert.False((bool)mode["isManagementModeChangePending"]!);
    }

    [Fact]
    public async Task LogsRequestQueuedOnTheServer_ThenPackageIsUploadedAndReportedCompleted()
    {
        using var central = new HttpClient { BaseAddress = new Uri(_program.Remote) };
        (await central.PostAsync($"users/{_program.UserId}/logs/requests", null)).EnsureSuccessStatusCode();

        // The program looks for requests at its start (then every five minutes), so it is restarted
        // on the same profile and address.
        await _program.Restart();

        var request = _program.Central.Services.GetRequiredService<Records>().RemoteRequests(_program.UserId, "logs").Single();
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (!request.Completed && DateTime.UtcNow < deadline)
        {
            await Task.Delay(200);
        }

        Assert.True(request.Acknowledged);
        Assert.True(request.Completed);
        Assert.True(_program.Central.Services.GetRequiredService<FilesStore>().Exists("logs", request.PackageName));
    }
}
