using System.Net;
using System.Net.Http.Json;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// The job of a command that the program accepts but cannot run, through the running program.
/// </summary>
public class FailedJobTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task Job_OfACommandThatFails_IsFailed()
    {
        var issueId = await program.PostForId("issues", new { title = "Only once" });

        // A second issue with the same client id is accepted, then removed as errored when it runs.
        using var duplicate = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("issues"), new { id = issueId, title = "Twice" });
        Assert.Equal(HttpStatusCode.Accepted, duplicate.StatusCode);

        var status = await program.Until(duplicate.Headers.Location!.OriginalString, j => (string?)j["status"] != "Pending");

        Assert.Equal("Failed", (string?)status!["status"]);
    }
}
