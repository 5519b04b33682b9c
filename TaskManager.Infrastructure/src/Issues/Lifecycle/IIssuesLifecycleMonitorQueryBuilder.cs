/*
 * Builds the two lifecycle-monitor queries: one reads issues for a check date, and one updates the
 * last check of a single issue identified by owner user id and issue id.
 */
using System;

namespace TaskManager.Infrastructure.Issues.Lifecycle;

public interface IIssuesLifecycleMonitorQueryBuilder
{
    IIssuesLifecycleMonitorGetIssuesQuery BuildGetIssuesQuery(DateTime checkDate);

    IIssuesLifecycleMonitorLastCheckUpdateQuery BuildLastCheckUpdateQuery(string ownerUserId, string issueId, DateTime checkDate);
}
