using System.Diagnostics;
using System.Net.Http.Json;
using CentralServer;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// What the central server asks of or finishes for the signed-in user: a management mode change it
/// confirms, and a logs package it requests.
/// </summary>
public class CentralServerRequestsTests : IClassFixture<SignedInProgram>, IClassFixture<CentralServerRequestsTests.Restarts>
{
    private readonly SignedInProgram _program;
    private readonly Restarts _restarts;

    public CentralServerRequestsTests(SignedInProgram program, Restarts restarts)
    {
        _program = program;
        _restarts = restarts;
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
        _program.Program.Kill(entireProcessTree: true);
        await _program.Program.WaitForExitAsync();
        var restarted = SignedInProgram.Start(_program.AppData, ["--urls", _program.Api, .. SignedInProgram.RemoteSettings(_program.Remote)]);
        _restarts.Programs.Add(restarted);
        using (await SignedInProgram.GetWhenListening(restarted, $"{_program.Api}/health/check"))
        {
        }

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

    /// <summary>The local API copies a test starts in place of the fixture's program, stopped after the class.</summary>
    public sealed class Restarts : IDisposable
    {
        public List<Process> Programs { get; } = new();

        public void Dispose()
        {
            foreach (var program in Programs)
            {
                if (!program.HasExited)
                {
                    program.Kill(entireProcessTree: true);
                    program.WaitForExit();
                }

                program.Dispose();
            }
        }
    }
}
