/*
 * Both methods run the whole query, buffering every row in memory, then group the rows by IssueId;
 * looking up an issue with no rows gives an empty sequence rather than an error.
 */
using TaskManager.ReadModel.IssueComments.Queryable.Data;
using Microsoft.EntityFrameworkCore;

namespace TaskManager.ReadModel.IssueComments.Queryable;

internal static class IssueCommentMentionsExtensions
{
    internal static ILookup<string, IssueCommentMentions> ToLookupByIssueId(
        this IQueryable<IssueCommentMentions> query
    ) => query.ToList().ToLookup(x => x.IssueId);

    internal static async Task<ILookup<string, IssueCommentMentions>> ToLookupByIssueIdAsync(
        this IQueryable<IssueCommentMentions> query
    ) => (await query.ToListAsync()).ToLookup(x => x.IssueId);
}
