/*
 * Runs against a caller-supplied IDbConnection and returns issues with their last lifecycle check
 * date, grouped under string keys.
 */
using System.Collections.Generic;
using System.Data;

namespace TaskManager.Infrastructure.Issues.Lifecycle;

public interface IIssuesLifecycleMonitorGetIssuesQuery
{
    IDictionary<string, IEnumerable<IssueWithLifecycleLastCheckDate>> Execute(IDbConnection db);
}
