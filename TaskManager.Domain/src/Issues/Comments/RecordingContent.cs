/*
 * Comment part that points at a recording by its attachment id; built without arguments,
 * AttachmentId stays 0.
 */
namespace TaskManager.Domain.Issues.Comments
{
    public class RecordingContent : CommentContent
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
    }
}
