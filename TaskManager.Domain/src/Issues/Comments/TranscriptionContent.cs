/*
 * Transcribed text of a recording with an optional confidence. Unlike TextContent, the text is
 * stored without any check, and Confidence may be null.
 */
namespace TaskManager.Domain.Issues.Comments
{
    public class TranscriptionContent : CommentContent
    {
        public override string ContentType => "Transcription";
        public string Text { get; protected set; } = default!;
        public double? Confidence { get; protected set; }

        public TranscriptionContent()
        {
        }

        public TranscriptionContent(string text, double? confidence)
        {
            Text = text;
            Confidence = confidence;
        }
    }
}
