/*
 * Carries everything needed to create an issue as one command object: its new id and creator,
 * title, description with an optional transcription, due, remind and delay dates, assignee and
 * requester details, context names, checklist items, recurrence settings, workgroup and project
 * placement, attachments and the source of creation. It only holds data, and because it implements
 * ICreateIssueCommand, code written against that interface can read it.
 */
using TaskManager.Common;
using System;
using System.Collections.Generic;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class CreateIssueV2 : Command, ICreateIssueCommand
{
    public Id<Domain.Issues.Issue> Id { get; set; }
    public Id<Domain.Users.User> CreatorId { get; set; }
    public string? Title { get; set; }
    public bool InfiniteDelay { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? RemindDate { get; set; }
    public string? Description { get; set; }
    public DescriptionTranscription? DescriptionTranscription { get; set; }
    /// <summary>
    /// The Assignee* properties describe the assignee beside its id (names, email, avatar and
    /// whether the user is virtual), and the Requester* group below mirrors them for the requester.
    /// </summary>
    public Id<Domain.Users.User>? AssigneeId { get; set; }
    public string? AssigneeDisplayName { get; set; }
    public string? AssigneeOriginalDisplayName { get; set; }
    public string? AssigneeEmailAddress { get; set; }
    public string? AssigneeAvatarPath { get; set; }
    public string? AssigneeAvatarVariant { get; set; }
    public bool AssigneeIsVirtual { get; set; }
    public bool SendToWholeWorkgroup { get; set; }
    public Id<Domain.Users.User>? RequesterId { get; set; }
    public string? RequesterDisplayName { get; set; }
    public string? RequesterOriginalDisplayName { get; set; }
    public string? RequesterEmailAddress { get; set; }
    public string? RequesterAvatarPath { get; set; }
    public string? RequesterAvatarVariant { get; set; }
    public bool RequesterIsVirtual { get; set; }
    public IEnumerable<string>? ContextNames { get; set; }
    public IEnumerable<string>? WorkgroupContextNames { get; set; }
    public IEnumerable<IssueChecklistItem>? ChecklistItems { get; set; }
    /// <summary>
    /// Recurrence settings for the issue, or null; CycleSettings carries the type, interval and day
    /// rules.
    /// </summary>
    public CycleSettings? Cycle { get; set; }
    public DateTime? DelayDate { get; set; }
    public DateTime? CreationDateTime { get; set; }
    public IssueLifecycleStage? LifecycleStage { get; set; }
    public Id<Domain.Workgroups.Workgroup>? WorkgroupId { get; set; }
    public Id<Domain.Workgroups.WorkgroupSection>? WorkgroupSectionId { get; set; }
    public Id<Domain.Issues.AssigneeInvitations.IssueAssigneeInvitation>? IssueAssigneeInvitationId { get; set; }
    public long? RecordingAttachmentId { get; set; }
    public Id<Domain.Projects.Project>? ProjectId { get; set; }
    public Id<Domain.IssueSummaries.IssueSummary>? SummaryId { get; set; }
    public IReadOnlyCollection<AttachmentData>? Attachments { get; set; }

    public IssueCreateSource CreateSource { get; set; }
}
