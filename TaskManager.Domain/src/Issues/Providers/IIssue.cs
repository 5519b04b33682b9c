/*
 * Full read view of an issue. It is composed of fifteen provider interfaces, such as due date,
 * state, assignee, reminders and watchers. It also carries the issue's own id and a nullable
 * pending assignee invitation id, which it declares itself rather than inheriting from
 * IProvideIssueAssigneeInvitation.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;

namespace TaskManager.Domain.Issues.Providers;

public interface IIssue : IProvideIssueDueDate, IProvideIssueDelay, IProvideIssueState, IProvideIssueAssignee,
    IProvideIssueRequester, IProvideIssueDeleteInfo, IProvideCycleInfo, IProvideIssueCreator,
    IProvideIssueLockInfo, IProvideIssueReminders, IProvideIssueWorkgroup,
    IProvideIssueWorkgroupSectionData, IProvideIssueWatchers, IProvideIssueProject, IProvideIssueMutatingEvents
{
    public Id<Issue> Id { get; }

    public Id<IssueAssigneeInvitation>? PendingAssigneeInvitationId { get; }
}
