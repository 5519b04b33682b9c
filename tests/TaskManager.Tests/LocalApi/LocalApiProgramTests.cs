/*
 * Runs the built local API as child processes and checks how it starts: the health check with no
 * profile, the single-instance lock, rebuilding and quitting, a failed database update, signing in
 * and creating an issue, and rebuilding views. Tests that need a sign-in first host a central
 * server in-process on a port the OS picks, then pass its URL to the program as settings. Each
 * test instance owns a temp application data folder and the processes it started. Dispose kills
 * any process still running, waits for it to exit, then deletes the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// Starts the local API program itself (the built TaskManager.Local.Api.dll, its appsettings.json
/// beside it) in its own process on a free 127.0.0.1 port, with its application data in a temp
/// folder.
/// </summary>
public class LocalApiProgramTests : IDisposable
{
    private readonly string _appData = Directory.CreateTempSubdirectory().FullName;
    private readonly List<Process> _processes = new();

    public void Dispose()
    {
        foreach (var process in _processes)
        {
            if (!process.HasExited)
            {
                // The whole tree is killed, and the wait lets the process release its files before
                // the folder is deleted below.
                process.Kill(entireProcessTree: true);
                process.WaitForExit();
            }

            process.Dispose();
        }

        Directory.Delete(_appData, true);
    }

    private static int FreePort() => SignedInProgram.FreePort();

    private static Task<HttpResponseMessage> GetWhenListening(Process process, string url) => SignedInProgram.GetWhenListening(process, url);

    private Process Start(params string[] args)
    {
        // Every started process is recorded, so Dispose stops it even when an assertion fails
        // partway through a test.
        var process = SignedInProgram.Start(_appData, args);
        _processes.Add(process);
        return process;
    }

    [Fact]
    public async Task Start_ListensAndAnswersHealthCheck_WithNoSignedInProfileAsUnavailable()
    {
        var port = FreePort();
        var program = Start("--urls", $"http://127.0.0.1:{port}");

        using var response = await GetWhenListening(program, $"http://127.0.0.1:{port}/health/check");

        // The health check answers 503 while no profile is signed in, yet the profiles database is
        // already created at startup.
        Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
        Assert.True(File.Exists(Path.Combine(_appData, "local", "profiles.db")));
    }

    [Fact]
    public async Task SecondInstance_ExitsWhileTheFirstHoldsTheLock()
    {
        var port = FreePort();
        var first = Start("--urls", $"http://127.0.0.1:{port}");
        // The response is awaited only to know the first instance is listening, and it is disposed
        // at once.
        using (await GetWhenListening(first, $"http://127.0.0.1:{port}/health/check"))
        {
        }

        var second = Start("--urls", $"http://127.0.0.1:{FreePort()}");
        // Standard error is read to its end before waiting for exit, so a full pipe cannot block
        // the child process.
        var error = await second.StandardError.ReadToEndAsync();
        await second.WaitForExitAsync();

        // The exit code is read as a signed byte, so an exit status truncated to 8 bits (254) and
        // a plain -2 both compare as -2.
        Assert.Equal(-2, (sbyte)second.ExitCode);
        Assert.Contains("Another instance is already running", error);
    }

    [Fact]
    public async Task RebuildAndQuit_PreparesTheDatabasesAndExitsWithZero()
    {
        var program = Start("--rebuildAndQuit");
        await program.StandardOutput.ReadToEndAsync();
        await program.WaitForExitAsync();

        Assert.Equal(0, program.ExitCode);
        Assert.True(File.Exists(Path.Combine(_appData, "local", "profiles.db")));
    }

    [Fact]
    public async Task Update_WithADamagedPreparedDatabase_FailsAndKeepsTheLiveDatabasesJournal()
    {
        // Port 0 lets the OS choose a free port; the address actually bound is read back from Urls
        // after StartAsync.
        await using var central = global::CentralServer.CentralServerApp.Create(["--urls", "http://127.0.0.1:0", "--storage_path", Path.Combine(_appData, "central")]);
        await central.StartAsync();
        var api = $"http://127.0.0.1:{FreePort()}";
        var program = Start(["--urls", api, .. SignedInProgram.RemoteSettings(central.Urls.Single())]);
        using (await GetWhenListening(program, $"{api}/health/check"))
        {
        }

        using var http = new HttpClient();
        (await http.PostAsJsonAsync($"{api}/accounts/login", new { userName = "alice@example.com", password = "pw", timeZone = "UTC" })).Dispose();
        // The program is killed so it holds no database files while they are edited below.
        program.Kill(entireProcessTree: true);
        await program.WaitForExitAsync();

        // The databases of the previous version, a journal left by a crash, and a damaged prepared copy.
        using (var profiles = new SqliteConnection($"Data Source={Path.Combine(_appData, "local", "profiles.db")};Pooling=false"))
        {
            profiles.Open();
            using var command = profiles.CreateCommand();
            command.CommandText = "UPDATE application_schema SET Version = '9.34'";
            command.ExecuteNonQuery();
        }

        // Single requires the sign-in to have created exactly one profile database; its folder is
        // where the journal and the prepared copy are written.
        var profile = Path.GetDirectoryName(Directory.GetFiles(Path.Combine(_appData, "local", "profiles"), "local.db", SearchOption.AllDirectories).Single())!;
        var version = AssemblyName.GetAssemblyName(Path.Combine(AppContext.BaseDirectory, "TaskManager.Local.Api.dll")).Version!;
        File.WriteAllText(Path.Combine(profile, "local.db-journal"), "journal");
        File.WriteAllText(Path.Combine(profile, $"local_{version.ToString().Replace('.', '_')}.db"), "damaged");

        var updated = Start("--environment", "Production");
        var error = await updated.StandardError.ReadToEndAsync();
        await updated.WaitForExitAsync();

        Assert.Contains("Cannot rollover users db", error);
        // The failed update must leave the live database's journal in place.
        Assert.True(File.Exists(Path.Combine(profile, "local.db-journal")));
    }

    [Fact]
    public async Task SignIn_ThenCreatedIssueIsReadBackAndListed()
    {
        await using var central = global::CentralServer.CentralServerApp.Create(["--urls", "http://127.0.0.1:0", "--storage_path", Path.Combine(_appData, "central")]);
        await central.StartAsync();
        var remote = central.Urls.Single();
        var api = $"http://127.0.0.1:{FreePort()}";
        var program = Start(["--urls", api, .. SignedInProgram.RemoteSettings(remote)]);
        using (await GetWhenListening(program, $"{api}/health/check"))
        {
        }

        using var http = new HttpClient();
        using var login = await http.PostAsJsonAsync($"{api}/accounts/login", new { userName = "alice@example.com", password = "pw", timeZone = "UTC" });
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        // The bearer token from the sign-in answer is set on the client, so every later request is
        // authorised.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)JObject.Parse(await login.Content.ReadAsStringAsync())["access_token"]!);

        using var created = await http.PostAsJsonAsync($"{api}/issues?api-version=14.0", new { title = "Buy milk" });
        Assert.Equal(HttpStatusCode.Accepted, created.StatusCode);
        var id = (string)JObject.Parse(await created.Content.ReadAsStringAsync())["id"]!;

        // The create command is accepted and then executed, so the issue shows up shortly after.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        HttpResponseMessage read;
        // Each 404 answer is disposed before the next try; after up to 10 seconds, the last answer
        // stays in read and is disposed by the using block below.
        while ((read = await http.GetAsync($"{api}/issues/{id}?api-version=14.0")).StatusCode == HttpStatusCode.NotFound && DateTime.UtcNow < deadline)
        {
            read.Dispose();
            await Task.Delay(100);
        }

        using (read)
        {
            Assert.Equal(HttpStatusCode.OK, read.StatusCode);
            Assert.Equal("Buy milk", (string)JObject.Parse(await read.Content.ReadAsStringAsync())["data"]!["title"]!);
        }

        var lists = JObject.Parse(await http.GetStringAsync($"{api}/issues/active?api-version=14.0"));
        // The active lists answer is an object keyed by list name, and the new issue must appear
        // under MyIssues.
        Assert.Contains(lists["MyIssues"]!, listed => (string)listed["data"]!["id"]! == id);
    }

    [Fact]
    public async Task RebuildViews_WithASignedInProfile_ReplaysTheViewsAndStarts()
    {
        await using var central = global::CentralServer.CentralServerApp.Create(["--urls", "http://127.0.0.1:0", "--storage_path", Path.Combine(_appData, "central")]);
        await central.StartAsync();
        var remote = central.Urls.Single();
        // The sign-in service, file storage and remote events stream addresses all point at the
        // central server; the same array is passed again on the restart below.
        string[] settings = [$"--auth_api:base_address={remote}", $"--files_storage:base_address={remote}", $"--events_stream:remote:base_address={remote}"];
        var api = $"http://127.0.0.1:{FreePort()}";
        var program = Start(["--urls", api, .. settings]);
        using (await GetWhenListening(program, $"{api}/health/check"))
        {
        }

        using var http = new HttpClient();
        using var login = await http.PostAsJsonAsync($"{api}/accounts/login", new { userName = "alice@example.com", password = "pw", timeZone = "UTC" });
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)JObject.Parse(await login.Content.ReadAsStringAsync())["access_token"]!);
        (await http.PostAsJsonAsync($"{api}/collaborators?api-version=14.0", new { userId = "1234567", displayName = "Bob", originalDisplayName = "Bob", email = "bob@example.com" })).Dispose();
        var deadline = DateTime.UtcNow.AddSeconds(10);
        // Polls until the collaborators view holds the new id, so the views are filled before the
        // program is killed.
        while (!(await http.GetStringAsync($"{api}/collaborators?api-version=14.0")).Contains("1234567") && DateTime.UtcNow < deadline)
        {
            await Task.Delay(100);
        }

        program.Kill(entireProcessTree: true);
        await program.WaitForExitAsync();

        // The views already hold the collaborators, so the rebuild must empty them before the replay.
        var rebuilt = Start(["--urls", api, .. settings, "--rebuildViews"]);
        using (await GetWhenListening(rebuilt, $"{api}/health/check"))
        {
        }

        // The program is still running after the rebuild, and the replayed views hold the
        // collaborator again.
        Assert.False(rebuilt.HasExited);
        Assert.Contains("1234567", await http.GetStringAsync($"{api}/collaborators?api-version=14.0"));
    }
}
