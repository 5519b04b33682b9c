/*
 * Finds issues whose next lifecycle stage transition has come due and records when each was last
 * checked. The get query returns due issues that have not been checked since the transition date,
 * grouped by owner. The update query stamps one issue's LastCheckDate, which removes that issue
 * from later get results until its next transition date. Each query class builds its SQL text
 * once, into a static field, through ??=.
 */
using Dapper;
using System.Data;
using TaskManager.Common;
using TaskManager.Infrastructure.Issues.Lifecycle;
using TaskManager.ReadModel.Issues;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

public class LocalIssuesLifecycleMonitorQueryBuilder : IIssuesLifecycleMonitorQueryBuilder
{
    #region Queries definitions

    private class IssuesLifecycleMonitorGetIssuesQuery : IIssuesLifecycleMonitorGetIssuesQuery
    {
        private static string _queryText;
        private readonly DateTime _checkDate;

        private static string QueryText =>
            _queryText ??= GetQueryText();

        public IssuesLifecycleMonitorGetIssuesQuery(DateTime checkDate)
        {
            _checkDate = checkDate;
        }

        public IDictionary<string, IEnumerable<IssueWithLifecycleLastCheckDate>> Execute(IDbConnection db)
        {
            // GroupBy keeps the SQL ORDER BY order inside each owner's group. The inner Select is
            // lazy and builds its IssueWithLifecycleLastCheckDate items only when enumerated.
            return db.Query<IssueWithLastCheckDate>(
                    QueryText,
                    param: new { checkDate = _checkDate })
                .GroupBy(x => x.OwnerUserId)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(x => new IssueWithLifecycleLastCheckDate(x.IssueId, x.LastCheckDate)));
        }

        private static string GetQueryText()
        {
            // An issue is returned when all of these hold: it is not deleted; its owner has no
            // management-mode row, or is in Advanced mode with no pending change; the check date,
            // converted from UTC to local time, has reached NextStageTransitionDate; and it was
            // never checked, or last checked before that date. For example, with a transition at
            // 10:00 and a last check at 09:00, a check at 10:05 returns the issue, and once 10:05
            // is stored it no longer does.
            return @"
SELECT lm.OwnerUserId,
       lm.IssueId,
       lm.LastCheckDate
FROM view_issues_lifecycle_monitor lm
         LEFT JOIN
     view_issues_management_modes imm on imm.OwnerUserId = lm.OwnerUserId
         LEFT JOIN
     view_issues_order_list iol ON iol.IssueId = lm.IssueId AND iol.ListName = lm.CurrentList
         LEFT JOIN
     view_issues_lists_assignations il ON il.IssueId = lm.IssueId
WHERE lm.IsDeleted = 0
  AND (imm.OwnerUserId IS NULL OR (imm.CurrentManagementMode = 'Advanced' AND imm.IsManagementModeChangePending = 0))
  AND datetime(@checkDate, 'localtime') >= lm.NextStageTransitionDate
  AND (lm.[LastCheckDate] is NULL OR datetime(lm.LastCheckDate, 'localtime') < lm.NextStageTransitionDate)
ORDER BY iol.SortOrder DESC, il.ListAttachedAt ASC
";
        }

        /// <summary>
        /// Dapper fills these fields by matching them to the selected column names.
        /// </summary>
        private struct IssueWithLastCheckDate
        {
            public string OwnerUserId;
            public string IssueId;
            public DateTime? LastCheckDate;
        }
    }

    private class IssuesLifecycleMonitorLastCheckUpdateQuery : IIssuesLifecycleMonitorLastCheckUpdateQuery
    {
        private static string _queryText;
        private readonly string _ownerUserId;
        private readonly string _issueId;
        private readonly DateTime _checkDate;

        private static string QueryText =>
            _queryText ??= GetQueryText();

        public IssuesLifecycleMonitorLastCheckUpdateQuery(string ownerUserId, string issueId, DateTime checkDate)
        {
            _ownerUserId = ownerUserId;
            _issueId = issueId;
            _checkDate = checkDate;
        }

        public void Execute(IDbConnection db)
        {
            db.Execute(
                QueryText,
                param: new
                {
                    ownerUserId = _ownerUserId,
                    issueId = _issueId,
                    lastCheckDate = _checkDate
                });
        }

        private static string GetQueryText()
        {
            // Targets one issue of one owner. When no row matches, nothing changes.
            return @"
UPDATE
    view_issues_lifecycle_monitor
SET LastCheckDate = @lastCheckDate
WHERE OwnerUserId = @ownerUserId
  AND IssueId = @issueId";
        }
    }

    #endregion

    public IIssuesLifecycleMonitorGetIssuesQuery BuildGetIssuesQuery(DateTime checkDate)
    {
        // The get query applies SQLite's 'localtime' modifier to @checkDate, which treats the
        // value as UTC, so a non-UTC date fails this assertion.
        Assert.True<UtcDateTimeRequired>(checkDate.Kind == DateTimeKind.Utc, checkDate.Kind);
        return new IssuesLifecycleMonitorGetIssuesQuery(checkDate);
    }

    public IIssuesLifecycleMonitorLastCheckUpdateQuery BuildLastCheckUpdateQuery(string ownerUserId,
        string issueId,
        DateTime checkDate)
    {
        return new IssuesLifecycleMonitorLastCheckUpdateQuery(ownerUserId, issueId, checkDate);
    }
}
