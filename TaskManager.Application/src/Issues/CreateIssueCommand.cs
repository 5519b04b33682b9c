/*
 * Defines the CreateIssue command with everything a new issue can start with: title, dates,
 * description, assignee and requester identity data, contexts, checklist, cycle settings,
 * lifecycle stage, workgroup, project and attachments. DescriptionTranscription and AttachmentData
 * are the payload shapes for the description transcription and the attachment entries. Nearly
 * every member is nullable, so any consumer has to allow each one to be absent.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues
{
    public class CreateIssue : Command, ICreateIssueCommand
    {
        /// <summary>
        /// Marked obsolete, yet this public parameterless constructor is the only one the class
        /// declares.
        /// </summary>
        [Obsolete]
        public CreateIssue()
        {
        }

        public Id<Issue> Id { get; set; }
        public Id<User> CreatorId { get; set; }
        public string? Title { get; set; }
        public bool InfiniteDelay { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? RemindDate { get; set; }
        public string? Description { get; set; }
        public DescriptionTranscription? DescriptionTranscription { get; set; }
        /// <summary>
        /// The assignee data mirrors the requester data below: an id plus display names, email,
        /// avatar path and a raw avatar variant string.
        /// </summary>
        public Id<User>? AssigneeId { get; set; }
        public string? AssigneeDisplayName { get; set; }
        public string? AssigneeOriginalDisplayName { get; set; }
        public string? AssigneeEmailAddress { get; set; }
        public string? AssigneeAvatarPath { get; set; }
        public string? AssigneeAvatarVariant { get; set; }
        public bool SendToWholeWorkgroup { get; set; }

        /// <summary>
        /// These requester properties pass straight through to their backing fields with no checks,
        /// so they behave like auto-properties.
        /// </summary>
        private Id<User>? _requesterId;
        public Id<User>? RequesterId
        {
            get { return _requesterId; }
            set { _requesterId = value; }
        }

        private string? _requesterDisplayName;
        public string? RequesterDisplayName
        {
            get { return _requesterDisplayName; }
            set { _requesterDisplayName = value; }
        }

        private string? _requesterOriginalDisplayName;
        public string? RequesterOriginalDisplayName
        {
            get { return _requesterOriginalDisplayName; }
            set { _requesterOriginalDisplayName = value; }
        }

        private string? _requesterEmailAddress;
        public string? RequesterEmailAddress
        {
            get { return _requesterEmailAddress; }
            set { _requesterEmailAddress = value; }
        }

        private string? _requesterAvatarPath;
        public string? RequesterAvatarPath
        {
            get { return _requesterAvatarPath; }
            set { _requesterAvatarPath = value; }
        }

        private string? _requesterAvatarVariant;
        public string? RequesterAvatarVariant
        {
            get { return _requesterAvatarVariant; }
            set { _requesterAvatarVariant = value; }
        }

        public IEnumerable<string>? ContextNames { get; set; }
        public IEnumerable<string>? WorkgroupContextNames { get; set; }
        public IEnumerable<IssueChecklistItem>? ChecklistItems { get; set; }
        /// <summary>
        /// Declared non-nullable, unlike most reference members here.
        /// </summary>
        public CycleSettings Cycle { get; set; }
        public DateTime? DelayDate { get; set; }
        public DateTime? CreationDateTime { get; set; }
        public IssueLifecycleStage? LifecycleStage { get; set; }
        public Id<Workgroup>? WorkgroupId { get; set; }
        public Id<WorkgroupSection>? WorkgroupSectionId { get; set; }
        public Id<IssueAssigneeInvitation>? IssueAssigneeInvitationId { get; set; }
        /// <summary>
        /// A long id, the same type as AttachmentData.Id.
        /// </summary>
        public long? RecordingAttachmentId { get; set; }
        public Id<Project>? ProjectId { get; set; }
        public Id<IssueSummary>? SummaryId { get; set; }
        /// <summary>
        /// Each entry is an AttachmentData as declared below.
        /// </summary>
        public IReadOnlyCollection<AttachmentData>? Attachments { get; set; }
        public IssueCreateSource CreateSource { get; set; }
    }

    /// <summary>
    /// Text and Confidence are both nullable, and no range for Confidence is checked here.
    /// </summary>
    public class DescriptionTranscription
    {
        public string? Text { get; set; }
        public double? Confidence { get; set; }
    }

    /// <summary>
    /// Describes one attachment: its id, name, extension, optional size and author, whether a
    /// thumbnail is available and whether it has been uploaded.
    /// </summary>
    public class AttachmentData
    {
        public long Id { get; set; }
        public string? Name { get; set; }
        public bool IsThumbnailAvailable { get; set; }
        public Id<User> AuthorId { get; set; }
        public string? Extension { get; set; }
        public long? Size { get; set; }
        public bool Uploaded { get; set; }
    }
}
