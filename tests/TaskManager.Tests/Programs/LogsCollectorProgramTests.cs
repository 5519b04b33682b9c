/*
 * Runs the built logs collector as a separate dotnet process against a temp folder used as the
 * roaming folder and a central server started in the test process. It answers the collector's
 * console menu and checks the zip it uploads. Two instances are laid out with logs, databases,
 * indexes and an extra folder; the test picks PingAlpha. The stored package must then hold only
 * that instance's api.log plus its user's database and index files.
 */
using System.Diagnostics;
using System.IO.Compression;
using CentralServer;
using Xunit;

namespace TaskManager.Tests.Programs;

public class LogsCollectorProgramTests : IDisposable
{
    private readonly string _appData = Directory.CreateTempSubdirectory().FullName;

    private void AddFile(string relativePath)
    {
        var path = Path.Combine(_appData, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, relativePath);
    }

    [Fact]
    public async Task ChosenInstancesLogsDatabasesAndSearchIndexes_ReachTheCentralServerAsOneZip()
    {
        foreach (var (instance, user) in new[] { ("Ping", "u1"), ("PingAlpha", "u2") })
        {
            AddFile($"{instance}/local/logs/api.log");
            AddFile($"{instance}/local/logs/notes.txt");
            AddFile($"{instance}/local/profiles/{user}/local.db");
            AddFile($"{instance}/local/profiles/{user}/fulltext/issues/segments");
            // The files under unknown, and notes.txt beside api.log, are expected to stay out of
            // the package, as the entry list at the end shows.
            AddFile($"{instance}/unknown/logs/other.log");
        }

        await using var central = CentralServerApp.Create(["--urls", "http://127.0.0.1:0", "--storage_path", Path.Combine(_appData, "central")]);
        await central.StartAsync();
        var info = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "TaskManager.LogsCollector.App.dll")])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // The roaming application data folder is $XDG_CONFIG_HOME on Linux.
        info.Environment["XDG_CONFIG_HOME"] = _appData;
        // Double underscores map to the configuration section separator, so this sets the files
        // storage base address the collector uploads to.
        info.Environment["files_storage__base_address"] = central.Urls.Single();
        using var program = Process.Start(info)!;
        // Standard error is drained in the background so the child process never stalls on a full
        // pipe.
        _ = program.StandardError.ReadToEndAsync();

        // The menu lists the instances in the file system's order: "<number> - <name>".
        var choice = "";
        // Reads output lines until the one starting with "Select instance", keeping the number in
        // front of the PingAlpha entry. A null line also ends the loop, because null == false is
        // false, and choice then stays empty.
        for (var line = await program.StandardOutput.ReadLineAsync(); line?.StartsWith("Select instance") == false; line = await program.StandardOutput.ReadLineAsync())
        {
            if (line.EndsWith(" - PingAlpha"))
                choice = line.Split(' ')[0];
        }

        await program.StandardInput.WriteLineAsync(choice);
        program.StandardInput.Close();
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1));
        // Reading to the end waits for the collector to close its output, bounded by a one-minute
        // token.
        var output = await program.StandardOutput.ReadToEndAsync(timeout.Token);

        // Exactly one package file must be stored under the central server's logs folder. Its file
        // name is the id the collector prints.
        var package = Assert.Single(Directory.GetFiles(Path.Combine(_appData, "central", "logs")));
        Assert.Contains("Package uploaded successfully, id: " + Path.GetFileName(package), output);
        using var zip = ZipFile.OpenRead(package);
        // Entry names are normalised to forward slashes and sorted. PingAlpha's log is expected
        // under local/ and its user's files under local/u2/.
        Assert.Equal(
            new[] { "local/api.log", "local/u2/fulltext/issues/segments", "local/u2/local.db" },
            zip.Entries.Select(x => x.FullName.Replace('\\', '/')).Order());
    }

    public void Dispose() => Directory.Delete(_appData, true);
}
