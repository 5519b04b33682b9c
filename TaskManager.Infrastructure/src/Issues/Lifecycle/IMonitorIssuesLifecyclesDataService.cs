/*
 * Lifecycle-monitor data access that reads issues grouped by string key for a check date and
 * records a new check date for one owner and issue. Its inputs mirror those of
 * IIssuesLifecycleMonitorQueryBuilder.
 */
using System;
using System.Collections.Generic;

namespace TaskManager.Infrastructure.Issues.Lifecycle;

public interface IMonitorIssuesLifecyclesDataService
{
    IDictionary<string, IEnumerable<IssueWithLifecycleLastCheckDate>> GetIssues(DateTime checkDate);

    void UpdateCheckDateForIssue(string ownerUserId, string issueId, DateTime checkDate);
}
