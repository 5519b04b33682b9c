/*
 * Read-model entry for a comment added to an issue: raw text plus ordered typed content parts
 * (text, recording, transcription), reactions, mentions and optional edit data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Issues.Models.Activities;

public class CommentAddedActivity : IssueActivity
{
    public string? Text { get; set; }
    public string? CommentId { get; set; }

    /// <summary>
    /// These lists start empty with zero capacity, so readers get an empty list rather than null
    /// unless someone assigns null.
    /// </summary>
    public List<CommentContent> Contents { get; set; } = new(0);
    public List<Reaction> Reactions { get; set; } = new(0);
    public List<Mention> Mentions { get; set; } = new(0);

    public DateTime? LastEditAt { get; set; }

    [JsonConverter(typeof(CollaboratorDataWithOnlyUserId))]
    public CollaboratorData? Editor { get; set; }

    public abstract class CommentContent
    {
        /// <summary>
        /// Written as the enum name, e.g. "Recording" rather than 1, and each subclass fixes its
        /// value through a read-only override.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public abstract CommentContentType Type { get; }
    }

    public class TextContent : CommentContent
    {
        public override CommentContentType Type => CommentContentType.Text;
        public string? Text { get; set; }
    }

    public class RecordingContent : CommentContent
    {
        public override CommentContentType Type => CommentContentType.Recording;
        public RecordingAttachment? Recording { get; set; }
    }

    public class TranscriptionContent : CommentContent
    {
        public override CommentContentType Type => CommentContentType.Transcription;
        public string? Text { get; set; }
        public double? Confidence { get; set; }
    }

    /// <summary>
    /// Numeric values are pinned explicitly, so reordering the members does not change them.
    /// </summary>
    public enum CommentContentType
    {
        Text = 0,
        Recording = 1,
        Transcription = 2,
    }

    public class RecordingAttachment
    {
        public string? AttachmentId { get; set; }
        public string? Url { get; set; }
    }

    public class Reaction
    {
        public string? ReactionType { get; set; }
        /// <summary>
        /// Holds the ids of the users who reacted with ReactionType, and may itself be null.
        /// </summary>
        public IReadOnlyCollection<string>? ReactedUsersIds { get; set; }
    }

    public class Mention
    {
        public string? MentionedType { get; set; }
        public string? MentionedId { get; set; }
        public string? MentionedText { get; set; }
    }
}
