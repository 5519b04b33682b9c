using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using TaskManager.Tests.LocalApi;
using Xunit;

namespace TaskManager.Tests.Infrastructure;

/// <summary>
/// A command whose handler saves an aggregate it left unchanged (setting a delay saves the issue's
/// untouched activity stream) completes through the program's repository and event store.
/// </summary>
public class UnchangedAggregateSaveTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task SetDelayDate_ThenIssueViewHoldsTheDelay()
    {
        var id = await program.PostForId("issues", new { title = "delay me" });
        await program.Until($"issues/{id}", _ => true);

        using var delayed = await program.Http.PutAsJsonAsync(SignedInProgram.Versioned($"issues/{id}/delayDate"), new { delayDate = "2030-01-02T10:00:00Z" });
        delayed.EnsureSuccessStatusCode();

        var issue = await program.Until($"issues/{id}", x => x["data"]!["delayDate"]!.Type != JTokenType.Null);
        Assert.Equal(new DateTime(2030, 1, 2, 10, 0, 0), (DateTime)issue!["data"]!["delayDate"]!);
    }
}
