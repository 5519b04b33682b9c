/*
 * Mirrors the mention helpers for reactions: the query is fully materialized, synchronously or
 * asynchronously, and grouped in memory by IssueId, so a missing issue id looks up as empty.
 */
using TaskManager.ReadModel.IssueComments.Queryable.Data;
using Microsoft.EntityFrameworkCore;

namespace TaskManager.ReadModel.IssueComments.Queryable;

internal static class IssueCommentReactionExtensions
{
    internal static ILookup<string, IssueCommentReaction> ToLookupByIssueId(
        this IQueryable<IssueCommentReaction> query
    ) => query.ToList().ToLookup(x => x.IssueId);

    internal static async Task<ILookup<string, IssueCommentReaction>> ToLookupByIssueIdAsync(
        this IQueryable<IssueCommentReaction> query
    ) => (await query.ToListAsync()).ToLookup(x => x.IssueId);
}
