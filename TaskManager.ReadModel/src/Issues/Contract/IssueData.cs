/*
 * Serializable shape of one issue as the read model returns it, built with Newtonsoft.Json
 * attributes. Description content is a list of polymorphic items whose Type discriminator is
 * written as its enum name, and several timestamps are forced to ISO 8601 output. Nested classes
 * describe the parts of an issue: checklist items, assignee invitation, notifications, attached
 * contexts, watchers, external links, help request and available AI actions.
 */
using System.Collections.Generic;
using TaskManager.ReadModel.Issues.Models;
using TaskManager.ReadModel.Issues.Models.Activities;
using TaskManager.ReadModel.Issues.Models;
using TaskManager.ReadModel.Issues.Models.Activities;
using TaskManager.ReadModel.IssueSummaries;
using TaskManager.ReadModel.Issues.Views;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TaskManager.ReadModel.Issues.Contract;

public class IssueData
{
    public class IssueChecklistItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int SortOrder { get; set; }
        public bool IsChecked { get; set; }
    }

    public class AssigneeInvitationDetails
    {
        public string Id { get; set; }
        public string RequesterUserId { get; set; }
        public string PendingAssigneeUserId { get; set; }
        public bool IsRejectable { get; set; }
        public string InvitedWorkgroupId { get; set; }
    }
    /// <summary>
    /// Values of the Type discriminator on description items, one for each DescriptionContent
    /// subclass.
    /// </summary>
    public enum DescriptionContentType
    {
        Text,
        Recording,
        Transcription,
    }

    /// <summary>
    /// Base for description items; each subclass fixes Type, so a reader of the JSON can tell text,
    /// recording and transcription items apart by that field.
    /// </summary>
    public abstract class DescriptionContent
    {
        [JsonConverter(typeof(StringEnumConverter))] 
        public abstract DescriptionContentType Type { get; }
    }

    public class TextDescriptionContent : DescriptionContent
    {
        public override DescriptionContentType Type => DescriptionContentType.Text;
        public string Text { get; init; }
    }
    
    public class RecordingAttachment
    {
        public string Url { get; set; }
        public string AttachmentId { get; set; }
    }

    public class RecordingDescriptionContent : DescriptionContent
    {
        public override DescriptionContentType Type => DescriptionContentType.Recording;
        public RecordingAttachment Recording { get; init; }
    }

    public class TranscriptionDescriptionContent : DescriptionContent
    {
        public override DescriptionContentType Type => DescriptionContentType.Transcription;
        public string Text { get; init; }
        /// <summary>
        /// Nullable, so a transcription may carry no confidence value.
        /// </summary>
        public double? Confidence { get; init; }
    }

    public string Id { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// Starts as an empty list, so it is never null unless a caller assigns null.
    /// </summary>
    public List<DescriptionContent> DescriptionContents { get; set; } = new();

    public AvailableAiActions AiActionsAvailable { get; set; }

    /// <summary>
    /// IsoDateTimeConverter writes this as an ISO 8601 string; DelayDate, DueDate and RemindDate
    /// below carry no converter attribute and follow the serializer's settings.
    /// </summary>
    [JsonConverter(typeof(IsoDateTimeConverter))] 
    public DateTime? DescriptionLastEditDate { get; set; }
    public IssueState State { get; set; }
    public DateTime? DelayDate { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? RemindDate { get; set; }
    public string RequesterUserId { get; set; }
    public string AssigneeUserId { get; set; }
    public CycleDetails Cycle { get; set; }
    /// <summary>
    /// Defaults to an empty array, as do WorkgroupContexts, CommentsAttachments and ExternalLinks;
    /// Attachments, ActivityStream, Checklist, Watchers and NotSeenNotifications have no default
    /// and stay null until set.
    /// </summary>
    public IReadOnlyCollection<AttachedContext> Contexts { get; set; } = Array.Empty<AttachedContext>();
    public IReadOnlyCollection<AttachedContext> WorkgroupContexts { get; set; } = Array.Empty<AttachedContext>();
    public IEnumerable<Attachment> Attachments { get; set; }
    public IEnumerable<IssueActivity> ActivityStream { get; set; }
    public IEnumerable<IssueChecklistItem> Checklist { get; set; }
    public AssigneeInvitationDetails AssigneeInvitation { get; set; }
    public bool HasChanges { get; set; }
    [JsonConverter(typeof(IsoDateTimeConverter))] 
    public DateTime? ResolvedAt { get; set; }
    public LifecycleData Lifecycle { get; set; }
    public string WorkgroupId { get; set; }
    /// <summary>
    /// This class does not tie HelpRequested to HelpRequest; each is set on its own.
    /// </summary>
    public bool HelpRequested { get; set; }
    public HelpRequestData HelpRequest { get; set; }
    public string ProjectId { get; set; }
    public bool IsLocked { get; set; }
    [JsonConverter(typeof(IsoDateTimeConverter))] 
    public DateTime? ActivityStreamLastSeenAt { get; set; }
    public IReadOnlyCollection<IssueNotification> NotSeenNotifications { get; set; }
    public IssueSummary Summary { get; set; }
    public IEnumerable<IssueWatcher> Watchers { get; set; }
    public IReadOnlyCollection<CommentAttachment> CommentsAttachments { get; set; } = Array.Empty<CommentAttachment>();
    [JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime CreatedAt { get; set; }

    public class IssueNotification
    {
        public string Id { get; set; }
        public string Type { get; set; }
        
        /// <summary>
        /// Non-nullable, so an unset Time serializes as DateTime.MinValue in ISO form.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime Time { get; set; }
        /// <summary>
        /// Values are typed as object and are serialized as whatever runtime type each one holds.
        /// </summary>
        public IReadOnlyDictionary<string, object> Data { get; set; }
    }
    public class AttachedContext
    {
        public string Id { get; set; }
    }

    public class LifecycleData
    {
        public IssueLifecycleStage Stage { get; set; }
    }

    public class CommentAttachment
    {
        public string CommentId { get; set; }
        public string AttachmentId { get; set; }
    }
    public IReadOnlyCollection<ExternalLink> ExternalLinks { get; set; } = Array.Empty<ExternalLink>();

    public class IssueWatcher
    {
        public string UserId { get; set; }
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime AddedDate { get; set; }
    }
    
    public class ExternalLink
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public string ExternalId { get; set; }
        public string Type { get; set; }
        public string CreatorUserId { get; set; }
    }

    public class HelpRequestData
    {
        public string HelpRequesterUserId { get; set; }
        public string HelpProviderUserId { get; set; }
    }

    /// <summary>
    /// Flags for the AI actions offered on the issue; title correction is the only one defined
    /// here.
    /// </summary>
    public class AvailableAiActions
    {
        public bool TitleCorrection { get; set; }
    }
}
