/*
 * Supplies the SQL listing due issue reminders: not activated, deactivated or removed, with @now
 * at or past ReminderDate, joined to issue details and the owner's settings.
 */
using TaskManager.ReadModel.Issues.Reminders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.ReadModel.Issues.Reminders
{
    public class BuildIssuesWithPendingRemindersQueryText : IBuildIssuesWithPendingRemindersQueryText
    {
        /// <summary>
        /// A reminder is dropped when its owner requested an issue now Resolved, or is assigned one
        /// that is InReview or Resolved.
        /// </summary>
        private const string _query = @"
SELECT id.Id as IssueId,
       id.OwnerUserId,
       irn.ReminderDate
FROM view_issue_reminder_notifications irn
JOIN view_issues_details id ON id.Id = irn.IssueId
JOIN view_users_settings us ON irn.OwnerUserId = us.UserId
WHERE
  ActivatedAt IS NULL
  AND DeactivatedAt IS NULL
  AND RemovedAt IS NULL
  AND @now >= ReminderDate
  AND (id.RequesterId != irn.OwnerUserId OR id.State != 'Resolved')
  AND (id.AssigneeId != irn.OwnerUserId OR State NOT IN('InReview', 'Resolved'))
";

        public string GetQueryText()
        {
            return _query;
        }
    }
}
