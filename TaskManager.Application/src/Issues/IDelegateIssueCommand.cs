using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
namespace TaskManager.Application.Issues;
/// <summary>
/// Delegates an issue through an assignee invitation.
/// </summary>
public interface IDelegateIssueCommand : TaskManager.EventSourcing.Commands.ICommand
{
  Id<Issue> IssueId { get; }
  Id<User> EditorId { get; }
  /// <summary>
  /// The issue may be delegated to:
  /// - a user who has been invited to collaborate, or
  /// - the requester if they want to delegate back.
  /// </summary>
  Id<TaskManager.Domain.Issues.AssigneeInvitations.IssueAssigneeInvitation> IssueAssigneeInvitationId { get; }
  /// <summary>
  /// Identifies the new assignee. Needed if
  /// - they do not participate in a shared workgroup,
  /// - or it is a delegation back to the issue requester.
  /// </summary>
  Id<User>? AssigneeId { get; }
  /// <summary>
  /// Display data for the new assignee, used together with AssigneeId.
  /// </summary>
  string AssigneeDisplayName { get; }
  string AssigneeOriginalDisplayName { get; }
  string AssigneeEmailAddress { get; }
  string AssigneeAvatarPath { get; }
  string AssigneeAvatarVariant { get; }
  /// <summary>
  /// Allows to set the workgroup section for the new assignee, if applicable.
  /// </summary>
  Id<Workgroup>? WorkgroupId { get; }
  /// <summary>
  /// Used together with WorkgroupId.
  /// </summary>
  Id<WorkgroupSection>? WorkgroupSectionId { get; }
}
