using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// Issues search through the running program: created issues are indexed in the background, then
/// found through the search route.
/// </summary>
public class SearchTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    private async Task<IEnumerable<string>> Search(string query, bool found = true) =>
        (await program.Until("search/issues", x => x["issuesData"]!.Any() == found, body: new { query }))!["issuesData"]!
        .Select(x => (string)x["id"]!);

    [Fact]
    public async Task IssuesSearch_AfterTwoIssuesAreCreated_FindsEachByAWordOfItsTitleAndNothingByAnUnknownWord()
    {
        var invoice = await program.PostForId("issues", new { title = "Pay the electricity invoice" });
        var plumber = await program.PostForId("issues", new { title = "Call the plumber" });

        Assert.Equal([invoice], await Search("invoice"));
        // The start of a word, in another case, finds it too.
        Assert.Equal([plumber], await Search("Plumb"));
        Assert.Empty(await Search("zebra", found: false));
    }
}
