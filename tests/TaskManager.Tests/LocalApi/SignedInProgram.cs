using System.Diagnostics;
using Microsoft.AspNetCore.Builder;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// Class fixture: starts the central server stand-in and the local API program (the built
/// TaskManager.Local.Api.dll in its own process, application data in a temp folder) once for a test
/// class, signs a user in, and hands the tests an <see cref="HttpClient"/> carrying the user's token.
/// </summary>
public sealed class SignedInProgram : IAsyncLifetime
{
    public const string ApiVersion = "api-version=14.0";

    public string AppData { get; } = Directory.CreateTempSubdirectory().FullName;
    public WebApplication Central { get; private set; } = null!;
    public string Remote { get; private set; } = null!;
    public string Api { get; private set; } = null!;
    public Process Program { get; private set; } = null!;
    public HttpClient Http { get; private set; } = null!;
    public string UserId { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        Central = global::CentralServer.CentralServerApp.Create(["--urls", "http://127.0.0.1:0", "--storage_path", Path.Combine(AppData, "central")]);
        await Central.StartAsync();
        Remote = Central.Urls.Single();
        Api = $"http://127.0.0.1:{FreePort()}";
        await StartProgram();

        Http = new HttpClient { BaseAddress = new Uri(Api) };
        using var login = await Http.PostAsJsonAsync("accounts/login", new { userName = "alice@example.com", password = "pw", timeZone = "UTC" });
        login.EnsureSuccessStatusCode();
        var auth = JObject.Parse(await login.Content.ReadAsStringAsync());
        Http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)auth["access_token"]!);
        UserId = (string)(await GetJson("users/current"))["userId"]!;
    }

    public async Task DisposeAsync()
    {
        Http?.Dispose();
        if (Program is { HasExited: false })
        {
            Program.Kill(entireProcessTree: true);
            await Program.WaitForExitAsync();
        }

        Program?.Dispose();
        if (Central != null)
        {
            await Central.DisposeAsync();
        }

        try
        {
            Directory.Delete(AppData, true);
        }
        catch (IOException)
        {
        }
    }

    /// <summary>
    /// Stops the program and starts it again on the same folder and address, with <paramref name="args"/>
    /// added; the fixture stops the new copy.
    /// </summary>
    public async Task Restart(params string[] args)
    {
        Program.Kill(entireProcessTree: true);
        await Program.WaitForExitAsync();
        Program.Dispose();
        await StartProgram(args);
    }

    private async Task StartProgram(params string[] args)
    {
        Program = Start(AppData, [.. args, "--urls", Api, .. RemoteSettings(Remote)]);
        using (await GetWhenListening(Program, $"{Api}/health/check"))
        {
        }
    }

    /// <summary>The settings that point every remote client of the local API at the stand-in.</summary>
    public static string[] RemoteSettings(string remote) =>
    [
        $"--auth_api:base_address={remote}", $"--files_storage:base_address={remote}",
        $"--events_stream:remote:base_address={remote}", $"--statistics:remote:base_address={remote}",
        $"--users_removal:base_address={remote}", $"--maintenance_requests:remote:base_address={remote}",
    ];

    public static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>Starts the local API program with its application data under <paramref name="appData"/>.</summary>
    public static Process Start(string appData, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "TaskManager.Local.Api.dll"));
        info.ArgumentList.Add($"--application:app_data_directory_name={appData}");
        foreach (var arg in args)
        {
            info.ArgumentList.Add(arg);
        }

        info.Environment["ASPNETCORE_ENVIRONMENT"] = "Development";
        return System.Diagnostics.Process.Start(info)!;
    }

    public static async Task<HttpResponseMessage> GetWhenListening(Process process, string url)
    {
        using var http = new HttpClient();
        var deadline = DateTime.UtcNow.AddMinutes(2);
        while (true)
        {
            try
            {
                return await http.GetAsync(url);
            }
            catch (HttpRequestException) when (DateTime.UtcNow < deadline && !process.HasExited)
            {
                await Task.Delay(250);
            }
        }
    }

    /// <summary>Adds the API version to a relative path.</summary>
    public static string Versioned(string path) => path + (path.Contains('?') ? "&" : "?") + ApiVersion;

    /// <summary>Posts <paramref name="body"/> as JSON to <paramref name="path"/> and returns the answer's id.</summary>
    public async Task<string> PostForId(string path, object body)
    {
        using var response = await Http.PostAsJsonAsync(Versioned(path), body);
        response.EnsureSuccessStatusCode();
        return (string)JObject.Parse(await response.Content.ReadAsStringAsync())["id"]!;
    }

    /// <summary>
    /// Puts a new stream of <paramref name="events"/> into the user's streams on the stand-in, as the
    /// central server would hold it; the stand-in then tells the local API that events were accepted.
    /// </summary>
    public async Task PushStream(string streamName, string streamId, params (string Type, object Data)[] events)
    {
        var pushedEvents = new JArray(events.Select((pushedEvent, index) =>
        {
            var eventData = JObject.FromObject(pushedEvent.Data);
            eventData["OccuredAt"] = DateTime.UtcNow;
            eventData["EventId"] = (1L << 32) + index;
            eventData["CorrelationId"] = "1:0@central";
            return new JObject { ["Type"] = pushedEvent.Type, ["Data"] = eventData };
        }));
        using var central = new HttpClient { BaseAddress = new Uri(Remote) };
        central.DefaultRequestHeaders.Authorization = Http.DefaultRequestHeaders.Authorization;
        using var content = new StringContent(new JArray(new JObject
        {
            ["StreamName"] = streamName,
            ["Value"] = new JObject
            {
                ["StreamId"] = streamId, ["TypeDiscriminator"] = streamName, ["UnmutatedVersion"] = 0, ["MutatedVersion"] = 1,
                ["Events"] = pushedEvents,
            },
        }).ToString(), System.Text.Encoding.UTF8, "application/json");
        using var pushed = await central.PutAsync("streams", content);
        pushed.EnsureSuccessStatusCode();
    }

    public async Task<JToken> GetJson(string path) => JToken.Parse(await Http.GetStringAsync(Versioned(path)));

    /// <summary>
    /// Commands are accepted and then run in the background: reads <paramref name="path"/> (or posts
    /// <paramref name="body"/> to it) until <paramref name="done"/> holds (a 404 counts as not yet),
    /// and returns the last answer.
    /// </summary>
    public async Task<JToken?> Until(string path, Func<JToken, bool> done, int seconds = 15, object? body = null)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        JToken? last = null;
        while (true)
        {
            using var response = body == null ? await Http.GetAsync(Versioned(path)) : await Http.PostAsJsonAsync(Versioned(path), body);
            if (response.StatusCode != HttpStatusCode.NotFound)
            {
                response.EnsureSuccessStatusCode();
                var text = await response.Content.ReadAsStringAsync();
                last = string.IsNullOrEmpty(text) ? JValue.CreateNull() : JToken.Parse(text);
                if (done(last))
                {
                    return last;
                }
            }

            if (DateTime.UtcNow > deadline)
            {
                return last;
            }

            await Task.Delay(100);
        }
    }
}
