using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// Starts the local API program itself (010's built TaskManager.Local.Api.dll, its appsettings.json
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
                process.Kill(entireProcessTree: true);
                process.WaitForExit();
            }

            process.Dispose();
        }

        Directory.Delete(_appData, true);
    }

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private Process Start(params string[] args)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "TaskManager.Local.Api.dll"));
        info.ArgumentList.Add($"--application:app_data_directory_name={_appData}");
        foreach (var arg in args)
        {
            info.ArgumentList.Add(arg);
        }

        info.Environment["ASPNETCORE_ENVIRONMENT"] = "Development";
        var process = Process.Start(info)!;
        _processes.Add(process);
        return process;
    }

    private static async Task<HttpResponseMessage> GetWhenListening(Process process, string url)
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

    [Fact]
    public async Task Start_ListensAndAnswersHealthCheck_WithNoSignedInProfileAsUnavailable()
    {
        var port = FreePort();
        var program = Start("--urls", $"http://127.0.0.1:{port}");

        using var response = await GetWhenListening(program, $"http://127.0.0.1:{port}/health/check");

        Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
        Assert.True(File.Exists(Path.Combine(_appData, "local", "profiles.db")));
    }

    [Fact]
    public async Task SecondInstance_ExitsWhileTheFirstHoldsTheLock()
    {
        var port = FreePort();
        var first = Start("--urls", $"http://127.0.0.1:{port}");
        using (await GetWhenListening(first, $"http://127.0.0.1:{port}/health/check"))
        {
        }

        var second = Start("--urls", $"http://127.0.0.1:{FreePort()}");
        var error = await second.StandardError.ReadToEndAsync();
        await second.WaitForExitAsync();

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
}
