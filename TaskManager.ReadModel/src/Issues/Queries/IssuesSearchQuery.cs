/*
 * Runs a full-text search over issues for one user and returns the mapped issue data in
 * search-rank order. The hit ids are wrapped as list assignations under one placeholder list name,
 * so the shared related-data, reaction, mention and watcher queries can be reused. Mapping runs in
 * parallel, and the results are then sorted by each id's position in the hit array.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common;
using TaskManager.Common.Fulltext;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Mappers;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.IssueComments.Queryable.Data;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.IssueWatchers.Queryable.Data;
using static TaskManager.ReadModel.Issues.Queryable.Queryable;
using static TaskManager.ReadModel.IssueComments.Queryable.Queryable;
using static TaskManager.ReadModel.IssueWatchers.Queryable.Queryable;
using ListAssignationData = TaskManager.ReadModel.Issues.Queryable.Data.IssueListAssignation;
using IssueRelatedData = TaskManager.ReadModel.Issues.Queryable.Data.IssueRelatedData;

namespace TaskManager.ReadModel.Issues.Queries;

public class IssuesSearchQuery : IAsyncQuery<IssuesSearchResult>
{
    private readonly string _userId;
    private readonly string _queryText;

    public IssuesSearchQuery(string userId, string queryText)
    {
        _userId = userId;
        _queryText = queryText;
    }

    public async Task<IssuesSearchResult> ExecuteAsync(
        IMaterializedViewsReadContext readContext,
        IFulltextSearcher<IssueDetailsView, IssuesFulltextQuery> issuesFulltextSearcher,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator)
    {
        var foundIssuesIds = await PerformIssuesFullTextSearch(issuesFulltextSearcher);
        
        // EF Core translates Contains on the captured id array into an IN condition. Ids that no
        // longer exist in IssueDetailsView simply drop out.
        var allFoundIssuesAssignations =
            readContext.View<IssueDetailsView>().Where(i => foundIssuesIds.Contains(i.Id))
                .Select(i => new ListAssignationData()
                {
                    IssueId = i.Id,
                    ListName = "<All Found Issues>",
                });

        IQueryable<IssueRelatedData> allFoundIssuesQuery =
            IssuesRelatedData(readContext, allFoundIssuesAssignations);

        var issueReactions = await IssuesCommentsReactions(
                allFoundIssuesAssignations,
                readContext.View<CommentReactionsView>())
            .ToLookupByIssueIdAsync();

        var issueMentions = await IssuesCommentsMentions(
                allFoundIssuesAssignations,
                readContext.View<CommentMentionsView>())
            .ToLookupByIssueIdAsync();

        var watchers = await IssuesWatchers(
                allFoundIssuesAssignations,
                readContext.View<IssueWatchersView>())
            .ToLookupByIssueIdAsync();

        // Ranks come from the searcher's hit order, so sorting by them undoes the reordering
        // caused by the database read and the parallel mapping.
        Dictionary<string, int> ranksByIssueId = BuildRanks(foundIssuesIds);

        // Every mapped id comes from foundIssuesIds through the Contains filter, so the rank
        // indexer in OrderBy finds a key for it.
        return new IssuesSearchResult
        {
            IssuesData = (await allFoundIssuesQuery.ToListAsync())
                .AsParallel()
                .Select(issueData =>
                {
                    return IssueDataMapper.BuildIssueData(
                        _userId,
                        attachmentThumbnailsUrlGenerator,
                        issueData,
                        issueReactions[issueData.Issue.Id],
                        issueMentions[issueData.Issue.Id],
                        watchers[issueData.Issue.Id]);
                })
                .OrderBy(x => ranksByIssueId[x.Id])
                .ToList()
        };
    }

    /// <summary>
    /// Maps each id to its first position in the hits. TryAdd keeps the first occurrence, and rank
    /// still advances on duplicates: for ["b", "a", "b"] the result is b→0, a→1.
    /// </summary>
    private static Dictionary<string, int> BuildRanks(string[] foundIssuesIds)
    {
        var rank = 0;
        Dictionary<string, int> ranksByIssueId = new(foundIssuesIds.Length);
        foreach (var id in foundIssuesIds)
        {
            ranksByIssueId.TryAdd(id, rank);
            rank++;
        }

        return ranksByIssueId;
    }

    private async Task<string[]> PerformIssuesFullTextSearch(
        IFulltextSearcher<IssueDetailsView, IssuesFulltextQuery> issuesFulltextSearcher)
    {
        var fulltextQuery = new IssuesFulltextQuery(_queryText, 0, int.MaxValue);
        var idsHits = await issuesFulltextSearcher.QueryAsync<string>(fulltextQuery);
        // Keeps the hit order that BuildRanks turns into ranks.
        var foundIssuesIds = idsHits.Hits.Select(x => x.DocumentId).ToArray();
        return foundIssuesIds;
    }
}
