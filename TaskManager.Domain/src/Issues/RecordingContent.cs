/*
 * Issue description given as a recording and compared by value. Two instances are equal when they
 * have the same runtime type and AttachmentId, and the hash follows AttachmentId alone.
 */
namespace TaskManager.Domain.Issues
{
    /// <summary>
    /// A description given as a recorded attachment.
    /// </summary>
    public class RecordingContent : DescriptionContent, IEquatable<RecordingContent>
    {
        public override string ContentType => "Recording";
        public long AttachmentId { get; protected set; }

        public RecordingContent()
        {
        }

        public RecordingContent(long attachmentId)
        {
            AttachmentId = attachmentId;
        }

        public bool Equals(RecordingContent? other)
        {
            if (other is null)
            {
                return false;
            }

            return ReferenceEquals(this, other) || AttachmentId == other.AttachmentId;
        }

        public override bool Equals(object? obj)
        {
            // The exact type check keeps a subclass from equalling a plain RecordingContent with
            // the same AttachmentId; the typed overload above skips this check.
            return obj is not null && obj.GetType() == GetType() && Equals((RecordingContent)obj);
        }

        public override int GetHashCode() => AttachmentId.GetHashCode();

        /// <summary>
        /// This resolves to the static object.Equals, which handles nulls and references first and
        /// then calls the override above. So two nulls are equal, and null never equals an
        /// instance.
        /// </summary>
        public static bool operator ==(RecordingContent? left, RecordingContent? right) => Equals(left, right);

        public static bool operator !=(RecordingContent? left, RecordingContent? right) => !Equals(left, right);
    }
}
