using System;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueActivities;
namespace TaskManager.Application.Issues;
public interface IReopenIssue
{
  /// <summary>
  /// If reopening is impossible, it returns false and no changes are made. Otherwise, true is returned and
  /// the issue is reopened.
  /// </summary>
  bool TryReopenIssue(IAmIssueCollaborator editorRole, Issue issue, DateTime now, IssueActivityStream activityStream);
}
