using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using System.Collections.Generic;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Workgroups;
namespace TaskManager.Application.Issues;
/// <summary>
/// Records where an issue was created from; Unknown is the default value.
/// </summary>
public enum IssueCreateSource
{
  Unknown,
  /// <summary>The name some callers use for Unknown.</summary>
  Default = Unknown,
  Internal,
  QuickAdd,
  /// <summary>The name some callers use for QuickAdd.</summary>
  InboxQuickAdd = QuickAdd,
  /// <summary>The name some callers use for QuickAdd.</summary>
  TodayQuickAdd = QuickAdd,
  NewTask,
  QuickIssueWindow,
  AndroidWidget
}
public interface ICreateIssueCommand : TaskManager.EventSourcing.Commands.ICommand
{
  Id<Issue> Id { get; }
  Id<User> CreatorId { get; }
  string Title { get; }
  /// <summary>
  /// An issue can be delayed with no end date, apart from DelayDate.
  /// </summary>
  bool InfiniteDelay { get; }
  DateTime? DueDate { get; }
  DateTime? RemindDate { get; }
  string Description { get; }
  DescriptionTranscription DescriptionTranscription { get; }
  /// <summary>
  /// The assignee and requester display fields go with the optional ids, for users that may have no
  /// local record.
  /// </summary>
  Id<User>? AssigneeId { get; }
  string AssigneeDisplayName { get; }
  string AssigneeOriginalDisplayName { get; }
  string AssigneeEmailAddress { get; }
  string AssigneeAvatarPath { get; }
  string AssigneeAvatarVariant { get; }
  /// <summary>
  /// Sends the issue to the whole workgroup instead of one assignee.
  /// </summary>
  bool SendToWholeWorkgroup { get; }
  Id<User>? RequesterId { get; }
  string RequesterDisplayName { get; }
  string RequesterOriginalDisplayName { get; }
  string RequesterEmailAddress { get; }
  string RequesterAvatarPath { get; }
  string RequesterAvatarVariant { get; }
  IEnumerable<string> ContextNames { get; }
  IEnumerable<string> WorkgroupContextNames { get; }
  IEnumerable<IssueChecklistItem> ChecklistItems { get; }
  CycleSettings Cycle { get; }
  DateTime? DelayDate { get; }
  /// <summary>
  /// Null lets the handler pick the creation time.
  /// </summary>
  DateTime? CreationDateTime { get; }
  /// <summary>
  /// Null leaves the starting stage to the handler.
  /// </summary>
  IssueLifecycleStage? LifecycleStage { get; }
  Id<Workgroup>? WorkgroupId { get; }
  /// <summary>
  /// If not specified, a new section will be created in the issue's workgroup.
  /// </summary>
  Id<WorkgroupSection>? WorkgroupSectionId { get; }
  /// <summary>
  /// Targets an assignee invitation that is to be closed when the issue is resolved.
  /// </summary>
  Id<TaskManager.Domain.Issues.AssigneeInvitations.IssueAssigneeInvitation>? IssueAssigneeInvitationId { get; }
  /// <summary>
  /// A reference to an attachment ID in the user database.
  /// </summary>
  long? RecordingAttachmentId { get; }
  Id<TaskManager.Domain.Projects.Project>? ProjectId { get; }
  Id<TaskManager.Domain.IssueSummaries.IssueSummary>? SummaryId { get; }
  IReadOnlyCollection<AttachmentData> Attachments { get; }
  IssueCreateSource CreateSource { get; }
}
