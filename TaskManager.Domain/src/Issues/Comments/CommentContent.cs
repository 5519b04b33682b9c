namespace TaskManager.Domain.Issues.Comments
{
    /// <summary>
    /// One part of a comment: text, a recording or its transcription. ContentType is the
    /// discriminator the stored events are read back with.
    /// </summary>
    public abstract class CommentContent
    {
        public abstract string ContentType { get; }

        internal CommentContent()
        {
        }
    }
}
