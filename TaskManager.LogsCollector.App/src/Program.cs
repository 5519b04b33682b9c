/*
 * Finds a Ping data folder under the user's application data, builds a logs package from it and
 * uploads it from the console. Main picks the folder and the upload address, and wires Autofac
 * with the Microsoft service registrations and a configuration instance. It then clears old
 * packages, builds the package and tries the upload up to three times. During each attempt a
 * background task polls the open file's position and redraws a text progress bar until that
 * attempt's token is cancelled.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TaskManager.LogsCollector.GarbageCollection;
using TaskManager.LogsCollector.Transport;

namespace TaskManager.LogsCollector;

internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        var appDataFolder = new DirectoryInfo(
            Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData,
                Environment.SpecialFolderOption.Create));
        if (!appDataFolder.Exists)
        {
            Console.WriteLine("Application data folder not found");
            return -1;
        }

        // Matches every direct subfolder whose name starts with Ping, such as Ping or PingBeta.
        var pingEnvironments = appDataFolder.GetDirectories("Ping*");
        if (pingEnvironments.Length == 0)
        {
            Console.WriteLine("No Ping instance found");
            return -1;
        }

        var pingEnvironment = SelectEnvironment(pingEnvironments);
        Console.WriteLine("Collecting logs, please wait...");

        // Only a folder named exactly Ping uses the first address; any other match, such as
        // PingBeta, uses the alpha address.
        var logs_server_url = pingEnvironment.Name == "Ping"
            ? new Uri("https://storage.logs-service.example")
            : new Uri("https://alpha-storage.logs-service.example");
        // The files storage address, the local API's files_storage:base_address setting given as an
        // environment variable, replaces the logs server above as the address the package is
        // uploaded to.
        var logsServerOverride = Environment.GetEnvironmentVariable("files_storage__base_address");
        if (!string.IsNullOrEmpty(logsServerOverride))
            logs_server_url = new Uri(logsServerOverride);

        var services = new ServiceCollection();
        services.AddLogging(loggingBuilder =>
        {
            loggingBuilder.AddConsole();
            loggingBuilder.SetMinimumLevel(LogLevel.Error);
        });
        services.AddFilesStorageLogsClient();
        services.BuildServiceProvider();

        var autoFacContainerBuilder = new ContainerBuilder();
        autoFacContainerBuilder.RegisterModule<LogsCollectorAutofacModule>();
        autoFacContainerBuilder.RegisterType<OldPackagesCleaner>().AsImplementedInterfaces().SingleInstance();

        // Populate copies the logging and files storage client registrations into Autofac, so they
        // resolve from the same container as the module's types.
        autoFacContainerBuilder.Populate(services);
        // Registered through its interfaces, so it resolves as IConfigureFilesStorageLogsClient
        // carrying the chosen address.
        autoFacContainerBuilder.RegisterInstance(new LogsClientConfiguration(logs_server_url))
            .AsImplementedInterfaces();

        var container = autoFacContainerBuilder.Build();

        // Packages left by earlier runs are removed before a new one is staged.
        container.Resolve<IRemoveOldPackages>().Clean(pingEnvironment.FullName);

        var buildLogsPackage = container.Resolve<IBuildLogsPackage>();
        var generateLogShipmentPackageUniqueName = container.Resolve<IGenerateLogShipmentPackageUniqueName>();

        // Built from the selected folder under a freshly generated unique name; the resulting file
        // name is later both the upload name and the id shown to the user.
        var logsPackage = buildLogsPackage.Build(pingEnvironment.FullName, generateLogShipmentPackageUniqueName.Generate(), null);
        Console.WriteLine("Package built at: " + logsPackage.FullName);

        var client = container.Resolve<ILogsPackagesClient>();

        var retries = 3;
        var success = false;
        // Clearing leaves the status line on row 0 and row 1 free for the bar the tracker draws.
        Console.Clear();
        Console.WriteLine("Uploading package, please wait...");

        while (retries > 0 && !success)
        {
            retries--;
            // Each attempt gets its own token, so the progress tracker of a retry draws again.
            using var cts = new CancellationTokenSource();

            try
            {
                // The file is reopened for each attempt, so its position, and with it the
                // tracker's percentage, starts again from zero.
                await using var fileToUpload = File.OpenRead(logsPackage.FullName);

                // Runs as a separate task that only reads the stream's position; it stops at its
                // next poll after cts is cancelled.
                new Task(() => ProgressTracker(fileToUpload, cts.Token)).Start();

                // The upload gets no cancellable token; cts only stops the progress tracker, here
                // and in the catch.
                await client.SendAsync(logsPackage.Name, fileToUpload, CancellationToken.None);
                cts.Cancel();
                success = true;

                Console.Clear();
                Console.WriteLine("Package uploaded successfully, id: " + logsPackage.Name);
            }
            catch
            {
                // Any exception, whether from opening the file or from the upload, ends this
                // attempt, and the loop goes on if retries remain.
                Console.Clear();
                Console.WriteLine("Error uploading package, retrying...");
                cts.Cancel();
            }
        }

        // Reached after a success or after the third failed attempt; both paths return 0 once a
        // key is pressed.
        Console.WriteLine("Press any key to exit");
        Console.ReadKey();
        return 0;
    }

    private static void ProgressTracker(FileStream streamToTrack, CancellationToken cancellationToken)
    {
        // Starting at -1 means the first poll always draws, even at 0%.
        var progressWhole = -1;

        while (!cancellationToken.IsCancellationRequested)
        {
            // A zero-length file divides 0 by 0 and yields NaN.
            var percentageProgress =
                (int)Math.Ceiling(100 * ((double)streamToTrack.Position / streamToTrack.Length));
            if (percentageProgress != progressWhole)
            {
                Console.CursorTop = 1;
                Console.CursorLeft = 0;
                // At two percent per mark the bar is 50 wide: at 37%, ceil(18.5) gives 19 '='
                // marks and 31 spaces, and the spaces overwrite any longer bar drawn before.
                var currentProgressToMarks = (int)Math.Ceiling(percentageProgress / (decimal)2);

                var loadingGraph = new string('=', currentProgressToMarks);
                var whiteSpacesNeededForCleanScreen = new string(' ', 50 - currentProgressToMarks);
                Console.WriteLine($"[{loadingGraph}{whiteSpacesNeededForCleanScreen}] {percentageProgress}%");
                Console.WriteLine();
            }

            progressWhole = percentageProgress;
            Thread.Sleep(1000);
        }
    }

    /// <summary>
    /// With a single match it is returned directly; with several, the user is asked until they type
    /// a number from 1 to the count, which maps to the zero-based array index.
    /// </summary>
    private static DirectoryInfo SelectEnvironment(DirectoryInfo[] pingEnvironments)
    {
        if (pingEnvironments.Length > 1)
        {
            Console.WriteLine($"Found {pingEnvironments.Length} Ping instances:");
            for (var i = 0; i < pingEnvironments.Length; i++)
            {
                Console.WriteLine($"{i + 1} - {pingEnvironments[i].Name}");
            }

            var selectedInstance = 0;
            while (selectedInstance <= 0)
            {
                Console.WriteLine("Select instance to collect logs from: ");
                var i = Console.ReadLine();
                if (i is not null)
                {
                    // A failed parse sets the value to 0 and negative numbers stay below 1, so
                    // both prompt again, as does any number above the count.
                    int.TryParse(i, out selectedInstance);
                    if (selectedInstance > pingEnvironments.Length) selectedInstance = 0;
                }
            }

            return pingEnvironments[selectedInstance - 1];
        }

        return pingEnvironments[0];
    }

    /// <summary>
    /// Carries the base address chosen in Main to the files storage logs client.
    /// </summary>
    private class LogsClientConfiguration : IConfigureFilesStorageLogsClient
    {
        public LogsClientConfiguration(Uri baseAddress)
        {
            BaseAddress = baseAddress;
        }

        public Uri BaseAddress { get; }
    }
}
