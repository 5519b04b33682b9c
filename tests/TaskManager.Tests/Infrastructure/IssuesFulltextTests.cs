/*
 * Checks fulltext indexing and search of issues under a temporary folder, set per test instance
 * through the profile's base path. Index writes IssueDetailsView documents through an
 * IssuesFulltextIndexer and then destroys the writers. Search builds a fresh searcher whose filter
 * is made from the profile. The test shows that re-indexing an issue marked deleted drops it from
 * the results and that another user's issue is filtered out although its title matches. Dispose
 * releases the index directories before deleting the folder.
 */
using Microsoft.Extensions.Logging.Abstractions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Fulltext.Common;
using TaskManager.Infrastructure.Fulltext.Indexation;
using TaskManager.Infrastructure.Fulltext.Indexation.Issues;
using TaskManager.Infrastructure.Fulltext.Search;
using TaskManager.Infrastructure.Fulltext.Search.Issues;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Views;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.Infrastructure;

public class IssuesFulltextTests : IDisposable
{
    /// <summary>
    /// A folder and a user id unique to each test instance keep runs from sharing an index.
    /// </summary>
    private readonly string _basePath = Path.Combine(Path.GetTempPath(), "tm-fulltext-" + Guid.NewGuid().ToString("N"));
    private readonly UserProfile _profile;

    public IssuesFulltextTests()
    {
        _profile = new UserProfile(new Id<User>("user-" + Guid.NewGuid().ToString("N")), "Owner", _basePath, "", "", "", "Bearer", DateTime.UtcNow.AddHours(1));
    }

    private IssueDetailsView Issue(string id, string title, string ownerUserId = null) => new()
    {
        Id = id,
        Title = title,
        DescriptionText = "",
        AssigneeId = _profile.UserId.Value,
        OwnerUserId = ownerUserId ?? _profile.UserId.Value
    };

    private async Task<string[]> Search(string text)
    {
        var directories = new IndexDirectoryFactory(_profile);
        var searcher = new FulltextSearcher<IssueDetailsView, IssuesFulltextQuery>(
            directories, new IssueDetailsIndexBuilder(), new IssueFulltextQueryParser(), new IssueFulltextFilterBuilder(_profile), NullLoggerFactory.Instance);
        var result = await searcher.QueryAsync<string>(new IssuesFulltextQuery(text, 0, 10));
        return result.Hits.Select(x => x.DocumentId).ToArray();
    }

    private void Index(params IssueDetailsView[] issues)
    {
        var directories = new IndexDirectoryFactory(_profile);
        var writers = new DocumentWritersFactory<IssueDetailsView>(_profile, directories, new IssueDetailsIndexBuilder());
        using (var indexer = new IssuesFulltextIndexer(new IssueDocumentTransformer(), writers.Create()))
            indexer.Index(issues);
        // The writers are destroyed after every batch, before any later Index or Search opens the
        // same directories.
        writers.DestroyWriters();
    }

    [Fact]
    public async Task DeletedIssue_AndIssueOfAnotherUser_AreNotFound()
    {
        Index(Issue("issue-1", "Renew passport"), Issue("issue-2", "Renew insurance", ownerUserId: "someone-else"));
        var deleted = Issue("issue-1", "Renew passport");
        deleted.IsDeleted = true;
        Index(deleted);

        // Both titles contain "Renew" and the query is "renew", so an empty result comes from the
        // deletion and the owner filter, not from a missed word.
        Assert.Empty(await Search("renew"));
    }

    public void Dispose()
    {
        // The directories are released before the folder is removed; an IOException while deleting
        // is ignored, so cleanup cannot fail the test.
        new IndexDirectoryFactory(_profile).Release().GetAwaiter().GetResult();
        try { Directory.Delete(_basePath, true); } catch (IOException) { }
    }
}
