/*
 * Gathers, for one user, every issue id with all subcategories a compiled EF Core query returns
 * for it, folding streamed issue-and-subcategory rows into one InboxMigrationData per issue. A
 * helper also derives a delay date from an issue and its recurring cycle.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.Date;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Cycles;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Inbox;

public partial class InboxMigrationQuery(string userId) : IAsyncQuery<IReadOnlyCollection<InboxMigrationData>>
{
    /// <summary>
    /// Static, so one compiled query delegate taking the context and user id is shared by every
    /// instance.
    /// </summary>
    private static Func<DbContext, string, IAsyncEnumerable<IssueBaseInboxModel>> _cachedQuery;

    public async Task<IReadOnlyCollection<InboxMigrationData>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        var compiledQuery = GetCompiledQuery();

        var migrationData = new Dictionary<string, InboxMigrationData>();
        await foreach (var issueBaseInboxModel in compiledQuery((DbContext)context, userId))
        {
            if (!migrationData.TryGetValue(issueBaseInboxModel.IssueId, out var inboxMigrationData))
            {
                inboxMigrationData = new InboxMigrationData { IssueId = issueBaseInboxModel.IssueId };
                migrationData.Add(issueBaseInboxModel.IssueId, inboxMigrationData);
            }

            // Duplicate subcategories for an issue are kept; a query with no rows yields an empty
            // collection.
            inboxMigrationData.Subcategories.Add(issueBaseInboxModel.Subcategory);
        }

        return migrationData.Values;
    }

    /// <summary>
    /// Without a cycle date the issue's DelayDate is used; otherwise an unresolved issue gets null,
    /// and a resolved one gets the next occurrence only if its day is after the user's local today,
    /// so with today day 10, an occurrence on day 10 gives null and day 11 gives that value.
    /// </summary>
    private static DateTime? GetDelayDate(IssueDetailsView issue, CycleDetailsView cycle, IHandleUserLocalTime userTimeService) =>
        cycle == null || !cycle.NextOccurrenceDate.HasValue
            ? issue.DelayDate
            : issue.State != IssueState.Resolved ? null : cycle.NextOccurrenceDate.Value.Date <= userTimeService.LocalNow.Date
                ? null
                : cycle.NextOccurrenceDate.Value;

    private class IssueBaseInboxModel
    {
        public string IssueId { get; set; }
        public string Subcategory { get; set; }
    }
}
