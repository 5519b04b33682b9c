/*
 * Builds logs packages through the collector's Autofac module on a temp folder and lists the
 * entries of the resulting zip. One case passes a profile folder and expects the logs plus only
 * that profile's database and index files. The other has no logs folder at all and still expects
 * the profiles' files under local/.
 */
using System.IO.Compression;
using Autofac;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using TaskManager.LogsCollector;
using Xunit;

namespace TaskManager.Tests.Programs;

public class LogsPackageBuilderTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// A fresh container per call holds the collector's module and a null logger factory, and
    /// IBuildLogsPackage is resolved from it.
    /// </summary>
    private IBuildLogsPackage CreateBuilder()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<LogsCollectorAutofacModule>();
        builder.RegisterInstance<ILoggerFactory>(NullLoggerFactory.Instance);
        return builder.Build().Resolve<IBuildLogsPackage>();
    }

    private void AddFile(string relativePath, string content)
    {
        var path = Path.Combine(_root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
    }

    private static string[] Entries(ILogsPackage package)
    {
        using var zip = ZipFile.OpenRead(package.FullName);
        // Backslashes are replaced and the names ordinally sorted, so the comparison does not
        // depend on the platform or on the order of entries in the zip.
        return zip.Entries.Select(x => x.FullName.Replace('\\', '/')).OrderBy(x => x).ToArray();
    }

    [Fact]
    public void Build_WithProfilePath_PacksOnlyThatProfilesDatabaseAndIndexes()
    {
        AddFile("local/logs/api.log", "log");
        AddFile("local/profiles/u1/local.db", "db");
        AddFile("local/profiles/u1/fulltext/issues/segments", "index");
        AddFile("local/profiles/u2/local.db", "other user's db");

        // With a profile path, that profile's files land under its folder name u1/ rather than
        // under local/, and u2's database is left out.
        var package = CreateBuilder().Build(_root, "pkg", Path.Combine(_root, "local", "profiles", "u1"));

        Assert.Equal(
            new[] { "local/api.log", "u1/fulltext/issues/segments", "u1/local.db" },
            Entries(package));
    }

    [Fact]
    public void Build_WorkspaceWithoutLogsFolder_StillPacksItsDatabasesAndIndexes()
    {
        AddFile("local/profiles/u1/local.db", "db");
        AddFile("local/profiles/u1/fulltext/issues/segments", "index");

        // Without a profile path, the missing logs folder leaves only the profiles' files, each
        // under local/ and its profile folder.
        var package = CreateBuilder().Build(_root, "pkg");

        Assert.Equal(
            new[] { "local/u1/fulltext/issues/segments", "local/u1/local.db" },
            Entries(package));
    }

    public void Dispose() => Directory.Delete(_root, true);
}
