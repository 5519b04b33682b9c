using System.Net.Http.Json;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// The program started again on the same folder outside Development, as it is shipped: the users'
/// databases are up to date, so they are not migrated at the start before the commands run.
/// </summary>
public class RestartOutsideDevelopmentTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task Restart_InProductionOnTheSameFolder_ThenCreateJobIsCompleted()
    {
        await program.Restart("--environment", "Production");

        using var created = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("issues"), new { title = "After the restart" });
        var status = await program.Until(created.Headers.Location!.OriginalString, j => (string?)j["status"] != "Pending");

        Assert.Equal("Completed", (string?)status!["status"]);
    }
}
