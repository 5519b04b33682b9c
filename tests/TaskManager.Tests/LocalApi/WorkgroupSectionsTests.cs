/*
 * Creates two workgroups with one issue each and checks, through the workgroup section routes,
 * that each active section lists only its own issue. Resolving one issue must then move it into
 * its own workgroup's resolved section and out of its active one, while the other workgroup's
 * resolved section stays without it.
 */
using Xunit;

namespace TaskManager.Tests.LocalApi;

public class WorkgroupSectionsTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task ActiveAndResolvedSections_HoldExactlyTheirOwnWorkgroupsIssues()
    {
        var alpha = await program.PostForId("workgroups", new { name = "Alpha", avatarColor = "teal" });
        var beta = await program.PostForId("workgroups", new { name = "Beta", avatarColor = "rose" });
        var alphaIssue = await program.PostForId("issues", new { title = "Alpha issue", workgroup = new { workgroupId = alpha } });
        var betaIssue = await program.PostForId("issues", new { title = "Beta issue", workgroup = new { workgroupId = beta } });

        // The sections are filled in the background, so each is polled until its own issue
        // appears. The asserts below then match ids as substrings of the whole JSON text.
        var alphaActive = await program.Until($"workgroups/{alpha}/sections/active/issues", sections => sections.ToString().Contains(alphaIssue));
        var betaActive = await program.Until($"workgroups/{beta}/sections/active/issues", sections => sections.ToString().Contains(betaIssue));

        Assert.Contains(alphaIssue, alphaActive!.ToString());
        Assert.DoesNotContain(betaIssue, alphaActive.ToString());
        Assert.Contains(betaIssue, betaActive!.ToString());
        Assert.DoesNotContain(alphaIssue, betaActive.ToString());

        (await program.Http.PutAsync(SignedInProgram.Versioned($"issues/{alphaIssue}/resolve"), null)).EnsureSuccessStatusCode();
        var alphaResolved = await program.Until($"workgroups/{alpha}/sections/resolved/issues", section => section.ToString().Contains(alphaIssue));
        // Read once without polling: by the time alpha's resolved section shows the issue, beta's
        // section is taken as it stands.
        var betaResolved = await program.GetJson($"workgroups/{beta}/sections/resolved/issues");

        Assert.Contains(alphaIssue, alphaResolved!.ToString());
        Assert.DoesNotContain(alphaIssue, betaResolved.ToString());
        // The active section is read again after the resolve has shown up, to confirm the issue
        // left it.
        Assert.DoesNotContain(alphaIssue, (await program.GetJson($"workgroups/{alpha}/sections/active/issues")).ToString());
    }
}
