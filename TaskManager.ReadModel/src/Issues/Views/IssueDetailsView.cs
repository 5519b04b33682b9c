/*
 * Main read-model row for an issue, holding its people, title, description, state, dates,
 * reminders, checklist, help request and workgroup. Both IssuesWithDelayDateListQuery and
 * UserAssignedIssuesIdsQuery filter on its AssigneeId and IsDeleted columns. A few members are
 * derived: IssueState from IsDeleted and State, the related ids from Id and WorkgroupId, and
 * IsIssueCollaborator from the requester and assignee.
 */
namespace TaskManager.ReadModel.Issues.Views
{
    using System.Collections.Generic;
    using TaskManager.Common.ReadModel;
    using Models;

    public class IssueDetailsView : IUserScopedView, IEventsBasedView, IIssueWithCreatorIdView
    {
        /// <summary>
        /// Both collections start empty so a new view never exposes null for them, though their
        /// public setters allow replacement.
        /// </summary>
        public IssueDetailsView()
        {
            Reminders = new Dictionary<string, DateTime>();
            ChecklistItems = new List<ChecklistItem>();
        }

        public string OwnerUserId { get; set; }
        public string Id { get; set; }
        public string CreatorId { get; set; }
        public string AssigneeId { get; set; }
        public string RequesterId { get; set; }
        public string Title { get; set; }
        public bool TitleCorrectionAvailable { get; set; }
        public string DescriptionText { get; set; }
        public string DescriptionRecordingUrl { get; set; }
        public long? DescriptionRecordingAttachmentId { get; set; }
        public string DescriptionTranscription { get; set; }
        public double? DescriptionTranscriptionConfidence { get; set; }
        public DateTime? DescriptionLastEditDate { get; set; }
        public IssueState State { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? DelayDate { get; set; }
        public bool InfiniteDelay { get; set; }
        public string CycleId { get; set; }
        /// <summary>
        /// Keyed by a string, with one DateTime per key; an existing key cannot hold a second time.
        /// </summary>
        public Dictionary<string, DateTime> Reminders { get; set; }
        public List<ChecklistItem> ChecklistItems { get; set; }
        /// <summary>
        /// Deletion is a flag kept alongside State; the row stays in the view.
        /// </summary>
        public bool IsDeleted { get; set; }
        /// <summary>
        /// The state, or Deleted once the issue is deleted; the read context's queries read it from
        /// the IsDeleted and State columns.
        /// </summary>
        public IssueState IssueState => IsDeleted ? IssueState.Deleted : State;
        public IssueLifecycleStage LifecycleStage { get; set; }
        public DateTime? ResolvedAt { get; set; }
        public string AssigneeInvitationId { get; set; }
        public string WorkgroupId { get; set; }
        public bool HelpRequested { get; set; }
        public string HelperUserId { get; set; }
        public string HelpRequesterUserId { get; set; }
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Uses ordinal string equality, so "Ann" does not match "ann"; being requester or assignee
        /// is enough.
        /// </summary>
        public bool IsIssueCollaborator(string userId) => RequesterId == userId || AssigneeId == userId;


        public long Version { get; set; }

        public string RelatedIssueId => Id;
        /// <summary>
        /// Getter-only and never assigned, so these stay null; only the issue and workgroup ids are
        /// related.
        /// </summary>
        public string RelatedUserId { get; }
        public string RelatedProjectId { get; }
        public string RelatedWorkgroupId => WorkgroupId;
        public string RelatedListName { get; }
        public string RelatedInboxItemId { get; }
        public string ViewId => Id;

        /// <summary>
        /// One checklist entry; IsDeleted marks it removed while keeping it in the list, and
        /// SortOrder gives its position.
        /// </summary>
        public class ChecklistItem
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public bool IsChecked { get; set; }
            public int SortOrder { get; set; }
            public bool IsDeleted { get; set; }
        }
    }
}
