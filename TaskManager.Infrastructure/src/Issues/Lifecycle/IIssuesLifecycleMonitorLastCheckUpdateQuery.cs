/*
 * Update query run on a caller-supplied IDbConnection; it returns nothing.
 */
using System.Data;

namespace TaskManager.Infrastructure.Issues.Lifecycle;

public interface IIssuesLifecycleMonitorLastCheckUpdateQuery
{
    void Execute(IDbConnection db);
}
